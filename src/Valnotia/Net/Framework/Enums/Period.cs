/*
 * Recurrence periods numbered in steps of ten from 10 to 100, with FOREVER set apart at 999.
 */
namespace Valnotia.Net.Framework.Enums
{
    public enum Period
    {
        DAILY = 10,
        WEEKLY = 20,
        BIWEEKLY = 30,
        MONTHLY = 40,
        BIMONTHLY = 50,
        QUARTERLY = 60,
        HALFYEARLY = 70,
        YEARLY = 80,
        BIENNAL = 90,
        THREEYEAR = 100,
        FOREVER = 999
    }
}
