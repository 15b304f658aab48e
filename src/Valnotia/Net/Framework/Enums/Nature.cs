/*
 * Codes N1 to N7 as bare names; N1 is value 0.
 */
namespace Valnotia.Net.Framework.Enums
{
    public enum Nature
    {
        N1,
        N2,
        N3,
        N4,
        N5,
        N6,
        N7
    }
}
