/*
 * Gives the app one static async method per Dratabex server call. Each method builds a URL from
 * EnvironmentConfig.SelectedServerUrl plus Config.DRATABEX_BASE_URL, may serialize a request
 * object to JSON with Newtonsoft, and hands it to WebClient.Get, Post or Put along with two
 * lambdas. Results never come back as return values: the success lambda unwraps the typed response
 * and forwards it to the caller's onSuccess. The failure lambda turns the HTTP status into a title
 * and message for onFailure(title, message). Every call except login awaits GetHeaders, which
 * reads the token from SecureStorage on each request, and the class keeps no fields of its own.
 */
using ObreRo.Model.Dratabex;
using ObreRo.Model.Dratabex.ApiResponse;
using ObreRo.Model.Dratabex.Messages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ObreRo.Network
{
    /// <summary>
    ///     This class contains all request and response of an api
    /// </summary>
    public static class DratabexApi
    {
        /// <summary>
        ///     Login
        /// </summary>
        /// <param name="employeeNo"></param>
        /// <param name="pin"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task LoginAsync(
            string employeeNo,
            string pin,
            Func<DratabexDriver, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            // The login body is built before the try block, so an exception while reading
            // preferences, device data or application properties reaches the caller instead of
            // onFailure. LoginType is Supervisor only when the stored ContextName preference
            // equals "S". A missing preference falls back to the empty string and selects Driver.
            // In otpObj, deviceType is android on Android and ios on every other platform,
            // osVersion sends only the major version, and fcmToken is empty when App.FCM_TOKEN is
            // not a key in the application properties.
            var payload = JsonConvert.SerializeObject(new
            {
                login_id = employeeNo,
                LoginType = Preferences.Get("ContextName", "") == "S" ? "Supervisor" : "Driver",
                password = pin,
                otpObj = new
                {
                    deviceType = DeviceInfo.Platform == DevicePlatform.Android ? "android" : "ios",
                    osVersion = DeviceInfo.Version.Major,
                    deviceName = DeviceInfo.Name,
                    model = DeviceInfo.Model,
                    appVersion = VersionTracking.CurrentVersion,
                    fcmToken = Xamarin.Forms.Application.Current.Properties.ContainsKey(App.FCM_TOKEN)
                        ? (string)Xamarin.Forms.Application.Current.Properties[App.FCM_TOKEN]
                        : ""
                }
            });
            // Only the request itself sits inside the try. Anything it throws is logged and
            // reported as an ERROR failure that carries the exception message.
            try
            {
                // With three arguments this resolves to the private overload, which posts the
                // already serialized JSON string rather than the raw credentials.
                await LoginAsync(payload, onSuccess, onFailure);
            }
            catch (Exception ex)
            {
                // Only the stack trace goes to Log.Print. The exception's message reaches the user
                // through onFailure instead.
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Login
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        private static async Task LoginAsync(string payload, Func<DratabexDriver, Task> onSuccess,
            Func<string, string, Task> onFailure)
        {
            // No headers argument is passed, so unlike every other request in this class the login
            // call carries no Bearer token. The JSON payload goes in as the fourth positional
            // argument.
            await WebClient.Post<LoginResponse>(
                new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/user/login"),
                async (uri, loginResponse) =>
                {
                    // Only D is forwarded, typed for the caller as DratabexDriver. Any other
                    // content of LoginResponse is not passed on from here.
                    await onSuccess(loginResponse.D);
                },
                async (uri, statusCode, errorMessage) =>
                {
                    // This three-way mapping recurs throughout the class. A 400 gives ERROR with a
                    // generic text, and a 401 gives ERROR with the credentials text. Any other
                    // status, for example 404 or 500, switches the title to Oops. The server's
                    // errorMessage body is not read here.
                    var title = "ERROR";
                    string message;
                    if (statusCode == HttpStatusCode.BadRequest)
                    {
                        message = "Something went wrong.";
                    }
                    else if (statusCode == HttpStatusCode.Unauthorized)
                    {
                        message = "Invalid Login Id or Password.";
                    }
                    else
                    {
                        title = "Oops";
                        message = "Something went wrong.";
                    }

                    // Exactly one onFailure call is made per failure reported to this lambda, with
                    // the title and message chosen above.
                    await onFailure(title, message);
                }, payload);
        }

        /// <summary>
        ///     Logout
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task LogoutAsync(Func<Task> onSuccess, Func<string, string, Task> onFailure)
        {
            // The try also covers the awaited GetHeaders call and the URI construction. GetHeaders
            // already absorbs its own storage errors.
            try
            {
                // The reply is typed as dynamic and never inspected; onSuccess takes no arguments,
                // so reaching the success lambda is all that matters. No body is sent, only the
                // header dictionary, passed by name.
                await WebClient.Post<dynamic>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/user/logout"),
                    async (uri, logoutResponse) => { await onSuccess(); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        // Same mapping as login: 400 and 401 keep the ERROR title, and any other
                        // status becomes Oops with the generic text.
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Get driver schedule route data
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetDriverSchedualeRoute(
            string startDate,
            string endDate,
            Func<List<ScheduleItem>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // driverID is whatever DbManager.Instance.FirstOrDefault<DratabexDriver>()
                // returns, converted to a string. When that returns null, the null-conditional
                // yields null and Newtonsoft writes "driverID": null into the body. isDriver and
                // isPending go out as the string "true", not as JSON booleans. startDate and
                // endDate are passed through unchanged, so their format is fixed by the caller.
                var raw = new
                {
                    driverID = Model.Database.DbManager.Instance.FirstOrDefault<DratabexDriver>()?.Id.ToString(),
                    startDate = startDate,
                    endDate = endDate,
                    isDriver = "true",
                    isPending = "true"
                };
                // The query string pins api-version=3 for this endpoint. The success lambda
                // reaches through D to its Schedule list and forwards only that list.
                await WebClient.Post<ScheduleApiResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL +
                            "/drivers/driverschedule?api-version=3"),
                    async (uri, driverRouteResponse) => { await onSuccess(driverRouteResponse.D.Schedule); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    JsonConvert.SerializeObject(raw),
                    await GetHeaders()
                );
            }
            catch (Exception x)
            {
                // This catch covers the database read, the anonymous payload, the header lookup
                // and the request. Any of them failing ends in one ERROR callback.
                Log.Print(x.StackTrace);
                await onFailure("ERROR", x.Message);
            }
        }

        /// <summary>
        ///     Driver Search Route
        /// </summary>
        /// <param name="search"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetDriverSearchedRoute(
            string search,
            Func<List<SearchRouteItem>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            // There is no try here, so an exception from the URI constructor or from WebClient
            // reaches the caller rather than onFailure. The search text is appended to the path as
            // it is. A slash inside it adds another path segment: "A/B" requests
            // .../searchRoute/A/B.
            await WebClient.Get<DriverSearchResponse>(
                new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/route/searchRoute/" +
                        search),
                async (uri, driverRouteResponse) => { await onSuccess(driverRouteResponse.D); },
                async (uri, statusCode, errorMessage) =>
                {
                    var title = "ERROR";
                    string message;
                    if (statusCode == HttpStatusCode.BadRequest)
                    {
                        message = "Something went wrong.";
                    }
                    else if (statusCode == HttpStatusCode.Unauthorized)
                    {
                        message = "Invalid Login Id or Password.";
                    }
                    else
                    {
                        title = "Oops";
                        message = "Something went wrong.";
                    }

                    await onFailure(title, message);
                },
                headers: await GetHeaders()
            );
        }

        /// <summary>
        ///     Get driver Assigned Route
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetDriverAssignedRoute(
            Func<List<DriverRoute>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            // A plain GET with only the Bearer header and no input. D is forwarded as a
            // List<DriverRoute>. There is no try, so exceptions go to the caller.
            await WebClient.Get<DriverRouteResponse>(
                new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/route/assigned"),
                async (uri, driverRouteResponse) => { await onSuccess(driverRouteResponse.D); },
                async (uri, statusCode, errorMessage) =>
                {
                    var title = "ERROR";
                    string message;
                    if (statusCode == HttpStatusCode.BadRequest)
                    {
                        message = "Something went wrong.";
                    }
                    else if (statusCode == HttpStatusCode.Unauthorized)
                    {
                        message = "Invalid Login Id or Password.";
                    }
                    else
                    {
                        title = "Oops";
                        message = "Something went wrong.";
                    }

                    await onFailure(title, message);
                },
                headers: await GetHeaders()
            );
        }

        /// <summary>
        ///     Passenger Route
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetPassengerRoute(
            Func<List<Passenger>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            // This pins api-version=2 in the query. PassengerRouteResponse is also the reply type
            // of GetAllPassengerData and AssignPassengerToStop, so changing that type affects all
            // three calls. There is no try around this request.
            await WebClient.Get<PassengerRouteResponse>(
                new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/passenger/assigned?api-version=2"),
                async (uri, passengerRouteResponse) => { await onSuccess(passengerRouteResponse.D); },
                async (uri, statusCode, errorMessage) =>
                {
                    var title = "ERROR";
                    string message;
                    if (statusCode == HttpStatusCode.BadRequest)
                    {
                        message = "Something went wrong.";
                    }
                    else if (statusCode == HttpStatusCode.Unauthorized)
                    {
                        message = "Invalid Login Id or Password.";
                    }
                    else
                    {
                        title = "Oops";
                        message = "Something went wrong.";
                    }

                    await onFailure(title, message);
                },
                headers: await GetHeaders()
            );
        }

        /// <summary>
        ///     Api to get stops by route id
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetAllStopsByRouteIdData(
            int routeId,
            Func<List<Stop>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            // routeId is appended with default int formatting, so 42 requests
            // .../getstopbyrouteid/42. The reply type matches GetAllStopsData, which differs in
            // path and in catching exceptions; this method lets them reach the caller.
            await WebClient.Get<RouteStopsResponse>(
                new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL +
                        "/api/stop/getstopbyrouteid/" + routeId),
                async (uri, passengerRouteResponse) => { await onSuccess(passengerRouteResponse.D); },
                async (uri, statusCode, errorMessage) =>
                {
                    var title = "ERROR";
                    string message;
                    if (statusCode == HttpStatusCode.BadRequest)
                    {
                        message = "Something went wrong.";
                    }
                    else if (statusCode == HttpStatusCode.Unauthorized)
                    {
                        message = "Invalid Login Id or Password.";
                    }
                    else
                    {
                        title = "Oops";
                        message = "Something went wrong.";
                    }

                    await onFailure(title, message);
                },
                headers: await GetHeaders()
            );
        }

        /// <summary>
        ///     Api to get stop status
        /// </summary>
        /// <param name="vehicleId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetStopStatusForVehicleTrip(
            int vehicleId,
            Func<TripData, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // This is the same path as GetActiveTrip, but the reply is read as
                // VehicleActiveTripResponse and narrowed to its D. The null-conditional means a
                // null response reaches onSuccess as null instead of throwing inside the lambda,
                // so the caller's handler must accept a null TripData.
                await WebClient.Get<VehicleActiveTripResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL +
                            "/trips/getActiveVehicleTrip/" + vehicleId),
                    async (uri, passengerRouteResponse) => { await onSuccess(passengerRouteResponse?.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                // Errors raised while building the URI, reading headers or running the request all
                // end up here as ERROR with the exception message.
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to get stops by route instance id
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetAllStopsData(
            int routeInstanceId,
            Func<List<Stop>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // This matches GetAllStopsByRouteIdData except that the path ends in
                // getstopbyrouteinstanceid and that thrown exceptions are caught and reported
                // through onFailure.
                await WebClient.Get<RouteStopsResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL +
                            "/api/stop/getstopbyrouteinstanceid/" + routeInstanceId),
                    async (uri, passengerRouteResponse) => { await onSuccess(passengerRouteResponse.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to get passengers by route instance id
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetAllPassengerData(
            int routeInstanceId,
            Func<List<Passenger>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // routeInstanceId is the only input, placed in the path. The reply is read into
                // PassengerRouteResponse just like GetPassengerRoute, whose path adds
                // api-version=2 while this one sends no version.
                await WebClient.Get<PassengerRouteResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL +
                            "/passenger/getbyrouteinstanceid/" + routeInstanceId),
                    async (uri, passengerRouteResponse) => { await onSuccess(passengerRouteResponse.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to get address
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetLocationName(
            double latitude,
            double longitude,
            Func<List<GeoCodeLocation>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // Both coordinates use the invariant culture, so the decimal separator is always a
                // dot. For example 1.5 and -2.25 build .../geocode/1.5/-2.25 even where the device
                // culture writes 1,5. Default double formatting still switches to exponent form
                // for very small magnitudes: 0.00001 becomes 1E-05 in the path.
                await WebClient.Get<GeoCodeLocationResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/address/geocode/" + latitude.ToString(CultureInfo.InvariantCulture) + "/" + longitude.ToString(CultureInfo.InvariantCulture)),
                    async (uri, geoLocationResponse) => { await onSuccess(geoLocationResponse.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        // This method adds no extra status case; 400, 401 and everything else
                        // follow the shared mapping.
                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to Find driver Vehicle
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task FindVehicle(
            Func<List<VehicleTrackPoint>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // Neither the path nor a body carries a driver or vehicle id, so the Bearer header
                // is the only per-user input of this request. D is forwarded as a
                // List<VehicleTrackPoint>.
                await WebClient.Get<VehicleTrackPointResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/driver/vehicle/track"),
                    async (uri, vehicleTrackPointResponse) => { await onSuccess(vehicleTrackPointResponse.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to get assigned vehicles
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetAssignedVehicle(
            Func<List<VehicleInfo>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The lambda parameter is named after track points but holds a
                // VehicleInfoResponse. Its D is forwarded as the assigned vehicles list.
                await WebClient.Get<VehicleInfoResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/vehicles/GetAssignedVehicles"),
                    async (uri, vehicleTrackPointResponse) => { await onSuccess(vehicleTrackPointResponse.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }


        /// <summary>
        ///     Api to search vehicles
        /// </summary>
        /// <param name="text"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetAssignedVehicleBySearch(
            string text,
            Func<List<VehicleInfo>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // This hits the same /vehicles/search/ path as SearchVehiclesByFleetNo, but reads
                // the body as VehicleInfoResponse and forwards its D. That method reads a bare
                // List<VehicleInfo> instead, so a change in the body's shape touches both. The
                // text is appended to the path unencoded, and there is no cancellation token.
                await WebClient.Get<VehicleInfoResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/vehicles/search/" + text),
                    async (uri, vehicleTrackPointResponse) => { await onSuccess(vehicleTrackPointResponse.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api Add New Stop
        /// </summary>
        /// <param name="addStop"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task AddNewStop(
            AddStopRequest addStop,
            Func<AddNewStopResponse, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The whole AddNewStopResponse is forwarded rather than an inner field. The
                // serialized AddStopRequest goes as the body, followed by the headers, both
                // positionally.
                await WebClient.Post<AddNewStopResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/api/stop"),
                    async (uri, addNewStopResponse) =>
                    {
                        await onSuccess(addNewStopResponse);
                    },
                    async (uri, statusCode, errorMessage) =>
                    {
                        // This mapping adds a fourth case. InternalServerError sets the title
                        // Alert with a retry text, so a 500 shows Alert while a 503 still falls
                        // through to Oops with the generic text.
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else if (statusCode == HttpStatusCode.InternalServerError)
                        {
                            title = "Alert";
                            message = "Please try again later.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    JsonConvert.SerializeObject(addStop),
                    await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api Send leave request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task AddLeaveRequest(
            AddLeaveRequest request,
            Func<AddLeaveResponse, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // This posts the serialized AddLeaveRequest and forwards the full
                // AddLeaveResponse. The lambda parameter's name mentions stops but holds the leave
                // response.
                await WebClient.Post<AddLeaveResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/Api/Leave/AddLeave"),
                    async (uri, addNewStopResponse) =>
                    {
                        await onSuccess(addNewStopResponse);
                    },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else if (statusCode == HttpStatusCode.InternalServerError)
                        {
                            // As in AddNewStop, a 500 is shown as Alert with the retry text
                            // instead of reaching the body parsing below.
                            title = "Alert";
                            message = "Please try again later.";
                        }
                        else
                        {
                            // For statuses other than 400, 401 and 500, this handler parses the
                            // error body as ErrorMessage. When that yields an object whose M is
                            // not null, M is shown under the ERROR title. For example, a 409 whose
                            // body carries an M string displays that text. A null parse result or
                            // a missing M falls back to Oops with the generic text.
                            var errorResponse = JsonConvert.DeserializeObject<ErrorMessage>(errorMessage);
                            if (errorResponse != null && errorResponse.M != null)
                            {
                                message = errorResponse.M;
                                title = "ERROR";
                            }
                            else
                            {
                                title = "Oops";
                                message = "Something went wrong.";
                            }
                        }

                        await onFailure(title, message);
                    },
                    JsonConvert.SerializeObject(request),
                    await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        /// The error body shape for the leave call: two string properties that Newtonsoft fills by
        /// name. AddLeaveRequest reads M as the message to show.
        /// </summary>
        public class ErrorMessage
        {
            public string S { get; set; }

            public string M { get; set; }
        }

        /// <summary>
        ///     Api to assign passenger to stop
        /// </summary>
        /// <param name="addStop"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task AssignPassengerToStop(
            AssignPassengerRequest addStop,
            Func<List<Passenger>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // This posts the serialized assignment and forwards D as the refreshed passenger
                // list. The parameter named addStop holds an AssignPassengerRequest.
                await WebClient.Post<PassengerRouteResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/passenger/assignpassenger"),
                    async (uri, listPassengerResponse) =>
                    {
                        await onSuccess(listPassengerResponse.D);
                    },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    JsonConvert.SerializeObject(addStop),
                    await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to Shift Start End
        /// </summary>
        /// <param name="shiftRequest"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task ShiftStartEnd(
            ShiftRequest shiftRequest,
            Func<string, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The body is always a JSON array. The single request is wrapped in a one-element
                // list, so it serializes as [{...}] rather than a bare object.
                var shiftRoute = new List<ShiftRequest> { shiftRequest };
                await WebClient.Put<ShiftResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/driver/shift"),
                    async (uri, shiftResponse) =>
                    {
                        // A successful HTTP reply can still end in onFailure. When S equals
                        // "EXCEPTION", the failure goes out with an empty title and M, or with the
                        // generic text when M is null. Any other S, including a null S or a null
                        // response, goes to onSuccess, and the null-conditionals keep a null
                        // response from throwing.
                        if (shiftResponse?.S == "EXCEPTION")
                        {
                            await onFailure("", shiftResponse?.M ?? "Something went wrong.");
                        }
                        else
                        {
                            await onSuccess(shiftResponse?.S);
                        }
                    },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        // HTTP-level failures still use the shared mapping with ERROR or Oops
                        // titles, unlike the empty title used for an "EXCEPTION" reply above.
                        await onFailure(title, message);
                    },
                    JsonConvert.SerializeObject(shiftRoute),
                    await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to get history
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetHistory(
            Func<List<History>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The lambda reaches through D to Entity with null-conditionals, so a null
                // response, D or Entity hands onSuccess null rather than throwing.
                await WebClient.Get<HistoryResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/driver/shift/history"),
                    async (uri, historyResponse) => { await onSuccess(historyResponse?.D?.Entity); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to get Fuel record
        /// </summary>
        /// <param name="fuelTypeId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetFuel(
            int fuelTypeId,
            Func<List<Fuel>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The URL is interpolated; fuelTypeId 7 gives .../fuel/records/7. The
                // null-conditional in the success lambda forwards null when the response itself is
                // null.
                var url = $"{EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL}/fuel/records/{fuelTypeId}";
                await WebClient.Get<FuelResponse>(
                    new Uri(url),
                    async (uri, fuelResponse) => { await onSuccess(fuelResponse?.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to Approve or reject Fuel record
        /// </summary>
        /// <param name="id"></param>
        /// <param name="status"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task FuelApproval(
            int id,
            int status,
            Func<string, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // id goes into the path and status into the approve query parameter, so id 12 with
                // status 1 requests .../fuel/approve/12?approve=1. The PUT sends no body. The
                // reply is read as FuelResponse and only its S goes to onSuccess.
                var url = $"{EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL}/fuel/approve/{id}?approve={status}";
                await WebClient.Put<FuelResponse>(
                    new Uri(url),
                    async (uri, fuelResponse) =>
                    {
                        await onSuccess(fuelResponse.S);
                    },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api add fuel request
        /// </summary>
        /// <param name="fuelRequest"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task AddFuel(
            FuelRequest fuelRequest,
            Func<AddFuelResponse, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // AddFuel uses PUT rather than POST. The serialized FuelRequest goes positionally
                // as the body and the headers by name.
                var payload = JsonConvert.SerializeObject(fuelRequest);
                await WebClient.Put<AddFuelResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/fuel/add"),
                    async (uri, fuelResponse) => { await onSuccess(fuelResponse); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        // There is no special case for 500 here, so a server error shows Oops with
                        // the generic text.
                        await onFailure(title, message);
                    }, payload,
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to get fuels
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetFuelsList(
            Func<FuelsList, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // No input. The default fuel data comes back in D as a FuelsList, and the
                // null-conditional passes null onward when the response is null.
                await WebClient.Get<FuelsListResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/fuel/default"),
                    async (uri, fuelsListResponse) => { await onSuccess(fuelsListResponse?.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to get fuel stations by fuel type id
        /// </summary>
        /// <param name="fuelTypeId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetFuelsStationsByFuelTypeID(
            int fuelTypeId,
            Func<List<FuelStation>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // fuelTypeId fills the last path segment under /fuel/data/fuelstation/. The
                // stations list in D is forwarded with a null-conditional.
                var url = $"{EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL}/fuel/data/fuelstation/{fuelTypeId}";
                await WebClient.Get<FuelStationsResponse>(new Uri(url),
                    async (uri, fuelStationsResponse) => { await onSuccess(fuelStationsResponse?.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to list fuel prices
        /// </summary>
        /// <param name="name"></param>
        /// <param name="gradeId"></param>
        /// <param name="filledDate"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetFuelPrices(
            string name,
            int gradeId,
            string filledDate,
            Func<List<FuelPrice>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // All three values are placed in the path with no encoding step here. name and
                // filledDate are strings, so their format is set by the caller, and a slash inside
                // either adds path segments. gradeId is written as a plain int.
                var url =
                    $"{EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL}/fuel/fuelprice/list/{name}/{gradeId}/{filledDate}";
                await WebClient.Get<FuelPricesResponse>(new Uri(url),
                    async (uri, fuelPricesResponse) => { await onSuccess(fuelPricesResponse?.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to search vehicle By FleetNo
        /// </summary>
        /// <param name="vehicle"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task SearchVehiclesByFleetNo(
            string vehicle,
            Func<List<VehicleInfo>, Task> onSuccess,
            Func<string, string, Task> onFailure,
            CancellationToken cancellationToken
        )
        {
            try
            {
                // The body is read as a bare List<VehicleInfo>, not a wrapper, and forwarded
                // whole. The cancellation token is passed positionally after the headers. If
                // cancellation surfaces as an exception from WebClient, the catch below reports it
                // through onFailure like any other error.
                var url = $"{EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL}/vehicles/search/{vehicle}";
                await WebClient.Get<List<VehicleInfo>>(new Uri(url),
                    async (uri, vehicleInfoResponse) => { await onSuccess(vehicleInfoResponse); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    await GetHeaders(),
                    cancellationToken
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to search Drivers By EmployeeId
        /// </summary>
        /// <param name="employeeId"></param>
        /// <param name="vehicleId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task SearchDriversByEmployeeId(
            string employeeId,
            int vehicleId,
            Func<List<DriverInfo>, Task> onSuccess,
            Func<string, string, Task> onFailure,
            CancellationToken cancellationToken
        )
        {
            try
            {
                // Both values sit in the path, so employeeId E1 with vehicleId 5 requests
                // .../drivers/search/E1/5. The body is read as a bare List<DriverInfo>.
                var url =
                    $"{EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL}/drivers/search/{employeeId}/{vehicleId}";
                // The token passed in is handed to WebClient.Get, the same way as in the other two
                // search methods.
                await WebClient.Get<List<DriverInfo>>(new Uri(url),
                    async (uri, driverInfoResponse) => { await onSuccess(driverInfoResponse); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    await GetHeaders(),
                    cancellationToken
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to search By UserId
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task SearchByUserId(
            string userId,
            Func<List<UserInfo>, Task> onSuccess,
            Func<string, string, Task> onFailure,
            CancellationToken cancellationToken
        )
        {
            try
            {
                // userId goes straight into the /filledby/ segment under the base URL. The reply
                // is a bare List<UserInfo> that is forwarded whole.
                var url = $"{EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL}/filledby/{userId}";
                await WebClient.Get<List<UserInfo>>(new Uri(url),
                    async (uri, userInfoResponse) => { await onSuccess(userInfoResponse); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    await GetHeaders(),
                    cancellationToken
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to Trip Start End
        /// </summary>
        /// <param name="tripPayload"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task TripStartEnd(
            List<TripRequest> tripPayload,
            Func<string, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The list goes out as a JSON array over PUT. On success only Error is forwarded,
                // so onSuccess receives null when the reply has no Error. The caller must treat a
                // non-null string as error text rather than as a status.
                var payload = JsonConvert.SerializeObject(tripPayload);
                await WebClient.Put<Response>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/driver/trip"),
                    async (uri, tripResponse) => { await onSuccess(tripResponse.Error); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            // Only here does a 400 take its text from the server. The body is
                            // parsed as DratabexError and its Message is shown under ERROR; other
                            // statuses use the fixed texts.
                            var vehicleStartEndData = JsonConvert.DeserializeObject<DratabexError>(errorMessage);
                            message = vehicleStartEndData.Message;
                         }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    }, payload,
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }
        /// <summary>
        /// Shape of the 400 body read by TripStartEnd. Newtonsoft matches property names
        /// case-insensitively by default, so a JSON "message" property also fills Message.
        /// </summary>
        public class DratabexError
        {
            public string Message { get; set; }
        }


        /// <summary>
        /// TripStartEndOnDemand
        /// </summary>
        /// <param name="tripPayload"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task TripStartEndOnDemand(
            OnDemandTripRequest tripPayload,
            Func<OnDemandTripStartResponse, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // Unlike the PUT-based TripStartEnd, this posts one OnDemandTripRequest object,
                // not a list, to /route/assignroute. It forwards D typed as
                // OnDemandTripStartResponse.
                var payload = JsonConvert.SerializeObject(tripPayload);
                await WebClient.Post<OnDemandTripStartResponseRoot>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/route/assignroute"),
                    async (uri, tripResponse) => { await onSuccess(tripResponse.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    }, payload,
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to Update Stop Status
        /// </summary>
        /// <param name="stopStatusRequest"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task UpdateStopStatus(
            StopStatusRequest stopStatusRequest,
            Func<string, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The path ends in a trailing slash. The serialized StopStatusRequest is the only
                // body.
                var payload = JsonConvert.SerializeObject(stopStatusRequest);
                await WebClient.Post<Response>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/stop/updateStatus/"),
                    async (uri, attendanceResponse) =>
                    {
                        // Both outcomes go to onSuccess. A null Error becomes the literal
                        // "SUCCESS"; otherwise the Error text itself is passed. Callers tell them
                        // apart by comparing with "SUCCESS", and onFailure is reached only through
                        // HTTP failures or exceptions.
                        if (attendanceResponse.Error == null)
                        {
                            await onSuccess("SUCCESS");
                        }
                        else
                        {
                            await onSuccess(attendanceResponse.Error);
                        }
                    },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    }, payload,
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to Update Attendance Status
        /// </summary>
        /// <param name="attendancePayload"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task PutAttendance(
            List<AttendanceRequest> attendancePayload,
            Func<string, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The attendance list goes as a JSON array. Unlike UpdateStopStatus, Error is
                // forwarded as is, so a success arrives at onSuccess as null.
                var payload = JsonConvert.SerializeObject(attendancePayload);
                await WebClient.Post<Response>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/passenger/attendance/"),
                    async (uri, attendanceResponse) => { await onSuccess(attendanceResponse.Error); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    }, payload,
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to update device FirebaseToken
        /// </summary>
        /// <param name="token"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task UpdateNotificationToken(
            string token,
            Func<Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The token is appended to the query string by concatenation, with no encoding in
                // this method, and no body is sent. The reply is typed as object and not inspected
                // before onSuccess runs.
                await WebClient.Put<object>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL +
                            "/user/UpdateFireBaseToken?Token=" + token),
                    async (uri, response) => { await onSuccess(); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to get Active shift by vehicle id
        /// </summary>
        /// <param name="vehicleId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetActiveShift(
            int vehicleId,
            Func<ActiveShiftResponse, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The whole ActiveShiftResponse is forwarded rather than an inner field, so the
                // caller does its own unwrapping and null checks.
                var url = $"{EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL}/shifts/getActiveVehicleShift/{vehicleId}";
                await WebClient.Get<ActiveShiftResponse>(new Uri(url),
                    async (uri, shiftResponse) => { await onSuccess(shiftResponse); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        ///     Api to get Active trip by vehicle id
        /// </summary>
        /// <param name="vehicleId"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetActiveTrip(
            int vehicleId,
            Func<ActiveTripResponse, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // This uses the same path as GetStopStatusForVehicleTrip, but here the full
                // ActiveTripResponse is forwarded instead of only D.
                var url = $"{EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL}/trips/getActiveVehicleTrip/{vehicleId}";
                await WebClient.Get<ActiveTripResponse>(new Uri(url),
                    async (uri, tripResponse) => { await onSuccess(tripResponse); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }


        /// <summary>
        /// Builds the single Authorization header that every request except login sends. It is
        /// awaited once per call, so a token written to secure storage becomes visible to the very
        /// next request.
        /// </summary>
        private static async Task<Dictionary<string, string>> GetHeaders()
        {
            // The token starts as empty so the header can still be built when the storage read
            // below throws.
            string token = string.Empty;
            try
            {
                // Under Xamarin.Essentials, GetAsync gives null when the key is absent.
                // Concatenating null with the prefix yields the same "Bearer " with nothing after
                // it.
                token = await SecureStorage.GetAsync("token");
            }
            catch (Exception)
            {
            }

            // Whatever happened above, a header is always returned. A missing or unreadable token
            // is left for the server's reply to report, for example a 401 mapped to the
            // credentials message.
            return new Dictionary<string, string> { { "Authorization", "Bearer " + token } };
        }

        /// <summary>
        ///     Api to send message
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task SendRequestAsync(
            SendRequestParameters parameters,
            Func<string, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            // message is one variable captured by both lambdas below, starting empty. There is no
            // try in this method, so exceptions from serialization, headers or the request reach
            // the caller.
            var message = string.Empty;
            var payload = JsonConvert.SerializeObject(parameters);
            // headers and body are passed by name here. The other POST calls in this class pass
            // the body positionally before the headers.
            await WebClient.Post<PostRequestTypeResponse>(
                new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/driverrequests/sendRequest"),
                async (uri, requestTypeResponse) =>
                {
                    // Whatever D holds is stored in the shared message variable and then handed to
                    // onSuccess.
                    message = requestTypeResponse.D;
                    await onSuccess(message);
                },
                async (uri, statusCode, errorMessage) =>
                {
                    var title = "ERROR";
                    // The failure branch overwrites the same captured message with a fixed text
                    // before calling onFailure.
                    if (statusCode == HttpStatusCode.BadRequest)
                    {
                        message = "Something went wrong.";
                    }
                    else if (statusCode == HttpStatusCode.Unauthorized)
                    {
                        message = "Invalid Login Id or Password.";
                    }
                    else
                    {
                        title = "Oops";
                        message = "Something went wrong.";
                    }

                    await onFailure(title, message);
                },
                headers: await GetHeaders(),
                body: payload
            );
        }


        /// <summary>
        /// GetMyLeavesData
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetMyLeavesData(
            Func<List<LeaveRecord>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // Leave details come from /api/leave/getleavedetails, and D goes out as a
                // List<LeaveRecord>. Exceptions are caught and reported.
                await WebClient.Get<GetLeaveRecordResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/api/leave/getleavedetails"),
                    async (uri, passengerRouteResponse) => { await onSuccess(passengerRouteResponse.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }

        /// <summary>
        /// GetLeaveRecordData
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GeLeaveRecordData(
            Func<List<LeavesPlan>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The leave balance comes from /api/leave/getleavebalance and is forwarded as a
                // List<LeavesPlan>. Callers reach this call through the name GeLeaveRecordData.
                await WebClient.Get<GetLeaveBalanceResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/api/leave/getleavebalance"),
                    async (uri, passengerRouteResponse) => { await onSuccess(passengerRouteResponse.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }


        /// <summary>
        /// Get Request types
        /// </summary>
        /// <returns></returns>
        public static async Task GetRequestTypes(
            Func<List<RequestType>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            // There is no try: the request types in D are forwarded, and any exception reaches the
            // caller instead of onFailure.
            await WebClient.Get<RequestTypeResponse>(
                new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL + "/driverrequests/getRequestTypes"),
                async (uri, requestTypes) => { await onSuccess(requestTypes.D); },
                async (uri, statusCode, errorMessage) =>
                {
                    var title = "ERROR";
                    string message;
                    if (statusCode == HttpStatusCode.BadRequest)
                    {
                        message = "Something went wrong.";
                    }
                    else if (statusCode == HttpStatusCode.Unauthorized)
                    {
                        message = "Invalid Login Id or Password.";
                    }
                    else
                    {
                        title = "Oops";
                        message = "Something went wrong.";
                    }

                    await onFailure(title, message);
                },
                headers: await GetHeaders()
            );
        }


        /// <summary>
        /// Get inbox messages
        /// </summary>
        /// <returns></returns>
        public static async Task GetInboxMessages(
            DateTime dateTime,
            Func<List<InboxMessage>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            // The date is written as year-month-day followed by a fixed 00:00:00 text. The time of
            // day in dateTime is therefore dropped, and any two values on the same day build the
            // same URL. There is no try, so exceptions reach the caller.
            await WebClient.Get<InboxMessageResponse>(
                new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL +
                        "/notification/getmeternotifications/" + dateTime.ToString("yyyy-MM-dd 00:00:00")),
                async (uri, inboxMessageResponse) => { await onSuccess(inboxMessageResponse.D); },
                async (uri, statusCode, errorMessage) =>
                {
                    var title = "ERROR";
                    string message;
                    if (statusCode == HttpStatusCode.BadRequest)
                    {
                        message = "Something went wrong.";
                    }
                    else if (statusCode == HttpStatusCode.Unauthorized)
                    {
                        message = "Invalid Login Id or Password.";
                    }
                    else
                    {
                        title = "Oops";
                        message = "Something went wrong.";
                    }

                    await onFailure(title, message);
                },
                headers: await GetHeaders()
            );
        }


        /// <summary>
        /// Api to get Organization Configuration
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailure"></param>
        /// <returns></returns>
        public static async Task GetOrganizationConfiguration(
            Func<List<OrganizationConfiguration>, Task> onSuccess,
            Func<string, string, Task> onFailure
        )
        {
            try
            {
                // The lambda parameter is named shiftResponse but holds an
                // OrganizationConfigurationResponse. Its D is forwarded as the configuration list.
                await WebClient.Get<OrganizationConfigurationResponse>(
                    new Uri(EnvironmentConfig.SelectedServerUrl + Config.DRATABEX_BASE_URL +
                            "/organizationConfiguration/getAssigned"),
                    async (uri, shiftResponse) => { await onSuccess(shiftResponse.D); },
                    async (uri, statusCode, errorMessage) =>
                    {
                        var title = "ERROR";
                        string message;
                        if (statusCode == HttpStatusCode.BadRequest)
                        {
                            message = "Something went wrong.";
                        }
                        else if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            message = "Invalid Login Id or Password.";
                        }
                        else
                        {
                            title = "Oops";
                            message = "Something went wrong.";
                        }

                        await onFailure(title, message);
                    },
                    headers: await GetHeaders()
                );
            }
            catch (Exception ex)
            {
                // As elsewhere, only the stack trace is logged; the caller receives ERROR with the
                // exception's message.
                Log.Print(ex.StackTrace);
                await onFailure("ERROR", ex.Message);
            }
        }
    }
}
