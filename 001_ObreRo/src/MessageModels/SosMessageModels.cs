using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;

namespace ObreRo.MessageModels
{
    // Messages of the SOS "OnlineSubmit" service posted by the menu's SOS tile
    // (CustomMasterDetailPage.TapGestureRecognizerSOS_Tapped): header, line, status.
    // Each request body is {"apiname": ..., "InputParams": {...}}; each reply is
    // {"Results": [{"ReturnStatus": "S", "HhtQueryNoOut": ...}]}.

    public class OnlineSubmitMessageModel<T>
    {
        public string apiname { get; set; }
        public T InputParams { get; set; }
    }

    public class OnlineSubmitReturn
    {
        public string ReturnStatus { get; set; }
        public string HhtQueryNoOut { get; set; }
    }

    public class OnlineSubmitResult
    {
        public List<OnlineSubmitReturn> Results { get; set; } = new List<OnlineSubmitReturn>();
    }

    /// <summary>
    /// Record of one call (input, raw request, output), sent on to the monitoring socket.
    /// </summary>
    public class OnlineSubmitApiInfo<TInput, TRaw, TOutput>
    {
        public string ApiName { get; set; }
        public TInput InputParams { get; set; }
        public TRaw RawJson { get; set; }
        public TOutput OutputParams { get; set; }
    }

    public class PostHeaderMessage
    {
        public string ObsId { get; set; }
        public string BranchCode { get; set; }
        public string DriverPin { get; set; }
        public string CompletionDate { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string JobId { get; set; }
        public string JobStatus { get; set; }
    }

    public class PostHeaderMessageModel : OnlineSubmitMessageModel<PostHeaderMessage> { }

    public class HeaderResult : OnlineSubmitResult { }

    public class PostHeaderApiInfoMessage : OnlineSubmitApiInfo<PostHeaderMessage, PostHeaderMessageModel, HeaderResult> { }

    public class PostLineMessage
    {
        public string ObsId { get; set; }
        public string HhtQueryNo { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string WfStatus { get; set; }
        public string ManOrderNoIn { get; set; }
    }

    public class PostLineMessageModel : OnlineSubmitMessageModel<PostLineMessage> { }

    public class PostLineResult : OnlineSubmitResult { }

    public class PostLineApiInfoMessage : OnlineSubmitApiInfo<PostLineMessage, PostLineMessageModel, PostLineResult> { }

    public class PostStatusMessage
    {
        public string ObsId { get; set; }
        public string HhtQueryNoIn { get; set; }
        public string ModeofQuery { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }

    public class PostStatusMessageModel : OnlineSubmitMessageModel<PostStatusMessage> { }

    public class PostStatusResult : OnlineSubmitResult { }

    public class PostStatusApiInfoMessage : OnlineSubmitApiInfo<PostStatusMessage, PostStatusMessageModel, PostStatusResult> { }

    /// <summary>
    /// Envelope for the monitoring socket: the kind of call (3 header, 4 line, 5 status) and its JSON.
    /// </summary>
    public class FactoryMessageModel<T>
    {
        public int ActionType { get; set; }
        public string MessageRawJson { get; set; }
    }

    /// <summary>
    /// New ids for the observations and a running number for the query numbers.
    /// </summary>
    public class SequenceGuidProvider
    {
        private static int sequence;

        public Guid NewGuid() => Guid.NewGuid();

        public int GetSequence(Guid id) => Interlocked.Increment(ref sequence) - 1;
    }

    public static class JSONSerialization
    {
        public static string Serialize(object value) => JsonConvert.SerializeObject(value);

        public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
