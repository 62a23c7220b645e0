/*
 * Extension methods that give calendar boundaries for a date, with weeks running Sunday to
 * Saturday; the first-day methods return the start date and the last-day methods return 23:59:59
 * on the final day through Add24Hours.
 */
using System;
namespace ObreRo.Extensions
{
    public static class DateTimeExtension
    {
        public static DateTime FirstDayOfWeek(this DateTime @this)
        {
            // Sunday is 0, so a Wednesday goes back three days; the time of day is kept here,
            // unlike the month and year methods, which return midnight.
            return @this.AddDays(-((int)@this.DayOfWeek - (int)DayOfWeek.Sunday));
        }

        public static DateTime LastDayOfWeek(this DateTime @this)
        {
            DateTime firstDay = @this.FirstDayOfWeek().AddDays((int)DayOfWeek.Saturday - (int)DayOfWeek.Sunday);
            return new DateTime(firstDay.Year, firstDay.Month, firstDay.Day).Add24Hours();
        }

        public static DateTime FirstDayOfMonth(this DateTime @this)
        {
            return new DateTime(@this.Year, @this.Month, 1);
        }

        public static DateTime LastDayOfMonth(this DateTime @this)
        {
            return new DateTime(@this.Year, @this.Month, DateTime.DaysInMonth(@this.Year, @this.Month)).Add24Hours();
        }

        public static DateTime FirstDayOfYear(this DateTime @this)
        {
            return new DateTime(@this.Year, 1, 1);
        }

        public static DateTime LastDayOfYear(this DateTime @this)
        {
            return new DateTime(@this.Year, 12, 31).Add24Hours();
        }

        public static DateTime Add24Hours(this DateTime @this)
        {
            return new DateTime(@this.Year, @this.Month, @this.Day, 23, 59, 59);
        }

    }
}
