/*
 * Gathers the app's fixed values in one class: user-facing messages and progress texts, key
 * strings, date and time formats, payment and approval codes, layout sizes and resource key names.
 * Almost all members are compile-time constants, which C# copies into every place that uses them,
 * so a changed value reaches only code compiled against the new value. The four API members are
 * properties instead. They rebuild a URL template on each read from
 * EnvironmentConfig.SelectedServerUrl and a Config endpoint, leaving numbered placeholders for
 * string.Format to fill.
 */
using System;
namespace ObreRo
{
    public class Constants
    {
        public const string ObreRo = "ObreRo";
        public const string InProgress = "In progress";
        public const string Completed = "completed";
        public const string NoInternet = "No Internet Connection Available";
        /// <summary>
        /// Key strings like these hold text equal to the member name, so renaming a member without
        /// its value, or the other way round, makes the two drift apart.
        /// </summary>
        public const string StartDate = "StartDate";
        public const string HasShiftStarted = "HasShiftStarted";

        public const string HasValidShift = "HasValidShift";
        public const string IsShiftInProgress = "IsShiftInProgress";
        public const string StartTime = "StartTime";
        public const string DisplayStartDateTime = "DisplayStartDateTime";

        /// <summary>
        /// These are upper case while Completed above is lower case; an ordinal comparison treats
        /// "SUCCESS" and "success" as different strings.
        /// </summary>
        public const string Success = "SUCCESS";
        public const string Invalid = "INVALID";

        public const string RouteId = "RouteId";

        public const string OnDemandRefresh = "OnDemandRefresh";
        public const string SelectedTabBar = "SelectedTabBar";
        public const string HasTripStarted = "HasTripStarted";
        public const string GeneratedTripId = "GeneratedTripId";
        public const string TripStartDate = "TripStartDate";
        public const string VehicleNotAvailable = "Vehicle not available please contact dispatcher.";
        public const string TripAlreadyInProgress = "TripAlreadyInProgress";


        public const string Error = "ERROR";
        public const string NeedPhonePermission = "Need Phone Permission";
        public const string SomeThingWrong = "Oops.. Some thing went wrong";
        public const string LoginSuccess = "Successfully Logged in";
        public const string PleaseLogin = "Please Log in";
        public const string LoginFailure = "Invalid Login Id or Password.";
        public const string TabSelectionMessage = "TabSelectionMessage";
        public const string RouteNotAvailable = "Route is not available";
        public const string RouteStopNotAvailable = "Stop is not assigned";
        public const string TripNotStart = "Trip is not started";
        public const string MessageForStop = "Your current location is far away from your starting stop";
        public const string MessageCurrentStop = "You are near to selected stop";

        public const string TitleMessage = "Alert";
        public const string TryAgainLater = "Please try again later.";
        public const string Oops = "Oops";
        public const string SomeThingWentWrong = "Something went wrong.";
        public const string AddedSuccessfully = "Added Successfully!";
        /// <summary>
        /// Latitude and longitude stored as two separate doubles, unlike Config.DOHA_CENTER, which
        /// pairs them in one Position.
        /// </summary>
        public const double DOHA_LATITUDE = 25.287344;
        public const double DOHA_LONGITUDE = 51.531932;
        public const double MAP_VIEW_DISTANCE_IN_KM = 3;
        public const string GooglePlayError = "Google Play Services is available.";
        public const string DeviceNotSupported = "This device is not supported";
        public const string FirebaeDescription = "Firebase Cloud Messages appear in this channel";
        /// <summary>
        /// The identifier is lower case with underscores and is kept apart from the readable
        /// ChannelName that follows.
        /// </summary>
        public const string ChannelID = "obrero_notification_channel";
        public const string ChannelName = "FCM Notifications";

        public const string NotificationReceived = "NotificationReceived";
        public const string TokenRefreshed = "TokenRefreshed";
        public const string LeaveRequestMessage = "LeaveRequestMessage";

        public const string ShiftOrTripStarted = "Refreshing ...";

        /// <summary>
        /// Lower-case key texts, unlike the PascalCase keys earlier in the class, and not equal to
        /// their member names, so search by value when tracing where they are used.
        /// </summary>
        public const string TripStartTime = "tripstarttime";
        public const string RouteInstanceId = "routeinstanceid";

        public const string TripEndTime = "tripendtime";
        public const string VehicleGeneratedTripId = "vehiclegeneratedtripid";

        public const string ShiftStartTime = "shiftstarttime";
        public const string ShiftEndTime = "shiftendtime";


        public const string MarkedAsUber = "MarkedAsUber";
        public const string DriverAssigned = "DriverAssigned";
        public const string DriverDeAssigned = "DriverDeAssigned";

        public const string Loading = "Loading...";
        public const string EXCEPTION = "EXCEPTION";
        public const string ContextName = "ContextName";
        public const string PermissionNotGranted = "Permission not granted";

        #region "Progress Status Message"

        /// <summary>
        /// Each progress text carries its own trailing three dots, so a caller that appends more
        /// shows six.
        /// </summary>
        public const string LoadingHistory = "Loading History...";
        public const string LoadingVehicleData = "Loading Vehicle Data...";
        public const string LoadingFuels = "Loading Fuels...";
        public const string LoadingRoutes = "Loading Routes...";
        public const string LoadingDuties = "Loading Duties...";
        public const string LoadingShift = "Loading Shift...";
        public const string LoadingRoute = "Loading Route...";
        public const string LoadingLeaves = "Loading Leaves...";
        public const string LoadingStops = "Loading Stops...";
        public const string LoadingPassengers = "Loading Passengers...";

        public const string LoadingMap = "Loading Map...";
        public const string LoadingTrip = "Loading Trips...";
        /// <summary>
        /// MarkAsUber, StartShift and EndShift here hold progress text, not the Config endpoints
        /// with similar names.
        /// </summary>
        public const string MarkAsUber = "Editing Trip...";
        public const string EndingTrip = "Ending Trip...";
        public const string StartingTrip = "Starting Trip...";
        public const string StartShift = "Starting Shifts...";
        public const string EndShift = "Ending Shifts...";
        public const string LoadingAttendance = "Loading Attendance...";
        public const string LoadingEarning = "Loading Earnings...";
        public const string LoadingEarningGraph = "Loading Earning Graph...";
        public const string LoadingRanks = "Loading Ranks...";
        #endregion

        public const string QAR_CURRENCY = "QAR";

        #region EARNING

        /// <summary>
        /// Earning filter keys whose values match their member names in PascalCase.
        /// </summary>
        public const string THIS_WEEK = "ThisWeek";
        public const string THIS_MONTH = "ThisMonth";
        public const string THIS_YEAR = "ThisYear";
        public const string CUSTOM_RANGE = "CustomRange";
        public const string FILTER_DIALOG_CAPTION = "Show Earning for";

        public const string CANCEL = "Cancel";
        public const string ALL_WEEK = "AllWeek";
        /// <summary>
        /// MONTH_DAYS is a flat 31, not the length of any particular month.
        /// </summary>
        public const int WEEK_DAYS = 7;
        public const int MONTH_DAYS = 31;
        /// <summary>
        /// Month comes before day and HH gives 24-hour hours. In .NET formatting the slash is the
        /// culture's date separator and the colon its time separator, so the output depends on
        /// culture unless CultureInfo.InvariantCulture is passed.
        /// </summary>
        public const string API_DATE_FORMAT = "MM/dd/yyyy HH:mm:ss";
        public const double TOTAL_PAYMENT_FONT_SIZE = 16;
        public const double TOTAL_PAYMENT_HEIGHT = 140;
        public const double START_AND_END_DATE_HEIGHT = 140;
        public const double START_AND_END_DATE_FONT_SIZE = 14;
        public const double EARNING_GRAPH_WIDTH = 200;
        public const double EARNING_GRAPH_HEIGHT = 140;
        public const float EARNING_GRAPH_LABEL_TEXT_SIZE = 30;

        #endregion
        #region ShiftTrip
        public const int TOTAL_SECOND = 60;
        /// <summary>
        /// A dotted resource name with no file extension, starting with the ObreRo root namespace.
        /// </summary>
        public const string RESOURCE_FILE_NAME = "ObreRo.Resources.Languages.Language";

        #endregion
        #region "NAVIGATION TAB"


        public const string HOME = "Home";
        public const string EARNING = "Earnings";
        public const string SHIFTS = "Shifts";
        public const string TRIP_LIST_PAGE = "TripListPage";
        public const string SHIFT_ID_PARAMETER = "shiftId";

        /// <summary>
        /// Only the first part is interpolated. The appended plain literal keeps {0} and {1} as
        /// string.Format placeholders, whereas inside the $ string they would be read as the
        /// numbers 0 and 1. Config.DRIVER_ANALYTIC already begins with Config.SERVER_URL, so the
        /// result is SelectedServerUrl, then that full endpoint, then the query.
        /// </summary>
        public static string DRIVER_ANALYTIC_API =>
            $"{EnvironmentConfig.SelectedServerUrl}{Config.DRIVER_ANALYTIC}" + "?startDate={0}&endDate={1}";

        /// <summary>
        /// Built the same way from the shift endpoint; string.Format(DRIVER_SHIFT_API, start, end)
        /// inserts each value's formatted text after startDate= and endDate= exactly as given.
        /// </summary>
        public static string DRIVER_SHIFT_API =>
            $"{EnvironmentConfig.SelectedServerUrl}{Config.DRIVER_SHIFT}" + "?startDate={0}&endDate={1}";

        /// <summary>
        /// Takes one placeholder, the entry time.
        /// </summary>
        public static string RANK_API =>
            $"{EnvironmentConfig.SelectedServerUrl}{Config.RANK}" + "?entryDateTime={0}";

        /// <summary>
        /// Example: string.Format(DRIVER_TRIP_API, 42) ends in "/trips?shiftId=42".
        /// </summary>
        public static string DRIVER_TRIP_API =>
            $"{EnvironmentConfig.SelectedServerUrl}{Config.DRIVER_TRIP}" + "?shiftId={0}";

        public const string DRIVER_SHIFT_TITLE = "Driver Shifts";
        public const string DRIVER_TRIP_TITLE = "Driver Trips";

        #endregion

        #region "PaymentMethod"

        /// <summary>
        /// Text labels for payment method and status. The numeric codes below are separate values,
        /// and nothing here links a code to a label.
        /// </summary>
        public const string NON_CASH = "Non Cash";
        public const string CANCELLED = "Canceled";
        public const string CASH = "Cash";
        public const string PAID = "Paid";
        public const string UN_PAID = "Un Paid";
        public const string PaidBy = "Paid By";
        public const string TripStatus = "Trip Status";
        public const string PARTIAL_PAID = "Partial Paid";
        /// <summary>
        /// 0 is also the default of an unset int, so an unassigned status reads as
        /// PAYMENT_STATUS_UN_PAID.
        /// </summary>
        public const int PAYMENT_STATUS_UN_PAID = 0;
        public const int PAYMENT_STATUS_PAID = 1;
        public const int PAYMENT_STATUS_PARTIAL_PAID = 2;

        #endregion

        public const string EARNING_GRAPH_PAGE = "EarningGraphPage";
        public const string EARNING_MODEL_PARAMETER = "EarningViewModel";
        public const string RANK = "Rank";

        #region QR Code
        public const string QRCode = "QRCode";

        #endregion

        #region leave

        public const string LeaveManagment = "LeaveManagment";


        #endregion

        #region "Driver Daily Assessment"
        /// <summary>
        /// Messages for missing or invalid fuel-filling inputs. INVALIDFUELINDICATOR's text states
        /// the rule that the after-filling indicator must not be lower than the before-filling one.
        /// </summary>
        public const string VEHICLE_MISSING = "Vehicle Id is missing.";
        public const string DRIVER_MISSING = "Driver Id is missing.";
        public const string VOLUME_MISSING = "Volume is missing.";
        public const string FILLEDBY_MISSING = "Filled by user is missing.";
        public const string PRICE_MISSING = "Price is missing.";
        public const string FILLEDTIME_MISSING = "Filled Time is missing.";
        public const string FUELSTATION_MISSING = "Fuel filling station is missing.";
        public const string AFTERFUELINDICATOR_MISSING = "Fuel indicator after filling is missing.";
        public const string BEFOREFUELINDICATOR_MISSING = "Fuel indicator Before filling is missing.";
        public const string INVALIDFUELINDICATOR = "After fuel indicator should not be less than before filling fuel indicator.";

        public const int ID_VALIDATE = 0;
        public const int MAX_VALIDATE = 100;
        #endregion

        #region "DWAC AI or AR"
        /// <summary>
        /// Codes start at 1, so the int default 0 matches none of them.
        /// </summary>
        public const int Approved = 1;
        public const int Rejected = 2;
        public const int Pending = 3;
        #endregion
        #region "Filter Search Used"
        public const string NoResultFound = "No result found";
        public const string RequestSend = "Request sent successfully";
        #endregion
        /// <summary>
        /// hh gives 12-hour hours and tt the culture's AM/PM designator; under an English culture,
        /// 14:05 formats as "02:05 PM".
        /// </summary>
        public const string TimeFormat = "hh:mm tt";
        /// <summary>
        /// Only yyyy, MM and dd are date specifiers. The zeros are copied as-is, so the time part
        /// always reads as zeros whatever time the value holds, with the colons taken from the
        /// culture's time separator.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd 00:00:00";

        /// <summary>
        /// Key strings for resource entries; any lookup matches the value text, not the member
        /// name.
        /// </summary>
        public class Resources
        {
            public const string BAR_CHAR_COLOR = "BarChartColor";
            public const string HIGH_COLOR = "HighColor";
            public const string MEDIUM_COLOR = "MediumColor";
            public const string RANK_DEMAND_HIGH_COLOR = "RankDemandHighColor";
            public const string RANK_DEMAND_LOW_COLOR = "RankDemandLowColor";
            public const string RANK_DEMAND_MEDIUM_COLOR = "RankDemandMediumColor";

            public const string TRANSPARENT_COLOR = "NavigationPrimary";
            public const string POLYGON_STROKE_COLOR = "PolygonStrokeColor";
            public const string POLYGON_FILL_COLOR = "PolygonFillColor";
        }
    }
}
