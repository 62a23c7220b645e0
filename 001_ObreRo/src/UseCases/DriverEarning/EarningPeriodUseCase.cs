/*
 * Maps earnings filter names to date ranges and chart labels. GetFilterDate turns "ThisWeek" or
 * "ThisMonth" into today's week or month and any other name into today's year. GetEarningPeriod
 * works the other way, picking a name from a span length, and TimeFrameValue labels each bucket
 * for the chart.
 */
using System;
using ObreRo.Extensions;
using ObreRo.ViewModels;

namespace ObreRo.UseCases.DriverEarning
{
    public class EarningPeriodUseCase
    {
        public static EarningViewModel GetFilterDate(string filterAction) =>
            filterAction switch
            {
                "ThisWeek" => new EarningViewModel()
                {
                    StartDateTime = DateTime.Today.FirstDayOfWeek(),
                    EndDateTime = DateTime.Today.LastDayOfWeek(),
                },
                "ThisMonth" => new EarningViewModel()
                {
                    StartDateTime = DateTime.Today.FirstDayOfMonth(),
                    EndDateTime = DateTime.Today.LastDayOfMonth(),
                },
                _ => new EarningViewModel()
                {
                    StartDateTime = DateTime.Today.FirstDayOfYear(),
                    EndDateTime = DateTime.Today.LastDayOfYear(),
                },
            };

        public static string GetEarningPeriod(double totalDays, string defaultAction = "")
        {
            if (!string.IsNullOrEmpty(defaultAction)) { return defaultAction; }
            // The bounds are inclusive: a span of 7 days gives ThisWeek, 7.5 gives ThisMonth, and
            // anything over 31 gives ThisYear. A non-empty defaultAction bypasses the span
            // entirely.
            return totalDays switch
            {
                <= 7 => "ThisWeek",
                <= 31 => "ThisMonth",
                _ => "ThisYear",
            };
        }

        public static double GetTotalDays(DateTime startTime, DateTime endTime) => (endTime - startTime).TotalDays;

        /// <summary>
        /// "ThisWeek" has no case here and falls to the default. The default shows the day number
        /// and abbreviated weekday, such as "5 Tue" under an English culture, and keys by day of
        /// month. "ThisMonth" keys by month rather than by day.
        /// </summary>
        public static string TimeFrameValue(DateTime startDate, string filterPeriod, out int dayTime)
        {
            switch (filterPeriod)
            {
                case "ThisYear":
                    dayTime = startDate.Month;
                    return $"{startDate.Month}/{startDate:yy}";

                case "ThisMonth":
                    dayTime = startDate.Month;
                    return $"{startDate.Day}/{startDate.Month}";

                case "AllWeek":
                    dayTime = startDate.DayOfYear;
                    return $"{startDate.Day}";

                default:
                    dayTime = startDate.Day;
                    return $"{startDate.Day} {startDate:ddd}";
            }
        }
    }
}
