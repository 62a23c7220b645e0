/*
 * Bindable row for one duty, wrapping a ScheduledTrip with its display status, fleet number, trip
 * status code and a fleet-availability flag, each notified through SetProperty.
 */
using ObreRo.Model.Dratabex;
using Prism.Mvvm;

namespace ObreRo.ViewModels
{
    public class DutiesModel : BindableBase
    {
        private string status = "";
        /// <summary>
        /// Defaults to "N/A", the marker DutiesGroupModel treats as no vehicle; IsFleetAvailable is
        /// held separately and does not follow this value.
        /// </summary>
        private string fleetNo = "N/A";
        /// <summary>
        /// Public fields: writing them directly skips SetProperty and raises no change
        /// notification, so bindings update only through the properties.
        /// </summary>
        public bool isFleetAvailable;
        public int tripStatus;
        private ScheduledTrip driverRoute;

        public string Status
        {
            get { return status; }
            set
            {
                SetProperty(ref status, value);
            }
        }
        public bool IsFleetAvailable
        {
            get { return isFleetAvailable; }
            set
            {
                SetProperty(ref isFleetAvailable, value);
            }
        }
        public int TripStatus
        {
            get { return tripStatus; }
            set
            {
                SetProperty(ref tripStatus, value);
            }
        }

        public ScheduledTrip DriverRoute
        {
            get { return driverRoute; }
            set
            {
                SetProperty(ref driverRoute, value);
            }
        }
        public string FleetNo
        {
            get { return fleetNo; }
            set
            {
                SetProperty(ref fleetNo, value);

            }
        }

    }
}
