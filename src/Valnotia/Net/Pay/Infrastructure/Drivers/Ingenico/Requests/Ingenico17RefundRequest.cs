/*
 * Holds a refund command's fields and renders them as one fixed-position text line for the
 * terminal, with the cashier field normalised to eight digits.
 */
using Valnotia.Net.Pay.Infrastructure.Drivers.Base.Extensions;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Requests
{
    public class Ingenico17RefundRequest : IRefundRequest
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
                // Keeps only digits, then truncates or left-pads to eight: "A-123456789" gives
                // "12345678", and null gives "00000000".
                value = new string(value?.Where(char.IsDigit).ToArray()!);

                if (value?.Length > 8)
                    value = value?.Substring(0, 8);
                else if (value?.Length < 8)
                    value = value?.PadLeft(8, '0');

                cashierId = value!;
            }
        }

        public int Value { get; set; }
        public PosPaymentType PaymentType { get; set; }
        public string AdditionalData { get; set; }
        public bool HasAdditionalData { get; set; }

        public string ToProtocol()
        {
            // Layout: terminal id, 0A, cashier, additional-data flag, four zeros, the amount as D8
            // (1250 gives 00001250) and eight closing zeros.
            return $"{TerminalId}0A{CashierId}{(HasAdditionalData == true ? "1" : "0")}" +
                $"0000{Value:D8}00000000";
        }
    }
}
