/*
 * Turns a payment reply from the terminal into an IPaymentResponse by cutting fixed-position
 * fields out of the reply text with TrySubString. Parse first reads the shared header (terminal,
 * command, result code) and trailer (payment type, acquirer id, STAN, online counter, action code,
 * amount and the optional currency-change block). The result code then selects the success layout
 * or the failure layout. The success layout adds PAN, transaction type, host authorisation code
 * and date; the failure layout keeps only the error text and the identifying fields. Parse never
 * fills ZtUid, DiscountedValue, ExtraLines or Tip, so callers set them.
 */
using Valnotia.Net.Pay.Domain.Responses;
using Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico;
using Valnotia.Net.Pay.Domain.Extensions;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Responses
{
    /// <summary>
    /// Implementazione dell'interfaccia <see cref="IPaymentResponse"/> per il driver <see cref="Ingenico17PosTcpDriver"/>
    /// </summary> 
    public class Ingenico17PaymentResponse : IPaymentResponse
    {
        /// <summary>
        /// Leaves all properties at their defaults; Parse builds instances only through the private
        /// constructor.
        /// </summary>
        public Ingenico17PaymentResponse()
        {

        }
        /// <summary>
        /// Contruttore privato per accettare i dati e impostarli
        /// </summary> 
        private Ingenico17PaymentResponse(
            bool completed,
            string terminalId,
            string commandCode,
            bool success,
            PosPaymentType paymentType,
            string idAcquirer,
            string stan,
            int onlineProgressive,
            string pan = null,
            string hostAuthCode = null,
            DateTime? date = null,
            string error = null,
            string actionCode = null,
            int? value = null,
            bool? isCurrencyChange = null,
            int? conversionRate = null,
            string currencyCode = null,
            string outcomeDescription = null,
            string voucherCode = null,
            string detailVoucher = null,
            string descriptionVoucher = null,
            string providerCode = null,
            string providerName = null,
            string additionalInfo = null,
            string receipt = null,
            bool? extended = null,
            string codeTypeTransaction = null,
            int? transactionValue = null,
            int? transactionValueDecimals = null)
        {
            // Copies every argument unchanged with no defaulting, so unlike the cancel response
            // ActionCode can be null here, as it is after a failed reply.
            this.Completed = completed;
            this.TerminalId = terminalId;
            this.CommandCode = commandCode;
            this.Success = success;
            this.PaymentType = paymentType;
            this.IdAcquirer = idAcquirer;
            this.Stan = stan;
            this.OnlineProgressive = onlineProgressive;
            this.Pan = pan;
            this.HostAuthCode = hostAuthCode;
            this.Date = date;
            this.Error = error;
            this.ActionCode = actionCode;
            this.Value = value;
            this.IsCurrencyChange = isCurrencyChange;
            this.ConversionRate = conversionRate;
            this.CurrencyCode = currencyCode;
            this.OutcomeDescription = outcomeDescription;
            this.VoucherCode = voucherCode;
            this.DetailVoucher = detailVoucher;
            this.DescriptionVoucher = descriptionVoucher;
            this.ProviderCode = providerCode;
            this.ProviderName = providerName;
            this.AdditionalInfo = additionalInfo;
            this.Receipt = receipt;
            this.Extended = extended;
            this.CodeTypeTransaction = codeTypeTransaction;
            this.TransactionValue = transactionValue;
            this.TransactionValueDecimals = transactionValueDecimals;
        }

        /// <summary>
        /// Chiave univoca per transazione id rilasciato dal driver
        /// </summary>
        public string ZtUid { get; set; }

        /// <summary>
        /// Indica se l'esecuzione della transazione è stata completata
        /// </summary>
        public bool Completed { get; set; }
        /// <summary>
        /// Codice ID del terminale POS/Virtuale
        /// </summary>
        public string TerminalId { get; set; }
        /// <summary>
        /// Codice comando su terminale
        /// </summary>
        public string CommandCode { get; set; }
        /// <summary>
        /// Se la transaione è andata a buon fine o no
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Indica il tipo di carta / Circuito utilizzato
        /// </summary>
        public PosPaymentType PaymentType { get; set; }
        /// <summary>
        /// Codice univoco della transazione assegnato dal gestore terminali
        /// </summary>
        public string IdAcquirer { get; set; }
        /// <summary>
        /// Progressivo gestito dal sistema cassa / Xpay
        /// </summary>
        public string Stan { get; set; }
        /// <summary>
        /// Progressivo gestito dal terminale
        /// </summary>
        public int OnlineProgressive { get; set; }
        /// <summary>
        /// Pan mascherato della carta
        /// </summary>
        public string Pan { get; set; }
        /// <summary>
        /// Six-character authorisation code from positions 34-39, set only when the result code is
        /// 00.
        /// </summary>
        public string HostAuthCode { get; set; }
        /// <summary>
        /// Data e ora della transazione
        /// </summary>
        public DateTime? Date { get; set; }
        /// <summary>
        ///  Messaggio di errore transazione
        /// </summary>
        public string? Error { get; set; }
        /// <summary>
        /// Codice risposta della transazione
        /// </summary>
        public string ActionCode { get; set; }
        /// <summary>
        ///  Valore della transazione incassata dall'utente
        /// </summary>
        public int? Value { get; set; }
        /// <summary>
        /// Indica se la valuta della transazione è diversa da quella configurata a sitema
        /// </summary>
        public bool? IsCurrencyChange { get; set; }
        /// <summary>
        /// codice del tasso di cambio applicato dal processore 
        /// </summary>
        public int? ConversionRate { get; set; }
        /// <summary>
        /// Codice valuta della transazione
        /// </summary>
        public string CurrencyCode { get; set; }
        /// <summary>
        /// Messaggio di esito della transazione in caso di errore
        /// </summary>
        public string OutcomeDescription { get; set; }
        /// <summary>
        /// The voucher fields are always null after Parse; only a caller can give them a value.
        /// </summary>
        public string VoucherCode { get; set; }
        public string DetailVoucher { get; set; }
        public string? DescriptionVoucher { get; set; }
        /// <summary>
        ///  Codcie del provider del metodo di payment alternativo
        /// </summary>
        public string ProviderCode { get; set; }
        /// <summary>
        /// Nome del provider del metodo di payment alternativo
        /// </summary>
        public string ProviderName { get; set; }
        /// <summary>
        /// Special Data presenti nella risposta del Terminale POS
        /// </summary>
        public string AdditionalInfo { get; set; }
        /// <summary>
        /// Riprta il testo da stampare all'dell'utente
        /// </summary>
        public string Receipt { get; set; }
        /// <summary>
        /// Ritorna la lista di righe da stampare
        /// </summary>
        public List<string> ReceiptRows => Receipt.GetReceiptRows();
        /// <summary>
        /// indica se il tracciato della risposta è esteso
        /// </summary>
        public bool? Extended { get; set; }
        /// <summary>
        /// Tipologia della transazione pos
        /// </summary>
        public string? CodeTypeTransaction { get; set; }
        /// <summary>
        /// Importo Autorizzato
        /// </summary>
        public int? TransactionValue { get; set; }
        /// <summary>
        /// Decimali presenze sull'importo autorizzato
        /// </summary>
        public int? TransactionValueDecimals { get; set; }

        /// <summary>
        /// Se il terminale o il pinpad sono ingrado di comunicare il valore dell'importo scontato bisogna indicarlo a PosdriverEt cosi da 
        /// superare la mancata restituzione da darti originali
        /// </summary>
        public int? DiscountedValue { get; set; }
        /// <summary>
        /// Never set by Parse; stays null unless a caller assigns it.
        /// </summary>
        public List<ExtraLine>? ExtraLines { get; set; }

        /// <summary>
        /// Valore (variabile) della mancia applicata alla consumazione
        /// </summary>
        /// <remarks>Il driver non processa in alcun modo le informazioni relative alla mancia non erendo conto delle vriabili di terminale.
        /// Le informazioni assunte sono solo esclusivamente informazioni senza impatto sul driver</remarks>
        public int? Tip { get; set; }

        /// <summary>
        /// Metodo statico dell'oggetto che effettua il parsing delle informazioni testuali di risposta alla transazione sulla base del 
        /// tracciato dei dati del protocollo driver Ingenico e popola ritorna l'oggetto<see cref="Ingenico17PaymentResponse"/>
        /// </summary>
        public static Ingenico17PaymentResponse Parse(string response)
        {
            // Zero-based start, exclusive end: 0-7 terminal id, 8 skipped, 9 command code, 10-11
            // result code.
            var terminalId = response.TrySubString(0, 8);
            var cmdCode = response.TrySubString(9, 10);
            // Only the literal 00 is success; a reply under 12 characters gives a null slice and
            // counts as failure.
            var success = response.TrySubString(10, 12) == "00";
            // ToPosPaymentType maps unparsable text to 0, so a null here only means the reply
            // ended before position 48.
            var paymentType = response.TrySubString(47, 48)?.ToPosPaymentType();
            var idAcquirer = response.TrySubString(48, 59);
            var stan = response.TrySubString(59, 65);
            // Online counter: "000042" gives 42; missing or non-numeric text gives 0.
            var progressivoOnline = response.TrySubString(65, 71)?.ToInt() ?? 0;
            var actionCode = response.TrySubString(71, 74);
            // Eight-character amount: "00001250" gives 1250; the result is null if the reply is
            // shorter than 82 characters or the text is not numeric.
            var value = response.TrySubString(74, 82)?.ToInt();
            // Only "1" at position 82 enables the currency block; a reply that is too short makes
            // the flag false, so the four fields below become null.
            var isCurrencyChange = response.TrySubString(82, 83) == "1";
            // Conversion rate comes from 83-90 and the three-character currency code from 91-93,
            // both read only when the flag is set.
            var conversionRate = isCurrencyChange ? response.TrySubString(83, 91)?.ToInt() : null;
            var currencyCode = isCurrencyChange ? response.TrySubString(91, 94) : null;
            // The 12-character authorised amount at 94-105 is parsed as int, so any value above
            // int.MaxValue (2,147,483,647) fails TryParse and gives null; its decimals digit
            // follows at 106.
            var transactionValue = isCurrencyChange ? response.TrySubString(94, 106)?.ToInt() : null;
            var transactionValueDecimals = isCurrencyChange ? response.TrySubString(106, 107)?.ToInt() : null;

            if (success)
            {
                // The success layout reuses positions 12-46: a 19-character masked PAN, a
                // 3-character transaction type trimmed by ToTransactionType, a 6-character host
                // code and a 7-character day/time value.
                var pan = response.TrySubString(12, 31);
                var transactionTypeCode = response.TrySubString(31, 34)?.ToTransactionType();
                var hostAuthCode = response.TrySubString(34, 40);
                // ToIngenicoDateTime falls back to the current time, so a slice that is present
                // but malformed still yields a date; only a reply shorter than 47 characters
                // leaves Date null.
                var date = response.TrySubString(40, 47)?.ToIngenicoDateTime();

                // Completed is true whether or not the result code was 00, and Success carries the
                // outcome. Inside this branch success is true, so OutcomeDescription always gets
                // the completed text.
                return new Ingenico17PaymentResponse(
                    completed: true,
                    terminalId: terminalId ?? "00000000",
                    commandCode: cmdCode ?? "",
                    success: success,
                    paymentType: paymentType ?? 0,
                    idAcquirer: idAcquirer ?? "",
                    stan: stan ?? "",
                    onlineProgressive: progressivoOnline,
                    pan: pan,
                    hostAuthCode: hostAuthCode,
                    date: date,
                    error: null,
                    actionCode: actionCode,
                    value: value,
                    isCurrencyChange: isCurrencyChange,
                    conversionRate: conversionRate,
                    currencyCode: currencyCode,
                    outcomeDescription: success ? "TRANS. COMPLETATA" : "TRANS. FALLITA",
                    voucherCode: null,
                    detailVoucher: null,
                    descriptionVoucher: null,
                    providerCode: null,
                    providerName: null,
                    additionalInfo: null,
                    receipt: null,
                    extended: null,
                    codeTypeTransaction: transactionTypeCode,
                    transactionValue: transactionValue,
                    transactionValueDecimals: transactionValueDecimals);
            }
            else
            {
                // On failure, positions 12-35 hold a 24-character error text in place of the PAN
                // block.
                var error = response.TrySubString(12, 36);

                // The failure object keeps only identifying fields and the error. Action code,
                // amount and the currency block are parsed above but passed as null, and
                // IsCurrencyChange becomes null rather than false.
                return new Ingenico17PaymentResponse(
                    completed: true,
                    terminalId: terminalId ?? "00000000",
                    commandCode: cmdCode ?? "",
                    success: success,
                    paymentType: paymentType ?? 0,
                    idAcquirer: idAcquirer ?? "",
                    stan: stan ?? "",
                    onlineProgressive: progressivoOnline,
                    pan: null,
                    hostAuthCode: null,
                    date: null,
                    error: error,
                    actionCode: null,
                    value: null,
                    isCurrencyChange: null,
                    conversionRate: null,
                    currencyCode: null,
                    outcomeDescription: null,
                    voucherCode: null,
                    detailVoucher: null,
                    descriptionVoucher: null,
                    providerCode: null,
                    providerName: null,
                    additionalInfo: null,
                    receipt: null,
                    extended: null,
                    codeTypeTransaction: null,
                    transactionValue: null,
                    transactionValueDecimals: null);
            }
        }
    }
}
