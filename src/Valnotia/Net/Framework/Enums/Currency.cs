/*
 * Names the two currencies, EUR and USD; EUR is value 0 and so the default.
 */
namespace Valnotia.Net.Framework.Enums
{
    public enum Currency
    {
        EUR,
        USD,
    }
}
