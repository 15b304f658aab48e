/*
 * Turns a refund reply from the terminal into an IRefundResponse, using a shorter fixed-position
 * layout than the payment and cancel replies. Parse reads the terminal id, command code and result
 * code. Only when the result is 00 does it go on to read PAN, transaction type, host authorisation
 * code, acquirer id and date. A failed refund carries only the header fields.
 */
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Responses
{
    public class Ingenico17RefundResponse : IRefundResponse
    {
        /// <summary>
        /// Leaves every property at its default; Parse uses the private constructor instead.
        /// </summary>
        public Ingenico17RefundResponse()
        {

        }
        private Ingenico17RefundResponse(
            bool completed,
            string terminalId,
            string commandCode,
            bool success,
            string idAcquirer,
            string pan = null,
            string hostAuthCode = null,
            DateTime? date = null,
            string error = null,
            string codeTypeTransaction = null)
        {
            this.Completed = completed;
            this.TerminalId = terminalId;
            this.CommandCode = commandCode;
            this.Success = success;
            // Refund replies are not read for payment type, STAN or online counter, so every
            // parsed refund gets 0, empty and 0 for these.
            this.PaymentType = 0;
            this.IdAcquirer = idAcquirer;
            this.Stan = string.Empty;
            this.OnlineProgressive = 0;
            this.Pan = pan;
            this.HostAuthCode = hostAuthCode;
            this.Date = date;
            this.Error = error;
            // ActionCode, Value, the currency, voucher, provider, receipt and additional-info
            // properties are never set here and keep their defaults.
            this.CodeTypeTransaction = codeTypeTransaction;
        }

        public bool Completed { get; set; }
        public string TerminalId { get; set; }
        public string CommandCode { get; set; }
        public bool Success { get; set; }
        public PosPaymentType PaymentType { get; set; }
        public string IdAcquirer { get; set; }
        public string Stan { get; set; }
        public int OnlineProgressive { get; set; }
        public string Pan { get; set; }
        public string HostAuthCode { get; set; }
        public DateTime? Date { get; set; }
        public string? Error { get; set; }
        public string ActionCode { get; set; }
        public int? Value { get; set; }
        public bool? IsCurrencyChange { get; set; }
        public string OutcomeDescription { get; set; }
        public int? ConversionRate { get; set; }
        public string Receipt { get; set; }
        public string CurrencyCode { get; set; }
        public string DetailVoucher { get; set; }
        public string ProviderCode { get; set; }
        public string ProviderName { get; set; }
        public string AdditionalInfo { get; set; }
        public string CodeTypeTransaction { get; set; }

        public static Ingenico17RefundResponse Parse(string response)
        {
            var terminalId = response.TrySubString(0, 8);
            var cmdCode = response.TrySubString(9, 10);
            // Only the literal 00 is success; a reply shorter than 12 characters gives a null
            // slice and is treated as failure.
            var success = response.TrySubString(10, 12) == "00";

            if (success)
            {
                var pan = response.TrySubString(12, 31);
                var transactionTypeCode = response.TrySubString(31, 34)?.ToTransactionType();
                var hostAuthCode = response.TrySubString(34, 40);
                // In this layout the 11-character acquirer id sits right after the host code, at
                // 40-50, and the date moves to 51-57; in the payment reply, 40-46 hold the date.
                var idAcquirer = response.TrySubString(40, 51);
                var date = response.TrySubString(51, 58)?.ToIngenicoDateTime();

                return new Ingenico17RefundResponse(
                    completed: true,
                    terminalId: terminalId ?? "00000000",
                    commandCode: cmdCode ?? "",
                    success: success,
                    idAcquirer: idAcquirer ?? "",
                    pan: pan,
                    hostAuthCode: hostAuthCode,
                    date: date,
                    codeTypeTransaction: transactionTypeCode);
            }
            else
            {
                // The failure branch reads nothing past the result code: the acquirer id is empty,
                // Error stays null, and Completed is still true.
                return new Ingenico17RefundResponse(
                completed: true,
                terminalId: terminalId ?? "00000000",
                commandCode: cmdCode ?? "",
                success: success,
                idAcquirer: "",
                pan: null,
                hostAuthCode: null,
                date: null,
                error: null,
                codeTypeTransaction: null);
            }
        }
    }
}
