/*
 * One row of the home route list: a DriverRoute with its fleet number, training-mode flag and
 * status text. Every setter raises change notification, so a row updates on screen when
 * LoadAssignedRoutes changes its Status.
 */
using ObreRo.Model.Dratabex;
using Prism.Mvvm;

namespace ObreRo.ViewModels
{
    public class HomeViewModel : BindableBase
    {
        private bool isTraningMode;
        /// <summary>
        /// An empty status means the route has neither started nor completed.
        /// </summary>
        private string status = "";
        private string fleetNo = " ";

        public string Status
        {
            get => status;
            set
            {
                SetProperty(ref status, value, "Status");
            }
        }

        public string FleetNo
        {
            get => fleetNo;
            set
            {
                SetProperty(ref fleetNo, value, "FleetNo");
            }
        }

        public bool IsTraningMode
        {
            get => isTraningMode;
            set
            {
                SetProperty(ref isTraningMode, value, "IsTraningMode");
            }
        }

        public DriverRoute DriverRoute
        {
            get => driverRoute;
            set
            {
                SetProperty(ref driverRoute, value, "DriverRoute");
            }
        }
        private DriverRoute driverRoute;
    }
}
