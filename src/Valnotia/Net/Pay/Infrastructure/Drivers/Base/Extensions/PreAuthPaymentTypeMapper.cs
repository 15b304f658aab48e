/*
 * Extension that maps a PosPreAuthPaymentType to the two-digit operation code used in
 * pre-authorisation messages.
 */
using System;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Base.Extensions
{
    /// <summary>
    /// PreAuthPaymentTypeMapper Extension.
    /// </summary>
    public static class PreAuthPaymentTypeMapper
    {
        /// <summary>
        /// To the protocol.
        /// </summary>
        /// <param name="preauthpaymentType">Tipo di pagamento preauth.</param>
        /// <returns>ValidRequestType.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">preauthpaymentType - null</exception>
        public static string ToProtocol(this PosPreAuthPaymentType preauthpaymentType)
        {
            // Codes are zero-padded two-character strings: 01 to 05 for the pre-authorisation
            // operations and 09 for Storno, while 06 to 08 are never produced. Any value outside the
            // six listed members throws ArgumentOutOfRangeException, so a new enum member needs
            // its own case here.
            return preauthpaymentType switch
            {
                PosPreAuthPaymentType.Apertura => "01",
                PosPreAuthPaymentType.Estensione => "02",
                PosPreAuthPaymentType.Chiusura => "03",
                PosPreAuthPaymentType.DelayCharge => "04",
                PosPreAuthPaymentType.NoShow => "05",
                PosPreAuthPaymentType.Storno => "09",
                _ => throw new ArgumentOutOfRangeException(nameof(preauthpaymentType), preauthpaymentType, null)
            };
        }
    }
}
