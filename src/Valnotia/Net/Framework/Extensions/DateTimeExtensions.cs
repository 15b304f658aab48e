/*
 * Calendar helpers for DateTime, DateTimeOffset and DateOnly: the season of a date, the first and
 * last moment of a year, month, week, day or hour, a check against the current local time, and
 * conversion to the zone covering Italy. Time-based End methods take the matching Start, move one
 * period ahead and step back one tick, so Start..End is an inclusive range; DateOnly ends are the
 * last day itself.
 */
using System;

namespace Valnotia.Net.Framework.Extensions;
public static class DateTimeExtensions
{
	// 0 spring (primavera)
	// 1 summer (estate)
	// 2 fall (autunno)
	// 3 winter (inverno)
	public static int Season(this DateTime dt)
	{
		// Month and day packed into one number, month plus day/100: 15 July gives 7.15, not below
		// 6.21 but below 9.23, so summer (1); 31 December gives 12.31, winter (3), which wraps
		// over the year end, hence the two-sided test.
		var monthDay = dt.Month + dt.Day / 100.0;
		if (monthDay < 3.21 || monthDay >= 12.22)
			return 3;
		if (monthDay < 6.21)
			return 0;
		if (monthDay < 9.23)
			return 1;
		return 2;
	}
	public static int Season(this DateTimeOffset dt)
	{
		var monthDay = dt.Month + dt.Day / 100.0;
		if (monthDay < 3.21 || monthDay >= 12.22)
			return 3;
		if (monthDay < 6.21)
			return 0;
		if (monthDay < 9.23)
			return 1;
		return 2;
	}

	public static DateTime StartOfYear(this DateTime dt)
	{
		return new DateTime(dt.Year, 1, 1, 0, 0, 0, dt.Kind);
	}

	public static DateTime EndOfYear(this DateTime dt)
	{
		// One tick before 1 January of the next year, that is 23:59:59.9999999 on 31 December.
		return new DateTime(dt.Year + 1, 1, 1, 0, 0, 0, dt.Kind).AddTicks(-1);
	}

	public static DateTimeOffset StartOfYear(this DateTimeOffset dt)
	{
		return new DateTimeOffset(dt.Year, 1, 1, 0, 0, 0, dt.Offset);
	}

	public static DateTimeOffset EndOfYear(this DateTimeOffset dt)
	{
		return new DateTimeOffset(dt.Year + 1, 1, 1, 0, 0, 0, dt.Offset).AddTicks(-1);
	}

	public static DateTime StartOfMonth(this DateTime dt)
	{
		return new DateTime(dt.Year, dt.Month, 1, 0, 0, 0, dt.Kind);
	}

	public static DateTime EndOfMonth(this DateTime dt)
	{
		return dt.StartOfMonth().AddMonths(1).AddTicks(-1);
	}

	public static DateTimeOffset StartOfMonth(this DateTimeOffset dt)
	{
		return new DateTimeOffset(dt.Year, dt.Month, 1, 0, 0, 0, dt.Offset);
	}

	public static DateTimeOffset EndOfMonth(this DateTimeOffset dt)
	{
		return dt.StartOfMonth().AddMonths(1).AddTicks(-1);
	}

	public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
	{
		// Days back to the chosen first weekday; adding 7 before % 7 keeps it non-negative: a
		// Sunday with Monday as start gives (7 + (0 - 1)) % 7 = 6.
		int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
		return dt.AddDays(-1 * diff).Date.StartOfDay();
	}

	public static DateTime EndOfWeek(this DateTime dt, DayOfWeek startOfWeek)
	{
		// Days forward to the weekday before startOfWeek: with Monday as start the last day is (1
		// + 6) % 7 = 0, Sunday, and a Wednesday gives (0 - 3 + 7) % 7 = 4 days ahead.
		int diff = (((int)startOfWeek
			 + 6) % 7 - (int)dt.DayOfWeek + 7) % 7;
		return dt.AddDays(diff).EndOfDay();
	}


	public static DateTimeOffset StartOfWeek(this DateTimeOffset dt, DayOfWeek startOfWeek)
	{
		int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
		// The DateTimeOffset StartOfDay runs here, so the result keeps the input's offset.
		return dt.AddDays(-1 * diff).StartOfDay();
	}

	public static DateTimeOffset EndOfWeek(this DateTimeOffset dt, DayOfWeek startOfWeek)
	{
		int diff = (((int)startOfWeek
			 + 6) % 7 - (int)dt.DayOfWeek + 7) % 7;
		return dt.AddDays(diff).EndOfDay();
	}

	public static DateTime StartOfDay(this DateTime dt)
	{
		return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, dt.Kind);
	}

	public static DateTime EndOfDay(this DateTime dt)
	{
		return dt.StartOfDay().AddDays(1).AddTicks(-1);
	}

	public static DateTimeOffset StartOfDay(this DateTimeOffset dt)
	{
		return new DateTimeOffset(dt.Year, dt.Month, dt.Day, 0, 0, 0, dt.Offset);
	}

	public static DateTimeOffset EndOfDay(this DateTimeOffset dt)
	{
		return dt.StartOfDay().AddDays(1).AddTicks(-1);
	}

	public static DateTime StartOfHour(this DateTime dt)
	{
		return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, dt.Kind);
	}

	public static DateTimeOffset StartOfHour(this DateTimeOffset dt)
	{
		return new DateTimeOffset(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, dt.Offset);
	}

	public static DateTime EndOfHour(this DateTime dt)
	{
		return dt.StartOfHour().AddHours(1).AddTicks(-1);
	}

	public static DateTimeOffset EndOfHour(this DateTimeOffset dt)
	{
		return dt.StartOfHour().AddHours(1).AddTicks(-1);
	}

	public static bool IsPast(this DateTime dt)
	{
		// DateTime comparison ignores Kind, so the value is read as local wall-clock time.
		return dt < DateTime.Now;
	}

	public static bool IsPast(this DateTimeOffset dt)
	{
		// DateTimeOffset values compare as UTC instants, so the local zone does not affect this
		// overload.
		return dt < DateTimeOffset.Now;
	}

	/// <summary>
	/// Looked up again on every access rather than cached.
	/// </summary>
	private static TimeZoneInfo ItalianTimeZone
	{
		get
		{
			try
			{
				return TimeZoneInfo.FindSystemTimeZoneById("W. Europe Standard Time");
			}
			catch
			{
				return TimeZoneInfo.Utc; // Fallback in caso di errore
			}
		}
	}

	public static DateTimeOffset ToItalianTime(this DateTimeOffset dateTimeOffset)=>
		 TimeZoneInfo.ConvertTime(dateTimeOffset, ItalianTimeZone);
	/// <summary>
	/// The input is relabelled as UTC whatever its Kind, so callers must pass a UTC value; 10:00
	/// UTC in winter becomes 11:00.
	/// </summary>
	public static DateTime ToItalianTime(this DateTime dateTime)=>
			TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc), ItalianTimeZone);
	#region DateOnly

	// 0 spring (primavera)
	// 1 summer (estate)
	// 2 fall (autunno)
	// 3 winter (inverno)
	public static int Season(this DateOnly dt)
	{
		var monthDay = dt.Month + dt.Day / 100.0;
		if (monthDay < 3.21 || monthDay >= 12.22)
			return 3;
		if (monthDay < 6.21)
			return 0;
		if (monthDay < 9.23)
			return 1;
		return 2;
	}

	public static DateOnly StartOfYear(this DateOnly dt)
	{
		return new DateOnly(dt.Year, 1, 1);
	}

	public static DateOnly EndOfYear(this DateOnly dt)
	{
		// DateOnly has no time part, so period ends are the last day of the period.
		return new DateOnly(dt.Year, 12, 31);
	}

	public static DateOnly StartOfMonth(this DateOnly dt)
	{
		return new DateOnly(dt.Year, dt.Month, 1);
	}

	public static DateOnly EndOfMonth(this DateOnly dt)
	{
		// Calcola l'ultimo giorno del mese corrente
		return new DateOnly(dt.Year, dt.Month, DateTime.DaysInMonth(dt.Year, dt.Month));
	}

	public static DateOnly StartOfWeek(this DateOnly dt, DayOfWeek startOfWeek)
	{
		int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
		return dt.AddDays(-1 * diff);
	}

	public static DateOnly EndOfWeek(this DateOnly dt, DayOfWeek startOfWeek)
	{
		int diff = (((int)startOfWeek
			 + 6) % 7 - (int)dt.DayOfWeek + 7) % 7;
		return dt.AddDays(diff);
	}



	public static DateOnly StartOfDay(this DateOnly dt)
	{
		return new DateOnly(dt.Year, dt.Month, dt.Day);
	}

	public static DateOnly EndOfDay(this DateOnly dt)
	{
		// Start and end of day are the same date for DateOnly.
		return new DateOnly(dt.Year, dt.Month, dt.Day);
	}


	public static bool IsPast(this DateOnly dt)
	{
		// Today is taken from local time, so today itself is not past.
		return dt < DateOnly.FromDateTime(DateTime.Now);
	}


	#endregion
}
