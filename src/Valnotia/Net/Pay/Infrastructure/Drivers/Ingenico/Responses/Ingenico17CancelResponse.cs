/*
 * Turns a cancellation reply from the terminal into an ICancelResponse by reading fixed-position
 * slices of the reply text. Parse reads the header and trailer fields first. It then uses the
 * two-character result code to pick the success layout (masked PAN and date) or the failure layout
 * (error text), and passes everything to the private constructor. Every slice goes through
 * TrySubString, so a reply too short for a field yields null for that field instead of an
 * exception.
 */
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Responses
{
    public class Ingenico17CancelResponse : ICancelResponse
    {
        /// <summary>
        /// Leaves every property at its default; Parse never calls it and builds instances only
        /// through the private constructor.
        /// </summary>
        public Ingenico17CancelResponse()
        {
        }

        // Constructor privato per accettare i dati e impostarli
        private Ingenico17CancelResponse(
            bool completed,
            string terminalId,
            string commandCode,
            bool success,
            PosPaymentType paymentType,
            string idAcquirer,
            string stan,
            int onlineProgressive,
            string pan = null,
            DateTime? date = null,
            string error = null,
            string actionCode = null)
        {
            Completed = completed;
            TerminalId = terminalId;
            CommandCode = commandCode;
            Success = success;
            PaymentType = paymentType;
            IdAcquirer = idAcquirer;
            Stan = stan;
            OnlineProgressive = onlineProgressive;
            Pan = pan;
            Date = date;
            Error = error;
            // A null action code becomes empty, so a parsed response never has a null ActionCode;
            // Receipt is not assigned anywhere in this class and stays null.
            ActionCode = actionCode ?? string.Empty;
        }

        public bool Completed { get; set; }
        public string TerminalId { get; set; }
        public string CommandCode { get; set; }
        public bool Success { get; set; }
        public string Pan { get; set; }
        public DateTime? Date { get; set; }
        public string? Error { get; set; }
        public PosPaymentType PaymentType { get; set; }
        public string IdAcquirer { get; set; }
        public string Stan { get; set; }
        public int OnlineProgressive { get; set; }
        public string ActionCode { get; set; }
        public string Receipt { get; set; }

        public static Ingenico17CancelResponse Parse(string response)
        {
            // Offsets are a zero-based start and an exclusive end: characters 0-7 are the terminal
            // id, character 8 is skipped, and the single character at 9 is the command code.
            var terminalId = response.TrySubString(0, 8);
            var cmdCode = response.TrySubString(9, 10);
            // Only the exact text 00 counts as success; any other code, or a reply shorter than 12
            // characters (null slice), takes the failure branch.
            var success = response.TrySubString(10, 12) == "00";
            // ToPosPaymentType already maps unparsable text to 0, so the later ?? 0 only applies
            // when the reply is shorter than 48 characters.
            var paymentType = response.TrySubString(47, 48)?.ToPosPaymentType();
            var idAcquirer = response.TrySubString(48, 59);
            var stan = response.TrySubString(59, 65);
            // Six-digit counter: "000123" gives 123; non-numeric or missing text gives 0.
            var progressivoOnline = response.TrySubString(65, 71)?.ToInt() ?? 0;
            var actionCode = response.TrySubString(71, 74);

            // Positions from 12 onwards are read in two ways: on success they hold the
            // 19-character masked PAN and, at 40-46, the date; on failure, 12-35 hold the error
            // text.
            if (success)
            {
                var pan = response.TrySubString(12, 31);
                var date = response.TrySubString(40, 47)?.ToIngenicoDateTime();

                return new Ingenico17CancelResponse(
                    completed: true,
                    terminalId: terminalId ?? "00000000",
                    commandCode: cmdCode ?? "",
                    success: success,
                    paymentType: paymentType ?? 0,
                    idAcquirer: idAcquirer ?? "",
                    stan: stan ?? "",
                    onlineProgressive: progressivoOnline,
                    pan: pan,
                    date: date,
                    error: null,
                    actionCode: actionCode);
            }
            else
            {
                var error = response.TrySubString(12, 36);
                return new Ingenico17CancelResponse(
                    completed: true,
                    terminalId: terminalId ?? "00000000",
                    commandCode: cmdCode ?? "",
                    success: success,
                    paymentType: paymentType ?? 0,
                    idAcquirer: idAcquirer ?? "",
                    stan: stan ?? "",
                    onlineProgressive: progressivoOnline,
                    pan: null,
                    date: null,
                    error: error,
                    actionCode: actionCode);
            }
        }
    }
}
