/*
 * Regex that captures Day, Month, Year, Hours and Minutes from text of the form DATA dd/MM/yyyy
 * ORA HH:mm.
 */
namespace Valnotia.Net.Pay.Infrastructure.Drivers.Base;

public static class ResponsePatterns
{
	public const string PaymentResponseDatePattern =
		@"DATA +(?<Day>[0-9]{2})\/(?<Month>[0-9]{2})\/(?<Year>[0-9]{4}) +ORA +(?<Hours>[0-9]{2})\:(?<Minutes>[0-9]{2}){1}";
}
