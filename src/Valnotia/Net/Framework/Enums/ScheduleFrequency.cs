/*
 * How often a schedule repeats, from daily to yearly; Daily is 0.
 */
namespace Valnotia.Net.Framework.Enums;


public enum ScheduleFrequency
{
    Daily,
    Weekly,
    Monthly,
    Yearly
}
