/*
 * Defines a palette of hex colours in #RRGGBB form and picks one at random on request.
 */
namespace Valnotia.Net.Framework.Domain.Constants;

public class ValnotiaColors
{
    public const string CoralChiaro = "#FDBD9E";
    public const string AcquaChiara = "#9EFDD5";
    public const string RossoPallido = "#FF9F9F";
    public const string BluGhiaccio = "#D1E3F4";
    public const string CremaChiara = "#FFEFBC";
    public const string AzzurroPallido = "#BCFFF5";
    public const string RosaChiaro = "#F9D9E6";
    public const string VerdeAcquaChiaro = "#D9F9E2";
    public const string RosaPastello = "#FFA3CE";
    public const string PescaChiaro = "#F9D9C9";
    public const string LavandaChiara = "#D2C9F9";
    public const string BluLavanda = "#BCC1FF";
    public const string BluIntenso = "#1083F0";
    public const string BiancoSporco = "#DEFEF1";
    public const string RossoScuro = "#E5075C";
    public const string VerdeMentaChiaro = "#BEFDE3";

    /// <summary>
    /// Builds a fresh list on every access, so callers may modify it freely. It holds fifteen of
    /// the sixteen constants: VerdeMentaChiaro is not in it, so RandomColor never returns that
    /// colour.
    /// </summary>
    public static List<string> AllColors => new()
    {
        CoralChiaro,
        AcquaChiara,
        RossoPallido,
        BluGhiaccio,
        CremaChiara,
        AzzurroPallido,
        RosaChiaro,
        VerdeAcquaChiaro,
        RosaPastello,
        PescaChiaro,
        LavandaChiara,
        BluLavanda,
        BluIntenso,
        BiancoSporco,
        RossoScuro
    };

    /// <summary>
    /// Reads AllColors twice, which builds two lists. Next(15) returns 0 to 14, so every listed
    /// colour has an equal chance of being chosen. Random.Shared can be used from several threads.
    /// </summary>
    public static string RandomColor() => AllColors[Random.Shared.Next(AllColors.Count)];



}
