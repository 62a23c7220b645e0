/*
 * Data shapes for driver requests and the inbox. SendRequestParameters is the body sent to the
 * server. RequestType and InboxMessage, with its InboxMessageData, are the items listed in D of
 * the S/M/D response classes. InboxMessageModel and RequestTypeMessageModel are the flat rows the
 * lists bind to.
 */
using System;
using System.Collections.Generic;

namespace ObreRo.Model.Dratabex.Messages
{
    /// <summary>Body of POST /driverrequests/sendRequest (RequestId 1 = SOS).</summary>
    public class SendRequestParameters
    {
        public double Lat { get; set; }
        public double Lon { get; set; }
        public int RequestId { get; set; }
    }

    public class RequestType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string IconPath { get; set; }
    }

    public class InboxMessage
    {
        public int Id { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public DateTime CreatedOn { get; set; }
        public InboxMessageData Data { get; set; }
    }

    public class InboxMessageData
    {
        public int SenderId { get; set; }
        public string SenderName { get; set; }
    }

    /// <summary>A row of the inbox lists.</summary>
    public class InboxMessageModel
    {
        public DateTime CreatedOn { get; set; }
        public string Message { get; set; }
        public string Subject { get; set; }
        public string SenderName { get; set; }
        public int SenderId { get; set; }
        public int TotalUnReadMessage { get; set; }

        /// <summary>
        /// Uses the current culture with a 12-hour clock, so a message at 14:05 shows its time as
        /// "02:05 PM"; the month name and AM/PM marker follow the culture.
        /// </summary>
        public string CreatedOnString => CreatedOn.ToString("dd MMM yyyy hh:mm tt");
        /// <summary>
        /// False for zero and for any negative count.
        /// </summary>
        public bool EnableUnReadMessageCount => TotalUnReadMessage > 0;
    }

    /// <summary>A request type tile, or one sent request in its history.</summary>
    public class RequestTypeMessageModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public string ImagePath { get; set; }
        public DateTime MessageDateTime { get; set; }

        /// <summary>
        /// Same format and culture rule as InboxMessageModel.CreatedOnString.
        /// </summary>
        public string MessageDateTimeString => MessageDateTime.ToString("dd MMM yyyy hh:mm tt");
    }

    public class RequestTypeResponse
    {
        /// <summary>
        /// S, M and D repeat in all three response classes; only the type of D differs.
        /// </summary>
        public string S { get; set; }
        public string M { get; set; }
        public List<RequestType> D { get; set; }
    }

    public class InboxMessageResponse
    {
        public string S { get; set; }
        public string M { get; set; }
        public List<InboxMessage> D { get; set; }
    }

    public class PostRequestTypeResponse
    {
        public string S { get; set; }
        public string M { get; set; }
        /// <summary>
        /// Here D is a single string instead of a list.
        /// </summary>
        public string D { get; set; }
    }
}
