/*
 * Shift record whose computed properties turn stored payment data into display values. Status text
 * and colour come from ShiftPaymentStatusUseCase based on the PaymentStatus code,
 * PaymentStatusPaid is true only for code 1, and AmountWithCurrency puts the localized currency
 * text before PayableAmount.
 */
using System;
using ObreRo.UseCases.DriverShift;
using Xamarin.Forms;
using ObreRo.Resources.Languages;
namespace ObreRo.Model.Ralmenia.response
{
    public class Shift
    {
        public int ID { get; set; }
        public int ShiftNo { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public int PaymentStatus { get; set; }
        public string  VehicleNo { get; set; }
        public string  CashierID { get; set; }
        public DateTime? PaymentDateTime { get; set; }
        public double PayableAmount { get; set; }
        public string PaymentStatusValue
        {
            get
            {
                return ShiftPaymentStatusUseCase.GetPaymentStatus(PaymentStatus);
            }
        }

        public bool PaymentStatusPaid
        {
            get
            {
                return PaymentStatus == 1;
            }
        }

        public Color PaymentStatusColor
        {
            get
            {
                return ShiftPaymentStatusUseCase.GetPaymentStatusColor(PaymentStatus);
            }
        }

        public string AmountWithCurrency
        {
            get
            {
                // The {1:N} format groups thousands using the current culture, so under en-US an
                // amount of 1234.5 shows as "1,234.50" after the currency text.
                return string.Format("{0} {1:N}",Language.Currency, PayableAmount);
            }
        }

    }

}
