/*
 * Languages offered for selection, each with an explicit number from 0 to 32 and its name in
 * Italian as the display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum Language
    {
        /// <summary>
        /// Italian is value 0, so a default or unset Language field reads as Italian.
        /// </summary>
        [Display(Name = "Italiano")]
        Italian = 0,
        [Display(Name = "Inglese")]
        English = 1,
        [Display(Name = "Francese")]
        French = 2,
        [Display(Name = "Spagnolo")]
        Spanish = 3,
        [Display(Name = "Tedesco")]
        German = 4,
        [Display(Name = "Olandese")]
        Dutch = 5,
        [Display(Name = "Portoghese")]
        Portuguese = 6,
        [Display(Name = "Russo")]
        Russian = 7,
        [Display(Name = "Polacco")]
        Polish = 8,
        [Display(Name = "Ceco")]
        Czech = 9,
        [Display(Name = "Ungherese")]
        Hungarian = 10,
        [Display(Name = "Slovacco")]
        Slovak = 11,
        [Display(Name = "Rumeno")]
        Romanian = 12,
        [Display(Name = "Bulgaro")]
        Bulgarian = 13,
        [Display(Name = "Greco")]
        Greek = 14,
        [Display(Name = "Turco")]
        Turkish = 15,
        /// <summary>
        /// Values follow the listed order without gaps, so the nth member counting from Italian at
        /// 0 has value n. A new language given 33 leaves every existing number unchanged.
        /// </summary>
        [Display(Name = "Croato")]
        Croatian = 16,
        [Display(Name = "Sloveno")]
        Slovenian = 17,
        [Display(Name = "Serbo")]
        Serbian = 18,
        [Display(Name = "Bosniaco")]
        Bosnian = 19,
        [Display(Name = "Macedone")]
        Macedonian = 20,
        [Display(Name = "Albanese")]
        Albanian = 21,
        [Display(Name = "Ucraino")]
        Ukrainian = 22,
        [Display(Name = "Estone")]
        Estonian = 23,
        [Display(Name = "Lettone")]
        Latvian = 24,
        [Display(Name = "Lituano")]
        Lithuanian = 25,
        [Display(Name = "Finlandese")]
        Finnish = 26,
        [Display(Name = "Svedese")]
        Swedish = 27,
        [Display(Name = "Danese")]
        Danish = 28,
        [Display(Name = "Norvegese")]
        Norwegian = 29,
        [Display(Name = "Islandese")]
        Icelandic = 30,
        [Display(Name = "Faroese")]
        Faroese = 31,
        /// <summary>
        /// Maltese, at 32, is the highest value; the trailing comma after it has no effect on the
        /// numbering.
        /// </summary>
        [Display(Name = "Maltese")]
        Maltese = 32,
    }
}
