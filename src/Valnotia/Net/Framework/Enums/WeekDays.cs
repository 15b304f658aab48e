/*
 * A set of days, one bit per day, combined with bitwise or; None is the empty set.
 */
using System;

namespace Valnotia.Net.Framework.Enums;

[Flags]
public enum WeekDays
{
    None     = 0,
    /// <summary>
    /// Monday is bit 0, unlike System.DayOfWeek where Sunday is 0, so 1 &lt;&lt;
    /// (int)DayOfWeek.Monday gives 2, which is Tuesday here; Monday|Friday is 17, Weekdays 31,
    /// Weekend 96, All 127.
    /// </summary>
    Monday   = 1 << 0,
    Tuesday  = 1 << 1,
    Wednesday= 1 << 2,
    Thursday = 1 << 3,
    Friday   = 1 << 4,
    Saturday = 1 << 5,
    Sunday   = 1 << 6,

    Weekdays = Monday | Tuesday | Wednesday | Thursday | Friday,
    Weekend  = Saturday | Sunday,
    All      = Weekdays | Weekend
}
