/*
 * Fiscal printer model names used as plain identifiers without labels; NONE is value 0, the
 * default, and the other members count up implicitly.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
	public enum FiscalPrinterModelName
	{
        NONE,
        PRINTF,
        PRINTRT,
        LDP33RT,
        ONDART,
        SPOTRT,
        ONDARTA,
        LDP03,
        WALLE8T,
        ZERO55RT,
        FP81IIRT,
        FP90IIIRT,
        FP81II,
        FP90III,
        GENIUS,
        MAXCOMRT
    }
}
