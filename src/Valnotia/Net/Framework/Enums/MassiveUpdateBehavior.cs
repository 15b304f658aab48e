/*
 * Which records a bulk update touches: all of them, only missing ones, or only existing ones.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum MassiveUpdateBehavior
    {
        [Display(Name = "Sovrascrivi tutto")]
        OverrideAll,
        [Display(Name = "Aggiungi solo mancanti")]
        AddMissingOnly,
        [Display(Name = "Aggiorna solo esistenti")]
        UpdateExistingOnly
    }
}
