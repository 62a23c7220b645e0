/*
 * Maps a numeric payment status to a label and a theme color, and sums up a list of shifts as a
 * formatted total and a count.
 */
using System.Collections.Generic;
using System.Linq;
using ObreRo.Model.Ralmenia.response;
using Xamarin.Forms;

namespace ObreRo.UseCases.DriverShift
{
    public class ShiftPaymentStatusUseCase
    {
        public static string GetPaymentStatus(int paymentStatus)
        {
            // Any status other than 0 or 1, negatives included, is reported as Partial Paid.
            switch (paymentStatus)
            {
                case 0:
                    return "Un Paid";
                case 1:
                    return "Paid";
                default:
                    return "Partial Paid";
            }
        }

        public static Color GetPaymentStatusColor(int paymentStatus)
        {
            // Status 0 and every unknown status share HighColor. The cast throws if the resource
            // is missing or isn't a Color.
            switch (paymentStatus)
            {
                case 0:
                    return (Color) Application.Current.Resources["HighColor"];
                case 1:
                    return (Color) Application.Current.Resources["MediumColor"];
                default:
                    return (Color) Application.Current.Resources["HighColor"];
            }
        }

        public static string GetTotalAmount(List<Shift> shifts)
        {
            if (shifts == null) return "";
            // N uses the current culture with two decimals, so 1234.5 shows as 1,234.50 under
            // en-US. An empty list gives 0.00.
            return $"{shifts.Sum(x => x.PayableAmount):N}";
        }

        public static int GetNoOfShifts(List<Shift> shifts)
        {
            if (shifts == null) return 0;
            return shifts.Count();
        }
    }
}
