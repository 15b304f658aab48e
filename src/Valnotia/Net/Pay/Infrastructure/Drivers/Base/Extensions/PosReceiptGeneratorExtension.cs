/*
 * Builds a fixed-layout plain-text payment receipt from an IPaymentResponse and prints "N/A" for
 * each missing field.
 */
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Base.Extensions
{
    /// <summary>
    /// PosReceiptGeneratorExtension.
    /// </summary>
    public static class PosReceiptGeneratorExtension
    {
        /// <summary>
        /// Generazione scontrino.
        /// </summary>
        /// <param name="response">Risposta al pagamento.</param>
        /// <returns>ValidRequestType.</returns>
        public static string GenerateReceiptString(this IPaymentResponse response)
        {
            // A null response returns an error text instead of throwing, so callers always get a
            // printable string.
            if (response == null) return "Dati di risposta non validi.";

            // Gestione importo: Value è un intero (es. 2550 per 25.50 euro)
            var importoFormattato = response.Value.HasValue
                ? (response.Value.Value / 100.0m).ToString("F2")
                : "N/A";

            // The verbatim string starts with a line break, so the receipt begins with an empty
            // line. Values are inserted without padding or truncation. The F2 amount and the date
            // separators follow the current culture, so 2550 can print as 25.50 or 25,50.
            return $@"
************************************
        RICEVUTA PAGAMENTO
************************************
DATA/ORA:   {response.Date?.ToString("dd/MM/yyyy HH:mm:ss") ?? "N/A"}
TERMINALE:  {response.TerminalId ?? "N/A"}
ACQUIRER:   {response.IdAcquirer ?? "N/A"}
PAN:        {response.Pan ?? "N/A"}
------------------------------------
STAN:       {response.Stan ?? "N/A"}
AUTORIZ.:   {response.HostAuthCode ?? "N/A"}
CODICE AZ.: {response.ActionCode ?? "N/A"}
------------------------------------
IMPORTO:    EUR {importoFormattato}
------------------------------------
ESITO:      {response.OutcomeDescription ?? "N/A"}
------------------------------------
FORNITORE:  {response.ProviderName ?? "N/A"}
------------------------------------
ERRORE:     {response.Error ?? "N/A"}
------------------------------------
    GRAZIE E ARRIVEDERCI
";
        }
    }
}
