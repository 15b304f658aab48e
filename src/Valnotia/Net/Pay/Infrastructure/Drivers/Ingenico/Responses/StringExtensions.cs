/*
 * Conversion helpers that the response parsers chain to cut fixed-position fields and turn them
 * into numbers, enum values and dates, returning null, 0 or the current time instead of throwing
 * on bad input.
 */
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Ingenico.Responses
{
    /// <summary>
    /// classe helper con metodi di unitlità per la gestione delle svariate conversioni di stringa in
    /// tipi di dato e formattazioni nell'elaborazioni delle risposte 
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns characters from start up to, but not including, end, and null when the string is
        /// shorter than end; s itself must not be null.
        /// </summary>
        public static string TrySubString(this string s, int start, int end) =>
            (s.Length < end) ? null : s.Substring(start, end - start);

        public static int? ToInt(this string s) =>
            int.TryParse(s, out int a) ? a : null;

        public static PosPaymentType ToPosPaymentType(this string s) =>
            Enum.TryParse(s, out PosPaymentType e) ? e : 0;

        public static string? ToTransactionType(this string s) => s?.Trim();

        public static DateTime ToIngenicoDateTime(this string s)
        {
            try
            {
                // Reads 3 digits of day count, 2 of minute and 2 of hour, then adds the days to
                // January 1 of the current year: "0451509" gives 09:15 on February 15. A short
                // string or an out-of-range hour or minute throws, and the catch returns
                // DateTime.Now.
                var day = s.Substring(0, 3);
                var minute = s.Substring(3, 2);
                var hour = s.Substring(5, 2);
                var yearStart = new DateTime(DateTime.Now.Year, 1, 1, hour.ToInt() ?? 0, minute.ToInt() ?? 0, 0);
                return yearStart.Add(TimeSpan.FromDays(day.ToInt() ?? 0));
            }
            catch
            {
                return DateTime.Now;
            }
        }
    }
}
