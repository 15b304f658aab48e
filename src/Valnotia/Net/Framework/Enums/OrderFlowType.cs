/*
 * Order flow modes: immediate, by course, or at closure, numbered explicitly from 0 to 2.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum OrderFlowType
    {
        [Display(Name = "Immediato")]
        Immediate = 0,
        [Display(Name = "Portata")]
        Course = 1,
        [Display(Name = "Chiusura")]
        Closure = 2
    }
}
