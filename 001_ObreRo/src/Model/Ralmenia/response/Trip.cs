/*
 * Trip record whose read-only properties derive display text and flags from its payment fields.
 * PaidBy and TripStatus both branch on IsCancelled, isMarkedAsUber tests TripType 3, and
 * AmountWithCurrency puts the localized currency text before PayableAmount.
 */
using System;
using ObreRo.Resources.Languages;
namespace ObreRo.Model.Ralmenia.response
{ 
    public class Trip
    {
        public int TripNo { get; set; }
        public DateTime TripStartTime { get; set; }
        public DateTime? TripEndTime { get; set; }
        public int? PaymentID { get; set; }
        public int? ExternalPaymentType { get; set; }
        public string VehicleNo { get; set; }
        public string TripID { get; set; }
        public string DriverID { get; set; }
        public int UnitNo { get; set; }
        public int TripType { get; set; }
        public bool IsCancelled { get; set; }
        public double PayableAmount { get; set; }
    

        public string PaidBy
        {
            get
            {
                // A cancelled trip gives "Canceled". A trip of type 3 is "Cash" only when
                // ExternalPaymentType is 1; any other value, null included, gives "Non Cash".
                // Every other trip is "Cash" when PaymentID is null, so TripType 2 with PaymentID
                // 17 gives "Non Cash".
                if (IsCancelled == false)
                {
                    if (TripType == 3)
                    {
                        return ExternalPaymentType == 1 ? "Cash" : "Non Cash";
                    }

                    return (PaymentID == null ? "Cash" : "Non Cash");
                        
                }

                return "Canceled";
            }
        }

        public string TripStatus 
        { 
            get
            {
                // Gives the label text that pairs with PaidBy: "Paid By" for an active trip, and
                // "Trip Status" when PaidBy shows "Canceled".
                if (IsCancelled == false)
                {
                    return "Paid By";
                }
                return "Trip Status";
            }
        }

        public bool isNonCash
        {
            get {
                // This is true whenever PaymentID has a value, whatever TripType or IsCancelled
                // say.
                return PaymentID == null ? false : true;
            }
        }

        public bool isMarkedAsUber
        {
            get
            {
                return TripType == 3 ? true : false;
            }
        }

        public string AmountWithCurrency
        {
            get
            {
                return string.Format("{0} {1:N}", Language.Currency, PayableAmount);
            }
        }


    }
}
