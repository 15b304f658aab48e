/*
 * Units a quantity is measured or counted in, grouped by position: mass, then liquid volume, time,
 * a single piece, length, area and cubic volume, then packaging and counting units such as bottle,
 * crate, dozen or pallet, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

/// <summary>
/// Members take no explicit numbers, so each value is its position from zero: Milligram is 0, Piece
/// is 15 and Tube is 45, and inserting anywhere but the end renumbers every later member.
/// </summary>
public enum Unit
{
    /// <summary>
    /// Mass runs 0 to 3; no conversion factors are held here.
    /// </summary>
    [Display(Name="Milligrammo")]
    Milligram,
    [Display(Name="Grammo")]
    Gram,
    [Display(Name="Ettogrammo")]
    Ettogram,
    [Display(Name="Chilogrammo")]
    Kilogram,
    /// <summary>
    /// Liquid volume runs 4 to 9.
    /// </summary>
    [Display(Name="Millilitro")]
    Milliliter,
    [Display(Name="Centilitro")]
    Centiliter,
    [Display(Name="Decilitro")]
    Deciliter,
    [Display(Name="Litro")]
    Liter,
    [Display(Name="Decalitro")]
    Decaliter,
    [Display(Name="Ettolitro")]
    Ettoliter,
    /// <summary>
    /// Time runs 10 to 14.
    /// </summary>
    [Display(Name="Minuto")]
    Minute,
    [Display(Name="Ora")]
    Hour,
    [Display(Name="Giorno")]
    Day,
    [Display(Name="Mese")]
    Month,
    [Display(Name="Anno")]
    Year,
    [Display(Name="Pezzo")]
    Piece,
    // Lenght
    [Display(Name="Centimetro")]
    Centimeter,
    [Display(Name="Metro")]
    Meter,
    [Display(Name="Chilometro")]
    Kilometer,
    [Display(Name="Metro quadrato")]
    Squaremeter,
    [Display(Name="Metro cubo")]
    Cubemeter,

    /// <summary>
    /// Packaging and counting units start at Each, value 21.
    /// </summary>
    [Display(Name="Ciascuno")]
    Each,
    [Display(Name="Bottiglia")]
    Bottle,
    [Display(Name="Lattina")]
    Can,
    [Display(Name="Barile")]
    Barrel,
    [Display(Name="Set")]
    Set,
    [Display(Name="Busta")]
    Envelope,
    [Display(Name="Borsa")]
    Bag,
    [Display(Name="Cartone")]
    Carton,
    [Display(Name="Cassa")]
    Casse,
    [Display(Name="Cassa")]
    Crate,
    [Display(Name="Cilindro")]
    Cylinder,
    [Display(Name="Contenitore")]
    Container,
    [Display(Name="Paio")]
    Pair,
    [Display(Name="Dozzina")]
    Dozen,
    [Display(Name="Trave")]
    Beam,
    [Display(Name="Alcool")]
    Alchool,
    [Display(Name="Grande barile")]
    Bigbarrel,
    [Display(Name="Mazzo")]
    Bunch,
    [Display(Name="Pacchetto")]
    Packet,
    [Display(Name="Pacco")]
    Pack,
    [Display(Name="Pallet")]
    Pallet,
    [Display(Name="Rotolo")]
    Roll,
    [Display(Name="Scatola")]
    Box,
    [Display(Name="Cassa di ferro")]
    Ironcrate,
    [Display(Name="Tubo")]
    Tube,
}
