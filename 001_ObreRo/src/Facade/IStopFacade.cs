/*
 * Declares what the route screens need from their facade. Passengers, stops, the vehicle's active
 * trip, attendance, stop status, trip start and end and vehicle positions come through awaitable
 * calls. Attendance, trip status, stop status and organization settings kept on the device are
 * read and written synchronously. The local stop status is keyed by the vehicle-generated trip id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;

namespace ObreRo.Facade
{
    /// <summary>Route work: stops, passengers, trips, attendance and their local state.</summary>
    public interface IStopFacade : IBasePageDelegate
    {
        Task<List<Passenger>> GetPassengerRoute();
        /// <summary>
        /// Stops are fetched by route id here but by route instance id in GetAllStopsData; the two
        /// methods take different kinds of id.
        /// </summary>
        Task<List<Stop>> GetAllStopsByRouteIdData(int routeId);
        Task<List<Stop>> GetAllStopsData(int routeInstanceId);
        Task<List<Passenger>> GetAllPassengerData(int routeInstanceId);
        Task<TripData> GetStopStatusForVehicleTrip(int vehicleId);
        Task<string> PutAttendance(List<AttendanceRequest> attendanceRequest);
        Task<string> UpdateStopStatus(StopStatusRequest stopStatusRequest);
        /// <summary>
        /// Takes a list, so several trip starts or ends can go out in one call.
        /// </summary>
        Task<string> TripStartEnd(List<TripRequest> tripRequest);
        Task<OnDemandTripStartResponse> TripStartEndOnDemand(OnDemandTripRequest tripRequest);
        /// <summary>
        /// The attendance action is passed as a plain int, the same form as Attendance.Action.
        /// </summary>
        void SavePassengerAttendance(int passengerID, int stopID, int attendanceAction, int routeInstanceId);
        void DeleteAttendanceByRouteInstanceId(int routeInstanceId);
        int LoadPassengersAttendance(int passengerID, int stopID);
        void SaveTripStatus(int routeInstanceId, bool hasStarted, DateTime tripStartTime, string vehicleGeneratedTripId);
        DTOOrganizationConfiguration LoadOrganizationConfiguration(int orgId);
        DTOTripStatus LoadTripStatus(int routeID);
        List<DTOStopStatus> LoadStopStatus(string VehicleGeneratedTripId);
        DTOStopStatus LastMarkedStopOrderID(string VehicleGeneratedTripId);
        /// <summary>
        /// Picks one stored stop status by trip id, stop id and order id together.
        /// </summary>
        DTOStopStatus LoadStopStatus(string VehicleGeneratedTripId, int stopID, int orderID);
        void DeleteStopsStatus();
        void SaveStopStatus(string VehicleGeneratedTripId, int stopID, bool hasMarked, int orderID, int arrivedStatus, bool isMarkAsSkiped);
        List<DTOTripStatus> LoadAllTripStatus(Func<DTOTripStatus, bool> predicate = null);
        Task<List<VehicleTrackPoint>> FindVehicle();
    }
}
