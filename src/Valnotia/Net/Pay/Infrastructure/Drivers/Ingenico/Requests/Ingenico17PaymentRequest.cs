/*
 * Holds a payment command's fields and renders them as the fixed-position text the terminal
 * expects. ToProtocol joins a header (terminal id, command letters, cashier, extended flag) and an
 * amount block. When Extended is true it then adds a 128-character contract field, and it always
 * ends with a run of eight zeros.
 */
using Valnotia.Net.Pay.Infrastructure.Drivers.Base.Extensions;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Requests
{
    public class Ingenico17PaymentRequest : IPaymentRequest
    {
        public string TerminalId { get; set; }

        private string cashierId
        {
            get; set;
        }
        public string CashierId
        {
            get
            {
                if (string.IsNullOrEmpty(cashierId))
                    return "00000000";
                else
                    return cashierId.PadLeft(8, '0');
            }
            set
            {
                // Same digit filtering and eight-digit normalisation as the cancel request; a null
                // value gives the all-zero cashier.
                value = new string(value?.Where(char.IsDigit).ToArray()!);

                if (value.Length > 8)
                    value = value.Substring(0, 8);
                else if (value.Length < 8)
                    value = value.PadLeft(8, '0');

                cashierId = value;
            }
        }
        public PosPaymentType PaymentType { get; set; }
        public int Value { get; set; }
        public string AdditionalData { get; set; }
        public AltPaymentChannelType? ChannelType { get; set; }
        public string FidelityCode { get; set; }
        public string ContractCode { get; set; }
        public bool? Extended { get; set; }

        public int? DiscountableValue { get; set; }
        public bool? UseTip { get; set; }

        /// <summary>
        /// Value is formatted with D8: 1250 gives 00001250, and a value above 99,999,999 produces
        /// more than eight digits, which shifts every later field.
        /// </summary>
        public string ToProtocol()
        {
            // Builder della prima porzione comune
            var baseBuilder = $"{TerminalId}0P{CashierId}{(Extended == true ? "1" : "0")}";

            // Builder della seconda porzione comune
            var valueBuilder = $"000{PaymentType.ToProtocol()}{Value:D8}";

            // Builder della terza porzione differente
            if (Extended == true)
            {
                // ContractCode is left-padded with spaces to 128 characters; a null code becomes
                // 128 spaces, and a longer code is not cut and lengthens the message.
                var contractCode = (ContractCode ?? string.Empty).PadLeft(128, ' ');
                return baseBuilder + valueBuilder + contractCode + "00000000";
            }

            return baseBuilder + valueBuilder + "00000000";
        }
    }
}
