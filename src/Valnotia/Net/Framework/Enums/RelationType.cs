/*
 * Marks a party as customer or supplier; Customer, being 0, is the default.
 */
namespace Valnotia.Net.Framework.Enums;

public enum RelationType
{
  Customer,
  Supplier
}
