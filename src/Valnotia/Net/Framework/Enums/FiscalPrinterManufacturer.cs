/*
 * Fiscal printer makers, with NONE as value 0 and so the default.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
	public enum FiscalPrinterManufacturer
	{
        NONE,
        RCH,
        EPSON,
        CUSTOM
    }
}
