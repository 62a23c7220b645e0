/*
 * Bindable group header for duties: a fleet number and route start and end times, with the
 * DutiesModel items listed under it in DriverRoutes, each change notified through SetProperty.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;

namespace ObreRo.ViewModels
{
    public class DutiesGroupModel : BindableBase
    {
        /// <summary>
        /// Starts empty rather than "N/A", so a new group reports IsFleetAvailable as true until a
        /// fleet number is set.
        /// </summary>
        private string fleetNumber = "";
        private DateTime? routeStartTime;
        private DateTime? routeEndTime;

        private ObservableCollection<DutiesModel> driverRoutes;

        public string FleetNumber
        {
            get { return fleetNumber; }
            set
            {
                SetProperty(ref fleetNumber, value);
            }
        }
        /// <summary>
        /// A group whose fleet is "N/A" has no vehicle assigned.
        /// </summary>
        public bool IsFleetAvailable => FleetNumber != "N/A";

        public DateTime? RouteStartTime
        {
            get { return routeStartTime; }
            set
            {
                SetProperty(ref routeStartTime, value);
            }
        }
        public DateTime? RouteEndTime
        {
            get { return routeEndTime; }
            set
            {
                SetProperty(ref routeEndTime, value);
            }
        }

        /// <summary>
        /// Replacing the collection notifies here; adding or removing items is reported by the
        /// ObservableCollection itself.
        /// </summary>
        public ObservableCollection<DutiesModel> DriverRoutes
        {
            get { return driverRoutes; }
            set
            {
                SetProperty(ref driverRoutes, value);
            }
        }

    }

}
