/*
 * Types the bus backend's JSON answers. Most are DratabexResponse<T> closed over one payload type,
 * so callers read S for the status, M for the message and D for the data. ShiftResponse and
 * AddFuelResponse carry S and M only. Response maps S onto a property named Error. The active
 * shift and active trip answers wrap a Result object instead of the envelope.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObreRo.Model.Dratabex.ApiResponse
{
    // Bus backend envelopes: {"S": status, "M": message, "D": data}.

    public class DratabexResponse<T>
    {
        /// <summary>
        /// No status values are fixed in this type, so status checks compare text.
        /// </summary>
        public string S { get; set; }
        public string M { get; set; }
        /// <summary>
        /// D stays null when the JSON lacks it, because Newtonsoft leaves unmatched members at
        /// their default.
        /// </summary>
        public T D { get; set; }
    }

    public class LoginResponse : DratabexResponse<DratabexDriver> { }

    /// <summary>
    /// The schedule sits one level deeper than in other answers: D is an object, and its Schedule
    /// list holds the days.
    /// </summary>
    public class ScheduleApiResponse : DratabexResponse<ScheduleData> { }

    public class ScheduleData
    {
        public List<ScheduleItem> Schedule { get; set; }
    }

    public class DriverSearchResponse : DratabexResponse<List<SearchRouteItem>> { }

    public class DriverRouteResponse : DratabexResponse<List<DriverRoute>> { }

    public class PassengerRouteResponse : DratabexResponse<List<Passenger>> { }

    public class RouteStopsResponse : DratabexResponse<List<Stop>> { }

    public class VehicleActiveTripResponse : DratabexResponse<TripData> { }

    public class GeoCodeLocationResponse : DratabexResponse<List<GeoCodeLocation>> { }

    public class VehicleTrackPointResponse : DratabexResponse<List<VehicleTrackPoint>> { }

    public class VehicleInfoResponse : DratabexResponse<List<VehicleInfo>> { }

    public class AddNewStopResponse : DratabexResponse<Stop> { }

    public class AddLeaveResponse : DratabexResponse<AddedLeaveData> { }

    /// <summary>
    /// Status and message only, with no payload member.
    /// </summary>
    public class ShiftResponse
    {
        public string S { get; set; }
        public string M { get; set; }
    }

    /// <summary>
    /// Like the schedule, history entries sit under D.Entity, not directly in D.
    /// </summary>
    public class HistoryResponse : DratabexResponse<HistoryData> { }

    public class HistoryData
    {
        public List<History> Entity { get; set; }
    }

    public class FuelResponse : DratabexResponse<List<Fuel>> { }

    public class AddFuelResponse
    {
        public string S { get; set; }
        public string M { get; set; }
    }

    public class FuelsListResponse : DratabexResponse<FuelsList> { }

    public class FuelStationsResponse : DratabexResponse<List<FuelStation>> { }

    public class FuelPricesResponse : DratabexResponse<List<FuelPrice>> { }

    public class OnDemandTripStartResponseRoot : DratabexResponse<OnDemandTripStartResponse> { }

    public class GetLeaveRecordResponse : DratabexResponse<List<LeaveRecord>> { }

    public class GetLeaveBalanceResponse : DratabexResponse<List<LeavesPlan>> { }

    public class OrganizationConfigurationResponse : DratabexResponse<List<OrganizationConfiguration>> { }

    /// <summary>
    /// Trip, attendance and stop-status answers: the envelope's S is handed on as the status
    /// ("SUCCESS" expected; null counts as success for stop status).
    /// </summary>
    public class Response
    {
        /// <summary>
        /// JsonProperty maps the JSON's S onto Error, so the status text lands in a property named
        /// Error even when it reports success.
        /// </summary>
        [JsonProperty("S")]
        public string Error { get; set; }
        public string M { get; set; }
    }

    /// <summary>{"Result":{"Value":{"D":{...},"S":"..."},"StatusCode":200}}; a null D = no shift.</summary>
    public class ActiveShiftResponse
    {
        public Result Result { get; set; }
    }

    /// <summary>
    /// Same shape as ActiveShiftResponse: a single Result member.
    /// </summary>
    public class ActiveTripResponse
    {
        public Result Result { get; set; }
    }
}
