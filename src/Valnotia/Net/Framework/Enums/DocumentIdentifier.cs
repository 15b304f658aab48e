/*
 * Which machine-readable code, if any, marks a printed document; None is value 0 and so the
 * default.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum DocumentIdentifier
    {
        [Display(Name = "Nessuno")]
        None,
        [Display(Name = "Codice a barre")]
        Barcode,
        [Display(Name = "QR Code")]
        Qr
    }
}
