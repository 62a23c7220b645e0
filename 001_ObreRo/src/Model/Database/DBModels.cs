using System;
using SQLite;

namespace ObreRo.Model.Database
{
    /// <summary>
    /// Holds no columns or state; the constructor does nothing, and the entity classes below are
    /// separate top-level types.
    /// </summary>
    public class DBModels
    {
        public DBModels()
        {
            
        }

       
    }

    public class DTOAttendance
    {
        /// <summary>
        /// With AutoIncrement, SQLite assigns Id on insert, so callers leave it at 0 and read the
        /// new value back afterwards.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PassengerID { get; set; }
        public int StopID { get; set; }
        /// <summary>
        /// DbManager opens the connection with storeDateTimeAsTicks, so this DateTime is stored as
        /// an integer tick count.
        /// </summary>
        public DateTime SyncDate { get; set; }
        public int AttendanceAction { get; set; }
        public int RouteInstanceId { get; set; }
    }

    public class DTOHomeViewModel
    {
        /// <summary>
        /// Id defaults to 1 and is not AutoIncrement, so every new instance targets the same row. A
        /// second Insert with the default Id fails on the primary key, which keeps the table to one
        /// row unless Id is changed.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; } = 1;
        public DateTime syncDate { get; set; }
        public string HomeViewModels { get; set; }

    }

    public class DTOTripStatus
    {
        /// <summary>
        /// Keyed by RouteInstanceId, so there is at most one status row per route instance.
        /// </summary>
        [PrimaryKey]
        public int RouteInstanceId { get; set; }
        public bool HasTripStarted { get; set; }
        public DateTime TripStartTime { get; set; }
        public string VehicleGeneratedTripId { get; set; }
        public DateTime SyncDate { get; set; }
    }

    public class DTOStopStatus
    {
        /// <summary>
        /// Keyed by StopId alone, so a stop holds one row whatever VehicleGeneratedTripId it
        /// carries.
        /// </summary>
        [PrimaryKey]
        public int StopId { get; set; }
        public string VehicleGeneratedTripId { get; set; }
        public bool HasMarked { get; set; }
        public int OrderID { get; set; }
        public int ArrivedStatus { get; set; }
        public bool IsMarkAsSkiped { get; set; }
    }

    public class DTOAllPassengersViewModel
    {
        /// <summary>
        /// Same single-row pattern as DTOHomeViewModel, because Id defaults to 1.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; } = 1;
        public DateTime syncDate { get; set; }
        public string AllPassengers { get; set; }

    }

    public class DTOAssignedPassengersViewModel
    {
        /// <summary>
        /// Id defaults to 1, so the table keeps one route instance's list at a time unless Id is
        /// set. RouteInstanceId is a plain column with no key.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; } = 1;
        public DateTime syncDate { get; set; }
        public int RouteInstanceId { get; set; }

        public string AssignedPassengers { get; set; }

    }

    public class DTORequestTypeMessage
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int RequestTypeId { get; set; }
        public string Message { get; set; }
        public DateTime MessageDateTime { get; set; }
        public string Name { get; set; }
    }

    public class DTOInboxMessage
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// MessageId is an ordinary column with no uniqueness rule, so the same message can be
        /// stored twice under different local Ids.
        /// </summary>
        public int MessageId { get; set; }
        public int SenderId { get; set; }
        public bool IsRead { get; set; }
        public string Message { get; set; }
        public DateTime MessageDateTime { get; set; }
        public string SenderName { get; set; }
        public string Subject { get; set; }
    }

    public class DTOOrganizationConfiguration
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int OrgUnitId { get; set; }
        public bool AllowStopTrainingMode { get; set; }
        public bool CalculateTripEtas { get; set; }
        public bool ShowVehicleTrack { get; set; }
        public bool ShowTripCompleted { get; set; }
        public bool ShowTripInProgress { get; set; }
        public bool SendPassengerCheckInNotification { get; set; }
        public bool SendPassengerCheckOutNotification { get; set; }
        public int ShowArrivalInDistance { get; set; }
        public int AutoArrivalInDistance { get; set; }
    }

    /// <summary>Which app (bus "Dratabex" or taxi "Ralmenia") the user last chose; one row.</summary>
    public class AppContextDb
    {
        /// <summary>
        /// Id auto-increments, so keeping a single row depends on callers deleting earlier rows.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Cached schedule of one day: DutyDetails is List&lt;ScheduleItem&gt; as JSON.</summary>
    public class PTDriverDailyDutiesViewModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Holds DateTime ticks: DbManager sets it to local now plus one hour and compares it with
        /// DateTime.Now.Ticks.
        /// </summary>
        public long ExpirytimeStamp { get; set; }
        /// <summary>
        /// Lookups compare this string exactly, so the same date format must be used when saving
        /// and when reading.
        /// </summary>
        public string SelectedDate { get; set; }
        public string DutyDetails { get; set; }
    }

    /// <summary>Cached schedule of a date range: DutyDetails is List&lt;ScheduleItem&gt; as JSON.</summary>
    public class PTDriverMonthlyDutiesViewModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public long ExpirytimeStamp { get; set; }
        /// <summary>
        /// Cache hits need both strings to match exactly; a range that overlaps a cached one is not
        /// a hit.
        /// </summary>
        public string StartDateDate { get; set; }
        public string EndDateDate { get; set; }
        public string DutyDetails { get; set; }
    }
}
