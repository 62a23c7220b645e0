/*
 * Holds the server addresses and endpoint paths the app calls, plus an environment setting. Config
 * builds each full endpoint by appending a path to SERVER_URL. SERVER_URL comes from the
 * OBRERO_SERVER_URL environment variable when it is set, and from a built-in default otherwise.
 * EnvironmentConfig keeps the selected environment and a table of per-environment URL prefixes.
 */
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;

namespace ObreRo
{
    public enum EnvironmentType
    {
        Dev,
        UAT,
        Stage,
        Live
    }

    public static class EnvironmentConfig
    {
        public static string SelectedServerUrl
        {
         get { return ""; }
        }

        public static EnvironmentType SelectedEnvironment { get; set; }

        public static void setSelectedServerUrl(EnvironmentType environment)
        {
            SelectedEnvironment = environment;
        }

        /// <summary>
        /// Keys cover Dev, Stage and Live but not UAT, so reading UAT through the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<EnvironmentType, string> EnvironmentUrls = new Dictionary<EnvironmentType, string>()
        {
            { EnvironmentType.Dev,"https://dev-" },
            { EnvironmentType.Stage, "https://stg-" },
            { EnvironmentType.Live,"https://" },
        };
    }

    public static class Config
    {
        /// <summary>
        /// Read once when the class initializes, so changing the variable afterwards affects
        /// neither this field nor any endpoint built from it. Static initializers run in
        /// declaration order, so this must stay above every field that appends to it; otherwise
        /// those fields would see null and lose the host.
        /// </summary>
        public static readonly string SERVER_URL = System.Environment.GetEnvironmentVariable("OBRERO_SERVER_URL") ?? "https://dcapi.fleetdriver.example";
        public static int HTTP_CLIENT_TIMEOUT_SECONDS = 30;
        /// <summary>
        /// Unlike the readonly endpoints this field can be reassigned at run time, but its initial
        /// value is built from SERVER_URL the same way.
        /// </summary>
        public static string LOGIN = SERVER_URL + "/login";
        public static readonly string MarkAsUberTrip = SERVER_URL + "/MarkAsUberTrip";
        public static readonly string UnMarkAsUberTrip = SERVER_URL + "/UnmarkExternalTrip";
        public static readonly string LOGOUT = SERVER_URL + "/logout";
        public static readonly string SYNC_BOOKING = SERVER_URL + "/booking";
        public static readonly string SYNC_DATA = SERVER_URL + "/data";
        public static readonly string DRIVER_ANALYTIC = SERVER_URL + "/analytics";
        public static readonly string DRIVER_SHIFT = SERVER_URL + "/shifts";
        public static readonly string DRIVER_TRIP = SERVER_URL + "/trips";
        /// <summary>
        /// These three are relative paths with no host, so a caller has to prepend a base address
        /// before using them.
        /// </summary>
        public static readonly string DRIVER_SURVEY = "/surveyresponse/createResponse";
        public static readonly string AID_Reconcilliation = "/attendance/report";
        public static readonly string DRIVER_SURVEY_DWAC = "/surveyResponse/AddByType/2";
        public static readonly string RANK = SERVER_URL + "/ranks";
        public static readonly string RALMENIA_DRIVER_IMAGE_ENDPOINT = "https://consumer.fleetdriver.example/apiv2/driver/image/";
        /// <summary>
        /// Same fallback pattern as SERVER_URL, using its own environment variable.
        /// </summary>
        public static readonly string DRATABEX_BASE_URL = System.Environment.GetEnvironmentVariable("OBRERO_DRATABEX_URL") ?? "https://itmsdriverapi.fleetdriver.example";
        public static readonly string FCM_TOKEN = SERVER_URL + "/fcm_token";
        public static readonly string DRATABEX_PASSENGER_URL = "https://media.fleetdriver.example/passengers/image/";
        public static readonly string DRATABEX_DRIVER_URL = "https://media.fleetdriver.example/drivers/image/";
        public static readonly string DRATABEX_SUPERVISOR_URL = "https://media.fleetdriver.example/supervisor/image/";

        /// <summary>
        /// Mutable and not readonly; Position is a struct taking latitude then longitude, so an
        /// assignment replaces the whole point.
        /// </summary>
        public static Position DOHA_CENTER = new Position(25.285483, 51.531050);

    }
}
