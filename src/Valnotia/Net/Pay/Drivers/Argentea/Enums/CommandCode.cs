/*
 * Lists paired request and response command codes as string constants, grouped as plain,
 * alternative-channel and ticket payments.
 */
namespace Valnotia.Net.Pay.Drivers.Argentea.Enums;

public static class CommandCode
{
    public const string PaymentRequestCode = "P";
    public const string PaymentResponseCode = "I";
    /// <summary>
    /// Several responses share B, so a reply code alone cannot tell refund, balance or reprint
    /// apart. BS, BB and BR also recur in the ticket group.
    /// </summary>
    public const string PaymentRefundRequestCode = "BS";
    public const string PaymentRefundResponseCode = "B";
    public const string PaymentBalanceRequestCode = "BB";
    public const string PaymentBalanceResponseCode = "B";
    public const string PaymentReprintRequestCode = "BR";
    public const string PaymentReprintResponseCode = "B";

    /// <summary>
    /// Every alternative operation answers with D, and its requests are D followed by P, S or R.
    /// </summary>
    public const string PaymentAlternativeRequestCode = "DP";
    public const string PaymentAlternativeResponseCode = "D";
    public const string PaymentAlternativeRefundRequestCode = "DS";
    public const string PaymentAlternativeRefundResponseCode = "D";
    public const string PaymentAlternativeReprintRequestCode = "DR";
    public const string PaymentAlternativeReprintResponseCode = "D";

    /// <summary>
    /// Ticket values repeat earlier constants, so using both constants of such a pair as case
    /// labels in one switch is a duplicate-label compile error.
    /// </summary>
    public const string PaymentTicketRequestCode = "BP";
    public const string PaymentTicketResponseCode = "B";
    public const string PaymentTicketRefundRequestCode = "BS";
    public const string PaymentTicketRefundResponseCode = "B";
    public const string PaymentTicketBalanceRequestCode = "BB";
    public const string PaymentTicketBalanceResponseCode = "B";
    public const string PaymentTicketReprintRequestCode = "BR";
    public const string PaymentTicketReprintResponseCode = "B";
}
