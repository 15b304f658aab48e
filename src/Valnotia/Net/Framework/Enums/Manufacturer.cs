/*
 * Hardware makers across device kinds, most of them without display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
	public enum Manufacturer
	{
		Ingenico,
		Pax,
		Rch,
		Epson,
		Custom,
		Ditron,
		Cima,
		Glory,
		Cashmatic,
		Cashlogy,
		Vne,
		PayPrint,
        Helmac,
        SoltaRix,
        /// <summary>
        /// Unknown and GenericEscPos follow the implicit sequence as 14 and 15, while Simulator and
        /// MOCK take the fixed values 1000 and 9999.
        /// </summary>
        [Display(Name = "Sconosciuto")]
        Unknown,
        [Display(Name = "EscPos Generica")]
        GenericEscPos,
        Verifone,
        MagicSoft,
        ChampionNew,
        [Display(Name = "PDF Test")]
        Simulator = 1000,
        [Display(Name = "MOCK")]
        MOCK = 9999,
    }
}
