/*
 * Extension that turns a CancelType into the single-character code the terminal protocol expects
 * for a cancellation.
 */
using System;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Base.Extensions
{
    /// <summary>
    /// CancelTypeMapper Extension.
    /// </summary>
    public static class CancelTypeMapper
    {
        /// <summary>
        /// To the protocol.
        /// </summary>
        /// <param name="cancelType">Tipo di cancellazione.</param>
        /// <returns>ValidRequestType.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">cancelType - null</exception>
        public static string ToProtocol(this CancelType cancelType)
        {
            // Card, Mute and Nocard map to "0", "1" and "2". Any other value, such as an
            // unnamed integer cast to the enum, throws ArgumentOutOfRangeException.
            return cancelType switch
            {
                CancelType.Card => "0",
                CancelType.Mute => "1",
                CancelType.Nocard => "2",
                _ => throw new ArgumentOutOfRangeException(nameof(cancelType), cancelType, null)
            };
        }
    }
}
