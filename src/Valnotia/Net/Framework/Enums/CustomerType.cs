/*
 * Classifies a customer for display and selection, with each member carrying an Italian label
 * through the DataAnnotations Display attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum CustomerType
    {
        [Display(Name ="Persona fisica")]
        Person,
        [Display(Name = "Azienda")]
        Company,
        [Display(Name = "Pubblica amministrazione")]
        Pa,
        [Display(Name = "Straniero")]
        Alien,
        [Display(Name = "Personalizzato")]
        Custom,
    }
}
