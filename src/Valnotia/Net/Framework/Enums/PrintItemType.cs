/*
 * Elements that make up a print layout: text, barcode, QR code, blank line feed, full cut or
 * partial cut.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum PrintItemType
    {
        [Display(Name = "Testo")]
        TEXT,
        [Display(Name = "Immagine")]
        BARCODE,
        [Display(Name = "QR Code")]
        QRCODE,
        [Display(Name = "Riga vuota")]
        FEED,
        [Display(Name = "Taglio")]
        CUT,
        [Display(Name = "Taglio parziale")]
        PARTIALCUT
    }
}
