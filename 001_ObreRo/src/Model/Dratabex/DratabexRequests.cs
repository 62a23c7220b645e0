/*
 * Defines the JSON bodies the app sends to the bus backend: new stops, leave, passenger
 * assignment, shift start and end, trip start and end, attendance, stop status and on-demand
 * trips. Several requests nest smaller types, such as TripRequest holding Start, End and TripStop
 * lists, and AttendanceRequest holding Attendance entries. They refer back to earlier data through
 * route instance, stop instance and vehicle-generated trip ids.
 */
using System;
using System.Collections.Generic;

namespace ObreRo.Model.Dratabex
{
    // Request bodies for the bus backend; Newtonsoft writes the property names as they are here.

    public class AddStopRequest
    {
        public string name { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        /// <summary>
        /// Ties the new stop to one route instance, the same kind of id by which stop lists are
        /// fetched.
        /// </summary>
        public int routeInstanceId { get; set; }
    }

    public class AddLeaveRequest
    {
        /// <summary>1 sick, 2 casual, 3 annual.</summary>
        public int type { get; set; }
        /// <summary>"yyyy-MM-dd".</summary>
        public string start { get; set; }
        public string end { get; set; }
        public string comment { get; set; }
    }

    public class AssignPassengerRequest
    {
        public int routeId { get; set; }
        public int routeInstanceId { get; set; }
        public int pickStopId { get; set; }
        /// <summary>
        /// Assignments and removals travel in one request; neither list has an initializer, so
        /// either can be left null.
        /// </summary>
        public List<int> assignPassengerIds { get; set; }
        public List<int> deAssignPassengerIds { get; set; }
    }

    /// <summary>EndDateTime empty = start of shift, otherwise its end.</summary>
    public class ShiftRequest
    {
        public int DriverId { get; set; }
        public int VehicleId { get; set; }
        /// <summary>
        /// Times go as preformatted strings, not DateTime values.
        /// </summary>
        public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
    }

    /// <summary>Start only = start the trip; End set = end it.</summary>
    public class TripRequest
    {
        public string VehicleGeneratedTripId { get; set; }
        public Start Start { get; set; }
        /// <summary>
        /// Only Start carries a RouteInstanceId, so an ending request identifies its trip by
        /// VehicleGeneratedTripId alone.
        /// </summary>
        public End End { get; set; }
        /// <summary>
        /// TripStop copies the Stop fields a trip needs and keeps StopInstanceId, the id that
        /// attendance and stop-status requests also use.
        /// </summary>
        public List<TripStop> Stops { get; set; }
    }

    public class Start
    {
        public int RouteInstanceId { get; set; }
        /// <summary>
        /// Time is text here, while TripStop.ArrivalTime and StopStatusRequest.ActionDateTime are
        /// DateTime values, which Newtonsoft writes in ISO 8601 form by default.
        /// </summary>
        public string Time { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
    }

    public class End
    {
        public string Time { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
    }

    public class TripStop
    {
        public string Name { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public DateTime ArrivalTime { get; set; }
        public int WaitTime { get; set; }
        public int Order { get; set; }
        public int StopInstanceId { get; set; }
    }

    public class AttendanceRequest
    {
        /// <summary>
        /// The trip id appears both here and in each Attendance entry.
        /// </summary>
        public string VehicleGeneratedTripId { get; set; }
        public List<Attendance> Attendance { get; set; }
    }

    public class Attendance
    {
        public string VehicleGeneratedTripId { get; set; }
        public string Type { get; set; }
        /// <summary>The passenger id.</summary>
        public int Id { get; set; }
        public int StopInstanceId { get; set; }
        /// <summary>AttendanceAction as int.</summary>
        public int Action { get; set; }
        public string Time { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
    }

    public class StopStatusRequest
    {
        public string VehicleGeneratedTripId { get; set; }
        public int StopInstanceId { get; set; }
        /// <summary>StopStatusActionType as int.</summary>
        public int ActionType { get; set; }
        public DateTime ActionDateTime { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
    }

    public class OnDemandTripRequest
    {
        /// <summary>
        /// Takes the route's RouteId; the RouteInstanceId to use afterwards comes back in
        /// OnDemandTripStartResponse.
        /// </summary>
        public int RouteId { get; set; }
        public string StartTime { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
    }
}
