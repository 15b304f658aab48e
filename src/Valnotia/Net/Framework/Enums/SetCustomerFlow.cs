/*
 * Which customer-data flow applies: undefined, fiscal code or electronic invoice; Undefined is 0.
 */
namespace Valnotia.Net.Framework.Enums;

public enum SetCustomerFlow
{
  Undefined,
  FiscalCode,
  ElectronicInvoice
}
