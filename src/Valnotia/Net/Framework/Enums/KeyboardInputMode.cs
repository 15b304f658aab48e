/*
 * Order in which quantity and price are keyed at the till.
 */
namespace Valnotia.Net.Framework.Enums
{
    public enum KeyboardInputMode
    {
        QuantityXPrice,
        PriceXQuantity
    }
}
