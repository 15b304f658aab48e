/*
 * How many choices a modifier allows: zero or one, exactly one required, or any number.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum ModifierCardinality
    {
        [Display(Name = "Zero o uno")]
        ZERO_OR_ONE = 0,
        [Display(Name = "Uno obbligatorio")]
        ONE_MANDATORY = 1,
        [Display(Name ="Zero o più")]
        ZERO_OR_MANY = 2
    }
}
