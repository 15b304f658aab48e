/*
 * Kind of change made: addition, removal or variation, with explicit values 0 to 2.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum OperationType
    {
        [Display(Name = "Aggiunta")]
        Addition = 0,
        [Display(Name = "Rimozione")]
        Removal = 1,
        [Display(Name = "Variazione")]
        Variation = 2,
    }
}
