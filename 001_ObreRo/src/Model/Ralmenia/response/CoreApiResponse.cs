/*
 * Response envelope whose Error, Status, Message and Data use the short JSON keys E, S, M and D,
 * and Newtonsoft leaves out any of them that are null. The non-generic subclass fixes the payload
 * type to object. DashboardData is one payload shape, holding a booking, counts, a rating, revenue
 * and the current trip.
 */
using Newtonsoft.Json;
using System;

namespace ObreRo.Model.Ralmenia.response
{
    public class CoreApiResponse : CoreApiResponse<object>
    {
    }

    public class CoreApiResponse<TData>
    {
        
        [JsonProperty(PropertyName = "E", NullValueHandling = NullValueHandling.Ignore)]
        public ErrorDetail Error { get; set; }

        [JsonProperty(PropertyName = "S", NullValueHandling = NullValueHandling.Ignore)]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "M", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "D", NullValueHandling = NullValueHandling.Ignore)]
        public TData Data { get; set; }

        public CoreApiResponse() { }

        public CoreApiResponse(string status, string message, TData data)
        {
            Status = status;
            Message = message;
            Data = data;
        }

        /// <summary>
        /// The error goes in through ToString, which returns ErrorCode.Error, so ErrorCodes.FAILED
        /// becomes Status "FAILED".
        /// </summary>
        public CoreApiResponse(ErrorCode error, string message, TData data) : this(error.ToString(), message, data)
        {
        }

        /// <summary>
        /// Data becomes default(TData), which is null for reference types, so the D key is then
        /// left out on serialization.
        /// </summary>
        public CoreApiResponse(ErrorCode error, string message) : this(error, message, default(TData))
        {
        }
    }


    public class DashboardData
    {
        public Booking Booking { get; set; }
        public int Complaints { get; set; }
        public int Trips { get; set; }
        public Single Rating { get; set; }
        public string Revenue { get; set; }
        public CurrentTrip Trip { get; set; }
    }
}
