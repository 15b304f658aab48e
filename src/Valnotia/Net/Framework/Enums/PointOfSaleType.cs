/*
 * Operating system a point of sale runs on: iOS, Android, Windows or Mac.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum PointOfSaleType
    {
        [Display(Name = "iOS")]
        Ios,
        [Display(Name = "Android")]
        Android,
        [Display(Name = "Windows")]
        Windows,
        [Display(Name = "Mac")]
        Mac
    }
}
