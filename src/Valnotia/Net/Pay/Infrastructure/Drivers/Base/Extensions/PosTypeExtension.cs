using Valnotia.Net.Framework.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Base.Extensions
{
    /// <summary>
    /// PosTypeExtension.
    /// </summary>
    public static class PosTypeExtension
    {
        /// <summary>
        /// Default manufacturer
        /// </summary>
        /// <param name="posType"></param>
        /// <returns></returns>
        public static Manufacturer DefaultManufacturer(this Pay.Drivers.Base.Enums.PosType posType) => posType switch
        {
            Pay.Drivers.Base.Enums.PosType.Ingenico => Manufacturer.Verifone,
            Pay.Drivers.Base.Enums.PosType.Nexi => Manufacturer.Ingenico,
            _ => default
        };
    }
}
