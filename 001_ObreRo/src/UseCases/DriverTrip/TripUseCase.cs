/*
 * Sums up a list of trips as a total payable amount in N format, a trip count, and the first
 * trip's vehicle number.
 */
using System.Collections.Generic;
using System.Linq;
using ObreRo.Model.Ralmenia.response;

namespace ObreRo.UseCases.DriverTrip
{
    public class TripUseCase
    {
        public static string GetTotalAmount(List<Trip> trips)
        {
            if (trips == null) return "";
            return $"{trips.Sum(x => x.PayableAmount):N}";
        }

        public static int GetNoOfTrips(List<Trip> trips)
        {
            if (trips == null) return 0;
            return trips.Count();
        }

        public static string GetVehicleNo(List<Trip> trips)
        {
            if (trips == null) return "";
            // An empty list yields null here, while a null list yields an empty string.
            return trips.FirstOrDefault()?.VehicleNo;
        }
    }
}
