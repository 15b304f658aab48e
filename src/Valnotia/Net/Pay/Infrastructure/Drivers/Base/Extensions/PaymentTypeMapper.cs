/*
 * Extension that maps a PosPaymentType to the one-character protocol code for the payment mode.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Base.Extensions
{
    /// <summary>
    /// PaymentTypeMapper Extension.
    /// </summary>
    public static class PaymentTypeMapper
    {
        /// <summary>
        /// To the protocol.
        /// </summary>
        /// <param name="paymentType">Tipo di pagamento.</param>
        /// <returns>ValidRequestType.</returns>
        public static string ToProtocol(this PosPaymentType paymentType)
        {
            // This never throws: any value not listed falls back to "0", the same code as
            // Auto, so an unexpected enum value is sent as that mode.
            return paymentType switch
            {
                PosPaymentType.Auto => "0",
                PosPaymentType.Debit => "1",
                PosPaymentType.Credit => "2",
                PosPaymentType.Other => "3",
                _ => "0"
            };
        }
    }
}
