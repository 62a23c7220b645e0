/*
 * Summarizes a trip list into a TripViewModel using TripUseCase for the total amount, trip count
 * and vehicle number, and takes the shift number from shift, which must not be null.
 */
using ObreRo.Model.Ralmenia.response;
using ObreRo.UseCases.DriverTrip;
using ObreRo.ViewModels;
using Prism.Mvvm;
using System.Collections.Generic;

namespace ObreRo.Mapper
{
    public class MappingTripViewModel : BindableBase
    {
        public static TripViewModel Map(List<Trip> trips,Shift shift)
        {
            var tripViewModel = new TripViewModel()
            {
                TotalAmount = TripUseCase.GetTotalAmount(trips),
                NoOfTrips = TripUseCase.GetNoOfTrips(trips),
                VehicleNo = TripUseCase.GetVehicleNo(trips),
                ShiftNo = shift.ShiftNo
            };
            return tripViewModel;
        }
    }
}
