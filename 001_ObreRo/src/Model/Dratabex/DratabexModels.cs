/*
 * Holds the shapes of the bus backend's data, most of them reached through the D payload of a
 * response envelope. Records are linked by ids, not object references. Stop.StopInstanceId is the
 * value that PassengerRoute, TripStopStatus, CurrentStop and the trip requests point at. OrgUnitId
 * recurs on routes, vehicle labels and OrganizationConfiguration. Only DratabexDriver carries
 * SQLite attributes. LeaveRecord and LeavesPlan turn their numeric codes into display text through
 * read-only properties.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace ObreRo.Model.Dratabex
{
    /// <summary>
    /// The logged-in bus driver or supervisor (login D); also the local table holding that one row.
    /// </summary>
    public class DratabexDriver
    {
        /// <summary>
        /// Id is the SQLite primary key, so the table can never hold two rows with the same driver
        /// Id.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string EmployeeId { get; set; }
        public string PhoneNo { get; set; }
        public string Token { get; set; }
        public string Tag { get; set; }
        /// <summary>1 = duties (PT) driver.</summary>
        public int DriverRole { get; set; }
    }

    public class DriverRoute
    {
        /// <summary>
        /// RouteId names the route itself, while RouteInstanceId is what the stop, passenger and
        /// trip calls take. Examples are IStopFacade.GetAllStopsData, PassengerRoute and Start, so
        /// the two ids must not be swapped.
        /// </summary>
        public int RouteId { get; set; }
        public int RouteInstanceId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>Null or empty when no trip is running on this route.</summary>
        public string VehicleGeneratedTripId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime RouteStartTime { get; set; }
        public DateTime RouteEndTime { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null when the JSON omits it.
        /// </summary>
        public List<Stop> Stops { get; set; }
        public int OrgUnitId { get; set; }
        public bool IsTraningMode { get; set; }
        public bool CanStartTrip { get; set; }
        /// <summary>1 = pickup, 2 = drop-off (1..4).</summary>
        public int Type { get; set; }
        public bool IsNotSupervisor { get; set; }
    }

    public class Stop
    {
        public int Id { get; set; }
        /// <summary>
        /// Of the two ids, StopInstanceId is the one that PassengerRoute, TripStopStatus,
        /// CurrentStop, TripStop, Attendance and StopStatusRequest carry. Lookups from those
        /// records must match on it, not on Id.
        /// </summary>
        public int StopInstanceId { get; set; }
        public string Name { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public int Order { get; set; }
        public DateTime StopArrivalTime { get; set; }
        public int WaitTime { get; set; }
        /// <summary>Encoded polyline from the previous stop.</summary>
        public string EncodedRoute { get; set; }
        public DateTime ArrivalTime { get; set; }
    }

    public class Passenger
    {
        public int Id { get; set; }
        public int PassengerId { get; set; }
        public string Name { get; set; }
        public string PhoneNo { get; set; }
        public string QatarId { get; set; }
        /// <summary>Matches VehicleLabel.Label of the vehicle serving the passenger.</summary>
        public string Label { get; set; }
        public string IdTag { get; set; }
        /// <summary>
        /// A passenger can have several entries here, one per route instance, each with its own
        /// pick-up and drop-off stop instance.
        /// </summary>
        public List<PassengerRoute> Routes { get; set; }
        public List<Guardian> Guardians { get; set; }
    }

    public class PassengerRoute
    {
        public int RouteInstanceId { get; set; }
        /// <summary>
        /// Both stop fields hold Stop.StopInstanceId values, not Stop.Id.
        /// </summary>
        public int PickStopInstanceId { get; set; }
        public int DropStopInstanceId { get; set; }
    }

    public class Guardian
    {
        public string Name { get; set; }
        public string PhoneNo { get; set; }
        public string QatarId { get; set; }
    }

    /// <summary>
    /// A search hit returned by GetDriverSearchedRoute, holding only id, name and code, with no
    /// instance id or stops.
    /// </summary>
    public class SearchRouteItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }

    /// <summary>One day of the driver's schedule (POST /drivers/driverschedule).</summary>
    public class ScheduleItem
    {
        public DateTime RouteScheduleDate { get; set; }
        /// <summary>Holds "Last synced at ..." or a "failed"/"not synced" notice.</summary>
        public string Message { get; set; }
        public List<ScheduledTrip> ScheduledTrips { get; set; }
    }

    public class ScheduledTrip
    {
        /// <summary>
        /// Together with ScheduledTaskId, this pairs up the same way RouteId and RouteInstanceId do
        /// on DriverRoute.
        /// </summary>
        public int RouteId { get; set; }
        /// <summary>The route instance id.</summary>
        public int ScheduledTaskId { get; set; }
        public string RouteName { get; set; }
        public string RouteCode { get; set; }
        /// <summary>"HH:mm:ss".</summary>
        public string StartTime { get; set; }
        /// <summary>"HH:mm:ss".</summary>
        public string EndTime { get; set; }
        /// <summary>
        /// Beside the "HH:mm:ss" text times, these carry full DateTime values for the same trip.
        /// </summary>
        public DateTime RouteStartTime { get; set; }
        public DateTime RouteEndTime { get; set; }
        /// <summary>"N/A" when no vehicle is assigned.</summary>
        public string FleetNumber { get; set; }
        public bool isFleetAvaible { get; set; }
        public bool CanStartTrip { get; set; }
    }

    public class VehicleTrackPoint
    {
        /// <summary>
        /// VehicleId sits at the top level, while the fleet number and the coordinates are nested
        /// one level down. A nested object missing from the JSON leaves TrackedVehicle or
        /// VehiclePoint null.
        /// </summary>
        public int VehicleId { get; set; }
        public TrackedVehicle TrackedVehicle { get; set; }
        public VehiclePoint VehiclePoint { get; set; }
    }

    public class TrackedVehicle
    {
        public string FleetNo { get; set; }
    }

    public class VehiclePoint
    {
        public double Lat { get; set; }
        public double Lon { get; set; }
    }

    public class VehicleInfo
    {
        public int Id { get; set; }
        public string FleetNo { get; set; }
        public string PlateNo { get; set; }
        /// <summary>
        /// Each VehicleLabel pairs a label with an OrgUnitId, so one vehicle can carry a different
        /// label in each org unit.
        /// </summary>
        public List<VehicleLabel> VehicleLabels { get; set; }
    }

    public class VehicleLabel
    {
        public int OrgUnitId { get; set; }
        public string Label { get; set; }
    }

    public class GeoCodeLocation
    {
        /// <summary>
        /// A place name with its coordinates; this is the element type of
        /// IAddRouteFacade.GetLocationName.
        /// </summary>
        public string Name { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
    }

    /// <summary>The running trip of a vehicle (GET /trips/getActiveVehicleTrip, D).</summary>
    public class TripData
    {
        /// <summary>
        /// TripStops gives the status of each stop instance on the trip. CurrentStop carries only a
        /// StopInstanceId, so anything more about it must come from the matching TripStops entry or
        /// Stop.
        /// </summary>
        public List<TripStopStatus> TripStops { get; set; }
        public CurrentStop CurrentStop { get; set; }
    }

    public class TripStopStatus
    {
        public int StopInstanceId { get; set; }
        /// <summary>
        /// Both times are nullable, so an entry can arrive with either, both or neither set.
        /// </summary>
        public DateTime? ArrivalTime { get; set; }
        public DateTime? DepartureTime { get; set; }
        /// <summary>Any non-null value counts as skipped.</summary>
        public bool? IsSkipped { get; set; }
    }

    public class CurrentStop
    {
        public int StopInstanceId { get; set; }
    }

    /// <summary>
    /// The answer to IStopFacade.TripStartEndOnDemand. It holds the new trip's id, its route
    /// instance and its stops, the same three fields DriverRoute supplies for a scheduled route.
    /// </summary>
    public class OnDemandTripStartResponse
    {
        public string VehicleGeneratedTripId { get; set; }
        public int RouteInstanceId { get; set; }
        public List<Stop> Stops { get; set; }
        public DateTime StartTime { get; set; }
    }

    public class OrganizationConfiguration
    {
        public int Id { get; set; }
        /// <summary>
        /// Settings are held per OrgUnitId, the same field found on DriverRoute and VehicleLabel;
        /// Id is the record's own key.
        /// </summary>
        public int OrgUnitId { get; set; }
        public bool AllowStopTrainingMode { get; set; }
        public bool CalculateTripEtas { get; set; }
        public bool ShowVehicleTrack { get; set; }
        public bool ShowTripCompleted { get; set; }
        public bool ShowTripInProgress { get; set; }
        public bool SendPassengerCheckInNotification { get; set; }
        public bool SendPassengerCheckOutNotification { get; set; }
        /// <summary>Metres.</summary>
        public int ShowArrivalInDistance { get; set; }
        /// <summary>Metres.</summary>
        public int AutoArrivalInDistance { get; set; }
    }

    /// <summary>A past shift (GET /driver/shift/history).</summary>
    public class History
    {
        public int Id { get; set; }
        public string FleetNo { get; set; }
        public string PhoneNo { get; set; }
        public DateTime DisplayShiftStartTime { get; set; }
        /// <summary>
        /// Unlike the start time, this is nullable, so a listed shift can have no end time.
        /// </summary>
        public DateTime? DisplayShiftEndTime { get; set; }
        public double VehicleDistanceEnd { get; set; }
        public double FuelConsumptionEnd { get; set; }
    }

    /// <summary>A fuel record (GET /fuel/records/{type}).</summary>
    public class Fuel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string FleetNo { get; set; }
        public double Volume { get; set; }
        public double Price { get; set; }
        public DateTime FilledTime { get; set; }
        /// <summary>1 = approved, 2 = rejected, 3 = pending.</summary>
        public int Approved { get; set; }
    }

    public class FuelsList
    {
        /// <summary>
        /// Fuels gives each type's code and name. FuelTypeGrade holds the grades, found through
        /// each type's name.
        /// </summary>
        public List<FuelType> Fuels { get; set; }
        public FuelTypeGrade FuelTypeGrade { get; set; }
    }

    public class FuelType
    {
        public int Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Grades per fuel type, read by reflection: one property per FuelType.Name without spaces.
    /// </summary>
    public class FuelTypeGrade
    {
        /// <summary>
        /// Under the reflection rule above, a FuelType named "Diesel" reads this list, so any
        /// further fuel type needs its own property here.
        /// </summary>
        public List<FuelGrade> Diesel { get; set; }
        public List<FuelGrade> Gasoline { get; set; }
    }

    public class FuelGrade
    {
        public int Code { get; set; }
        public string Name { get; set; }
    }

    public class FuelStation
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class FuelPrice
    {
        public int Id { get; set; }
        public double Price { get; set; }
    }

    public class DriverInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string EmployeeNo { get; set; }
    }

    public class UserInfo
    {
        public int Id { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// Newtonsoft writes these names as declared, so the lower-case spelling is what goes into the
    /// JSON.
    /// </summary>
    public class FuelIndicatorUpload
    {
        public string fileContent { get; set; }
        public string fileName { get; set; }
        public string mimeType { get; set; }
        public string type { get; set; }
    }

    public class LeaveRecord
    {
        public int Id { get; set; }
        /// <summary>1 sick, 2 casual, 3 annual, 4 vacation.</summary>
        public int Type { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>0 pending, 1 rejected, 2 approved, 3 taken.</summary>
        public int Status { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Day, abbreviated month name and four-digit year, joined by " - ". No culture is passed,
        /// so month names follow the current culture.
        /// </summary>
        public string StartEndDate => StartTime.ToString("dd MMM yyyy") + " - " + EndTime.ToString("dd MMM yyyy");
        /// <summary>
        /// Mapped through LeavesPlan.TypeName: for example, 3 gives "Annual", and any code outside
        /// 1 to 4 gives an empty string.
        /// </summary>
        public string LeaveTypeValue => LeavesPlan.TypeName(Type);
        public string StatusValue
        {
            get
            {
                // A code outside 0 to 3, for example 5, falls to the default and shows as an empty
                // string.
                switch (Status)
                {
                    case 0: return "Pending";
                    case 1: return "Rejected";
                    case 2: return "Approved";
                    case 3: return "Taken";
                    default: return "";
                }
            }
        }
    }

    public class LeavesPlan
    {
        public int Type { get; set; }
        public DateTime PeriodStartTime { get; set; }
        /// <summary>
        /// The amounts are doubles, so fractional values fit.
        /// </summary>
        public double Utilized { get; set; }
        public double Available { get; set; }
        public double Allocated { get; set; }

        /// <summary>
        /// Shared with LeaveRecord.LeaveTypeValue; being internal, it can be called only from this
        /// assembly.
        /// </summary>
        internal static string TypeName(int type)
        {
            switch (type)
            {
                case 1: return "Sick";
                case 2: return "Casual";
                case 3: return "Annual";
                case 4: return "Vacation";
                default: return "";
            }
        }
    }

    public class AddedLeaveData
    {
        /// <summary>
        /// The id the backend gave the new leave, delivered as the D of AddLeaveResponse.
        /// </summary>
        public int Id { get; set; }
    }
}
