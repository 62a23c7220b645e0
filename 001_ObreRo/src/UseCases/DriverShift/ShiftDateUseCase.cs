/*
 * Turns a filter name into the Shift period it covers, and formats shift dates as display text.
 * The constructor computes the period at once and hands it back through its out parameter. The two
 * static formatters work on their own.
 */
using System;
using System.Globalization;
using ObreRo.Extensions;
using ObreRo.Model.Ralmenia.response;

namespace ObreRo.UseCases.DriverShift
{
    public class ShiftDateUseCase
    {
        private readonly string _filterAction;

        public ShiftDateUseCase(string filterAction, out Shift filterDate)
        {
            _filterAction = filterAction;
            filterDate = GetFilterDate();
        }

        private Shift GetFilterDate()
        {
            // Matches only the exact strings ThisWeek and ThisMonth. Any other value, null
            // included, falls through to the whole current year, built with the
            // FirstDayOf/LastDayOf extension methods.
            switch (_filterAction)
            {
                case "ThisWeek":
                    return new Shift
                    {
                        StartDateTime = DateTime.Today.FirstDayOfWeek(),
                        EndDateTime = (DateTime.Today.LastDayOfWeek())
                    };
                case "ThisMonth":
                    return new Shift()
                    {
                        StartDateTime = DateTime.Today.FirstDayOfMonth(),
                        EndDateTime = (DateTime.Today.LastDayOfMonth())
                    };
                default:
                    return new Shift
                    {
                        StartDateTime = DateTime.Today.FirstDayOfYear(),
                        EndDateTime =  (DateTime.Today.LastDayOfYear())
                    };
            }
        }

        public static string ShiftDate(Shift shift)
        {
            if (shift == null) return "";
            // Formats both ends as dd MMM yyyy in the current culture and joins them with a spaced
            // hyphen. A null shift gives an empty string.
            return $"{shift.StartDateTime:dd MMM yyyy} - {shift.EndDateTime:dd MMM yyyy}";
        }

        public static string ShiftEndDate(DateTime? endDate)
        {
            // A null end date formats today instead, and its time part is always 00:00:00.
            if(endDate == null) return DateTime.Today.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            // This format string ignores the culture's own date pattern and separators.
            return endDate.Value.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
