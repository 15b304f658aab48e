/*
 * Kinds of hardware a point of sale can drive, each with an explicit number and a display label.
 * The explicit numbers keep each value fixed even if members are reordered.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
	public enum DeviceType
	{
        [Display(Name = "POS")]
        Pos = 0,
        [Display(Name = "Stampante")]
        Printer = 1,
        [Display(Name = "Stampante fiscale")]
        FiscalPrinter = 2,
        [Display(Name = "Cassetto automatico")]
        Drawer = 3,
        [Display(Name = "Bilancia")]
        Scale = 4,
        [Display(Name = "KitchenMonitor")]
        KitchenMonitor = 5
    }
}
