namespace Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Requests;

/// <summary>
/// Represents the commands codes for the EcrToCashRegister protocol
/// </summary>
public static class IngenicoConstants
{
    /// <summary>
    /// Command code for the payment request
    /// </summary>
    public const string PaymentRequestCode = "P";

    /// <summary>
    /// Command code for cancel payment request
    /// </summary>
    public const string CancelPaymentRequestCode = "S";

    /// <summary>
    /// Command code for extended payment request
    /// </summary>
    public const string ExtendedPaymentRequestCode = "X";

    /// <summary>
    /// Command code for payment refund request
    /// </summary>
    public const string RefundRequestCode = "A";

    /// <summary>
    /// Command code for ZRepoort request
    /// </summary>
    public const string ZReportRequestCode = "C";

    /// <summary>
    /// Command code for XRepoort request
    /// </summary>
    public const string XReportRequestCode = "T";

    /// <summary>
    /// Command code for EnablePrintReceiptOnEcr request
    /// </summary>
    public const string EnablePrintReceiptOnEcrRequestCode = "E";

    /// <summary>
    /// Command code for the reprint request
    /// </summary>
    public const string ReprintRequestCode = "R";

    /// <summary>
    /// Command code for the payment response
    /// </summary>
    public const string PaymentResponseCode = "E";

    /// <summary>
    /// Command code for the payment with currency change response
    /// </summary>
    public const string PaymentResponseWithCurrencyChangeCode = "V";

    /// <summary>
    /// Command code for the refund response
    /// </summary>
    public const string RefundResponseCode = "A";

    /// <summary>
    /// Command code for ZRepoort response
    /// </summary>
    public const string ZReportResponseCode = "C";

    /// <summary>
    /// Command code for XRepoort response
    /// </summary>
    public const string XReportResponseCode = "T";
}
