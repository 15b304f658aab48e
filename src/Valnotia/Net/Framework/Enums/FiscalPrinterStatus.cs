/*
 * State reported for a fiscal printer: idle, disconnected, OK, or a specific problem such as busy,
 * blocked, out of paper or cover open, with FAILED as a general error.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum FiscalPrinterStatus
    {
        [Display(Name = "In attesa")]
        IDLE,
        [Display(Name = "Disconnesso")]
        DISCONNECTED,
        [Display(Name = "OK")]
        OK,
        [Display(Name = "Stampante occupata")]
        PRINTER_BUSY,
        [Display(Name = "Stampante bloccata")]
        PRINTER_BLOCKED,
        [Display(Name = "Carta esaurita")]
        PRINTER_PAPER_OVER,
        [Display(Name = "Coperchio aperto")]
        PRINTER_COVER_OPEN,
        [Display(Name = "Errore")]
        FAILED
    }
}
