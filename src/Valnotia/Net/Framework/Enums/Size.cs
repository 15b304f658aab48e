/*
 * Steps x1 to x8 hold values 0 to 7, one below the digit.
 */
namespace Valnotia.Net.Framework.Enums;

public enum Size
{
    x1,
    x2,
    x3,
    x4,
    x5,
    x6,
    x7,
    x8
}
