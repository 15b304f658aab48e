/*
 * Holds the fields of a cancellation command and renders them as one fixed-position text line for
 * the terminal; CashierId normalises its input so the rendered line always has an eight-digit
 * cashier field.
 */
using Valnotia.Net.Pay.Infrastructure.Drivers.Base.Extensions;
using Valnotia.Net.Pay.Domain.Requests;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Requests
{
    public class Ingenico17CancelRequest : ICancelRequest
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
                // Keeps only digits, then truncates to the first eight or left-pads with zeros:
                // "CASH-12" becomes "00000012". A null value yields an empty string and so
                // "00000000".
                value = new string(value?.Where(char.IsDigit).ToArray()!);

                if (value?.Length > 8)
                    value = value?.Substring(0, 8);
                else if (value?.Length < 8)
                    value = value?.PadLeft(8, '0');

                cashierId = value!;
            }
        }

        public string Stan { get; set; }
        public CancelType CancelType { get; set; }
        public int Value { get; set; }
        public bool HasAdditionalData { get; set; }

        public string ToProtocol()
        {
            // Stan is left-padded to six digits but not cut if longer, and a null Stan (the API's
            // requests carry none) is sent as zeros; TerminalId goes in unpadded.
            return $"{TerminalId}0S{CashierId}{(Stan ?? "").PadLeft(6, '0')}{(HasAdditionalData ? "1" : "0")}{CancelType.ToProtocol()}";
        }
    }
}
