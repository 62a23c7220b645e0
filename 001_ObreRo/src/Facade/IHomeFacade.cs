/*
 * Declares what the home screen needs from its facade. Vehicles, routes, the schedule, shift start
 * and end, and organization settings come through awaitable calls. Saved routes, trip statuses,
 * configuration and attendance data are read and written synchronously on the device. Through
 * IBasePageDelegate, the same object also shows progress, errors and success.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.ViewModels;

namespace ObreRo.Facade
{
    /// <summary>Home screen data: vehicle, routes, schedule, shift and the local caches.</summary>
    public interface IHomeFacade : IBasePageDelegate
    {
        Task<List<VehicleTrackPoint>> FindVehicle();
        Task<List<VehicleInfo>> GetAssignedVehicle();
        Task<List<VehicleInfo>> GetAssignedVehicleBySearch(string taxt);
        Task<List<SearchRouteItem>> GetDriverSearchedRoute(string searchText);
        Task<List<DriverRoute>> GetDriverAssignedRoute();
        /// <summary>
        /// The date range is given as two strings rather than DateTime values, so callers must
        /// format them.
        /// </summary>
        Task<List<ScheduleItem>> GetDriverSchedualeRoute(string startDate, string endDate);
        ObservableCollection<HomeViewModel> LoadSavedRoutes();
        void SaveRoutes(ObservableCollection<HomeViewModel> homeViewModels);
        void SaveConfiguration(List<OrganizationConfiguration> OrgConfigurations);
        void DeleteRoutes();
        void DeleteRouteByID(string routeID);
        DTOTripStatus LoadTripIfAnyInProgerssStatus();
        List<DTOTripStatus> LoadAllTripStatus();
        Task UpdateNotificationToken();
        /// <summary>
        /// One call serves both shift start and shift end; the ShiftRequest's EndDateTime decides
        /// which.
        /// </summary>
        Task<string> StartEndShift(ShiftRequest shiftRequest);
        Task<List<OrganizationConfiguration>> GetOrganizationConfiguration();
        void clearAllAttendenceDate();
        void ClearAllLocalStorageData();
    }
}
