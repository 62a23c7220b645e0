/*
 * Bindable search result row pairing a driver route with its display status and fleet number.
 */
using ObreRo.Model.Dratabex;
using Prism.Mvvm;

namespace ObreRo.ViewModels
{
    public class SearchRouteModel : BindableBase
    {
        string status="";
        public string Status
        {
            get { return status; }
            set { SetProperty(ref status, value); }
        }

        /// <summary>
        /// Defaults are an empty status and a single-space fleet number, so bound text is not null
        /// before values are set.
        /// </summary>
        string fleetNo= " ";
        public string FleetNo
        {
            get { return fleetNo; }
            set { SetProperty(ref fleetNo, value); }
        }

        SearchRouteItem driverRoute;
        public SearchRouteItem DriverRoute
        {
            get { return driverRoute; }
            set { SetProperty(ref driverRoute, value); }
        }


        public SearchRouteModel()
        {

        }
    }
}
