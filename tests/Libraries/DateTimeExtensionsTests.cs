/*
 * Checks period boundaries for DateTime, DateOnly and DateTimeOffset, the season number of a date,
 * and conversion to Italian local time.
 */
using Valnotia.Net.Framework.Extensions;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class DateTimeExtensionsTests
{
    [Fact]
    public void Period_ends_are_the_last_tick_or_day_of_the_period()
    {
        var leap = new DateTime(2024, 2, 10, 15, 30, 0);
        // 2024 is a leap year, so the month ends on 29 February, one tick before midnight.
        Assert.Equal(new DateTime(2024, 2, 29).AddDays(1).AddTicks(-1), leap.EndOfMonth());
        Assert.Equal(new DateTime(2024, 12, 31, 23, 59, 59).AddTicks(9_999_999), leap.EndOfYear());
        Assert.Equal(new DateOnly(2024, 2, 29), DateOnly.FromDateTime(leap).EndOfMonth());

        var sunday = new DateTime(2024, 3, 10, 8, 0, 0);
        // With weeks starting on Monday, Sunday 10 March falls in the week of Monday 4 March, and
        // that week ends at the end of the Sunday itself.
        Assert.Equal(new DateTime(2024, 3, 4), sunday.StartOfWeek(DayOfWeek.Monday));
        Assert.Equal(new DateTime(2024, 3, 10).EndOfDay(), sunday.EndOfWeek(DayOfWeek.Monday));

        var offset = new DateTimeOffset(2024, 3, 10, 23, 0, 0, TimeSpan.FromHours(2));
        // The offset is kept; only the clock time moves back to midnight.
        Assert.Equal(new DateTimeOffset(2024, 3, 10, 0, 0, 0, TimeSpan.FromHours(2)), offset.StartOfDay());
        Assert.Equal(new DateTimeOffset(2024, 3, 4, 0, 0, 0, TimeSpan.FromHours(2)), offset.StartOfWeek(DayOfWeek.Monday));
    }

    [Fact]
    public void Season_wraps_winter_over_the_year_end()
    {
        // Seasons are 0 spring from 21 March, 1 summer, 2 autumn from 23 September and 3 winter,
        // which covers both 31 December and 20 March.
        Assert.Equal(3, new DateTime(2024, 12, 31).Season());
        Assert.Equal(3, new DateOnly(2024, 3, 20).Season());
        Assert.Equal(0, new DateTime(2024, 3, 21).Season());
        Assert.Equal(1, new DateTimeOffset(2024, 7, 15, 0, 0, 0, TimeSpan.Zero).Season());
        Assert.Equal(2, new DateTime(2024, 9, 23).Season());
        Assert.Equal(1, new DateTime(2024, 9, 22).Season());
    }

    [Fact]
    public void ToItalianTime_keeps_the_instant_and_gives_the_Italian_offset()
    {
        var winter = new DateTimeOffset(2024, 1, 15, 10, 0, 0, TimeSpan.FromHours(-5));
        var summer = new DateTimeOffset(2024, 7, 15, 10, 0, 0, TimeSpan.Zero);

        // DateTimeOffset equality compares instants, so the converted value equals the original
        // while its offset becomes +1 in January and +2 in July.
        Assert.Equal(winter, winter.ToItalianTime());
        Assert.Equal(TimeSpan.FromHours(1), winter.ToItalianTime().Offset);
        Assert.Equal(TimeSpan.FromHours(2), summer.ToItalianTime().Offset);
        // A plain DateTime in January comes back one hour later.
        Assert.Equal(new DateTime(2024, 1, 15, 11, 0, 0), new DateTime(2024, 1, 15, 10, 0, 0).ToItalianTime());
    }
}
