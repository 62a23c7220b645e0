/*
 * Boots the Prism/Unity app: it registers facades and navigable pages, then on startup attaches
 * Firebase push handlers and picks an app context. The context sends the user to the Prism
 * master-detail shell, to a hand-built master-detail page, or to the login selection page.
 * Received or opened push payloads go through HandleOpenReceivedNotification, which updates shift
 * preferences and saves trip status through StopFacade. It then broadcasts the parsed result as
 * "NotificationReceived" over MessagingCenter. The static fields hold values shared with other
 * pages; screenHeight and screenWidth are copied into Resources once, during OnInitialized.
 */
using Acr.UserDialogs;
using ObreRo.MenuPage;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.Collections.Generic;
using System.Globalization;
using ObreRo.Facade;
using Xamarin.Forms.Internals;
using Prism.Navigation;
using Plugin.FirebasePushNotification;
using System.Linq;
using Xamarin.Essentials;
using Plugin.Connectivity;
using Xamarin.Forms;
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;
using ObreRo.Converters;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Model.Database;
using ObreRo.UIUtils;

namespace ObreRo
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Key in Application.Properties where the token refresh handler stores the latest push
        /// token.
        /// </summary>
        public static readonly string FCM_TOKEN = "fcm_token";
        /// <summary>
        /// Both startup branches of OnInitialized reset this to false.
        /// </summary>
        public static bool isAlreadyLogedOut = false;
        /// <summary>
        /// Passes a null initializer, so no platform-specific registrations are added through this
        /// constructor.
        /// </summary>
        public App() : this(null) { }

        public App(IPlatformInitializer platformInitializer = null) : base(platformInitializer) { }
        /// <summary>
        /// Copied into Resources["ScreenHeight"/"ScreenWidth"] during OnInitialized; values
        /// assigned after that point do not reach the resources.
        /// </summary>
        public static int screenHeight;
        public static int screenWidth;
        // Used by the menu's SOS tile: dialogs, the current SOS observation id, the driver's pin
        // and the position read when SOS was tapped.
        public static IUserDialogs UserDialog => UserDialogs.Instance;
        public static string OBSId;
        /// <summary>
        /// Queries the database on every access and gives null when the lookup returns no driver
        /// row.
        /// </summary>
        public static string UserName => DbManager.Instance.FirstOrDefault<ObreRo.Model.Dratabex.DratabexDriver>()?.EmployeeId;
        public static double DriverLat;
        public static double DriverLng;

        /// <summary>
        /// Pages reached by name and the view models of pages that autowire one whose name does
        /// not follow the Views.XPage → ViewModels.XPageViewModel rule; the facades the view
        /// models take. The platform head registers ObreRo.Services.IDeviceService.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register (not RegisterSingleton) gives a new facade instance on each resolve.
            containerRegistry.Register<IHomeFacade, HomeFacade>();
            containerRegistry.Register<IStopFacade, StopFacade>();
            containerRegistry.Register<IAddRouteFacade, AddRouteFacade>();

            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<Views.CustomMasterDetailPage, ViewModels.CustomMasterDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.MyTabbedPage, ViewModels.TabbedPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.LoginSelectionPage, Login.LoginSelectionViewModel>();
            containerRegistry.RegisterForNavigation<Views.AddFuelPage, ViewModels.AddFuelPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.FuelListPage, ViewModels.FuelListPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.SurveyPage, ViewModels.SurveyPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.QRCodePage, ViewModels.QRCodePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.AidReconciliationPage, ViewModels.AidReconciliationViewModel>();
            containerRegistry.RegisterForNavigation<Views.Messages.TabbedPage1, ViewModels.Messages.TabbedPage1ViewModel>();
            containerRegistry.RegisterForNavigation<Views.HistoryPage, ViewModels.HistoryPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.StopPage, ViewModels.StopPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.ManagePassangerPage, ViewModels.ManagePassangerViewModel>();
            // RouteDetailsPage reuses the StopPage view model type, so both pages bind to the same
            // properties and commands.
            containerRegistry.RegisterForNavigation<Views.RouteDetailsPage, ViewModels.StopPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.OnDemandStartRoutePage, ViewModels.StartSearchedRouteViewModel>();
            containerRegistry.RegisterForNavigation<Views.StopsMapPage, ViewModels.StopsMapViewModel>();
            containerRegistry.RegisterForNavigation<Views.AddNewLeavePage, ViewModels.AddLeaveRequestViewModel>();
            // Autowired tab and menu pages, never navigated to by name.
            containerRegistry.RegisterForNavigation<Views.DashboardPageView, ViewModels.HomePageViewModel>();
            // Both duty pages use DutiesViewModel; each page gets its own instance when it is
            // created.
            containerRegistry.RegisterForNavigation<Views.DutiesSummaryPage, ViewModels.DutiesViewModel>();
            containerRegistry.RegisterForNavigation<Views.MyDutiesPage, ViewModels.DutiesViewModel>();
            containerRegistry.RegisterForNavigation<Views.SearchRoutePage, ViewModels.SearchRouteViewModel>();
            containerRegistry.RegisterForNavigation<Views.LeaveManagmentPage, ViewModels.BalanceLeaveViewModel>();
            containerRegistry.RegisterForNavigation<Views.VehicleSelectionPage, ViewModels.VehicleSelectionViewModel>();
        }

        /// <summary>
        /// async void: an exception thrown after an await reaches no caller. InitializeComponent
        /// runs first so the XAML resources exist before pages are built and screen sizes are
        /// written.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            // Null or empty tokens are ignored. SavePropertiesAsync is not awaited, so subscribers
            // to "TokenRefreshed" can run before the write finishes.
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                if (p.Token != null && p.Token.Length > 0)
                {
                    Current.Properties[FCM_TOKEN] = p.Token;
                    Current.SavePropertiesAsync();
                    MessagingCenter.Send(this, "TokenRefreshed");
                }
            };

            // Payloads with an empty Data dictionary are dropped without parsing.
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                if (p.Data.Any())
                {
                    HandleOpenReceivedNotification(p.Data);
                }
            };

            // The context's name is saved to Preferences under "context" so later code can read
            // which context was loaded.
            IAppContext appContext = AppContextRouter.LoadAppContext(NavigationService);
            Preferences.Set("context", appContext.Name);

            bool isContextLoggedIn = await appContext.IsDriverLoggedIn();
            if (isContextLoggedIn)
            {
                isAlreadyLogedOut = false;
                string driverId = await SecureStorage.GetAsync("token");
                bool isSimulation = Preferences.Get("ContextName", "") == "S";
                // "DratabexApp" uses absolute Prism navigation, where the leading slash replaces
                // the whole stack. Every other context builds the page tree by hand: KMenuPage as
                // master and the context's dashboard inside a NavigationPage as detail.
                if (appContext.Name == "DratabexApp")
                {
                    await NavigationService?.NavigateAsync("/CustomMasterDetailPage/NavigationPage/MyTabbedPage");
                }
                else
                {
                    MasterDetailPage mainPage = new MasterDetailPage()
                    {
                        Master = new KMenuPage(appContext, NavigationService)
                        {
                            IconImageSource = "menu_ico",
                            Title = "t"
                        },
                        Detail = new NavigationPage(appContext.GetDashboardPage())
                        {
                            Title = "HOME",
                            BarTextColor = Color.Black,
                            BarBackgroundColor = Color.White
                        }
                    };
                    // Setting MainPage directly bypasses Prism navigation, so these pages get no
                    // Prism navigation parameters or lifecycle callbacks from this call.
                    MainPage = mainPage;
                }
            }
            else
            {
                isAlreadyLogedOut = false;
                // ConfigureAwait(true) keeps the continuation on the UI context, so the resource
                // writes and handler attachment below still run on the UI thread.
                await NavigationService.NavigateAsync("/LoginSelectionPage").ConfigureAwait(true);
            }

            Current.Resources["ScreenHeight"] = screenHeight;
            Current.Resources["ScreenWidth"] = screenWidth;

            // Being offline only shows a toast; startup continues.
            if (!CrossConnectivity.Current.IsConnected)
            {
                ToastUtil.Show("No Internet Connection Available");
            }

            // These handlers are attached offline too, so notifications opened once the
            // connection returns are still handled.
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                if (p.Data.Any())
                {
                    HandleOpenReceivedNotification(p.Data);
                }
            };

            CrossFirebasePushNotification.Current.OnNotificationAction += (s, p) =>
            {
                if (!string.IsNullOrEmpty(p.Identifier))
                {
                    foreach (KeyValuePair<string, object> data in p.Data)
                    {
                    }
                }
            };

            CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) => 
            {
            };
        }
        
        /// <summary>
        /// Returns true only when the DriverBean table exists and has at least one row. The table
        /// is checked first, so a missing table yields false without a row query.
        /// </summary>
        private bool isLoginDriver()
        {
            var status = false;
            if (DbManager.Instance.TableExists<DriverBean>())
            {
                var driverDetails = DbManager.Instance.FirstOrDefault<DriverBean>();
                if (driverDetails != null)
                {
                    status = true;
                }
            }
            return status;
        }

        /// <summary>
        /// The lifecycle overrides only write log banners.
        /// </summary>
        protected override void OnStart()
        {
            Log.Print("=====================================================");
            Log.Print("On Start");
            Log.Print("=====================================================");
        }

        protected override void OnSleep()
        {
            Log.Print("=====================================================");
            Log.Print("On OnSleep");
            Log.Print("=====================================================");

        }

        protected override void OnResume()
        {
            Log.Print("=====================================================");
            Log.Print("On OnResume");
            Log.Print("=====================================================");
        }
        /// <summary>
        /// Walks every payload key, building a trip status and a message dictionary. The result
        /// depends on the order in which the keys arrive, because later keys overwrite the flags
        /// and message set by earlier ones.
        /// </summary>
        private void HandleOpenReceivedNotification(IDictionary<string, object> data)
        {
            DateTime? tripEndTime = null;
            DTOTripStatus dtoTripStatus = new DTOTripStatus();
            var tripStartTime = "";
            Dictionary<string, string> message = null;
            var hasTripStarted = "";
            bool isdatafound = false;
            var vehiclegeneratedtripid = "";
            var routeinstanceid = "";
            foreach (var item in data)
            {
                // ParseExact with this pattern and the invariant culture needs month/day/year with
                // 12-hour time and an AM/PM marker. A value that does not match throws
                // FormatException, which leaves this method and the push handler that called it.
                var format = @"M/d/yyyy h:mm:ss tt";

                switch (item.Key)
                {
                    case "tripstarttime":
                        var stTime = DateTime.ParseExact(Convert.ToString(item.Value), format, CultureInfo.InvariantCulture);
                        dtoTripStatus.TripStartTime = Convert.ToDateTime(stTime);
                        // The display string uses the current culture's default DateTime format,
                        // not the pattern above.
                        tripStartTime = dtoTripStatus.TripStartTime.ToString();
                        hasTripStarted = "true";
                        isdatafound = true;
                        break;
                    case "routeinstanceid":
                        // Convert.ToInt32 throws on a non-numeric value; the string copy is what
                        // goes into the message.
                        dtoTripStatus.RouteInstanceId = Convert.ToInt32(item.Value);
                        routeinstanceid = item.Value.ToString();
                        break;
                    case "tripendtime":
                        // An empty value leaves tripEndTime null and hasTripStarted unchanged. If
                        // both times are present, the one handled last sets hasTripStarted ("true"
                        // for start, "false" for a non-empty end).
                        tripEndTime = !string.IsNullOrEmpty(item.Value.ToString()) ? DateTime.ParseExact(Convert.ToString(item.Value), format, CultureInfo.InvariantCulture) : (DateTime?)null;
                        if (tripEndTime != null)
                        {
                            hasTripStarted = "false";
                        }
                        isdatafound = true;
                        break;
                    case "vehiclegeneratedtripid":
                        dtoTripStatus.VehicleGeneratedTripId = item.Value.ToString();
                        vehiclegeneratedtripid = item.Value.ToString();
                        isdatafound = true;
                        break;
                    case "shiftstarttime":
                        var shiftstarttime = DateTime.ParseExact(Convert.ToString(item.Value), format, CultureInfo.InvariantCulture);
                        // Saves the shift start both as a DateTime and as a formatted string, and
                        // sets the two shift flags read elsewhere.
                        Preferences.Set("StartTime", shiftstarttime);
                        Preferences.Set("StartDate", Helper.UTCDateToString(shiftstarttime, "yyyy-MM-dd h:mm:ss tt"));
                        Preferences.Set("HasShiftStarted", true);
                        Preferences.Set("HasValidShift", "True");
                        isdatafound = true;
                        break;
                    case "shiftendtime":
                        // An empty end time still marks trip data as found, but clears no shift
                        // preferences.
                        if (!string.IsNullOrEmpty(item.Value.ToString()))
                        {
                            Preferences.Remove("StartDate");
                            Preferences.Remove("StartTime");
                            Preferences.Remove("HasShiftStarted");
                            Preferences.Remove("TripAlreadyInProgress");
                        }
                        isdatafound = true;
                        break;
                    // Assigned and DeAssigned clear isdatafound, but a trip key processed later
                    // sets it back to true and the trip dictionary below replaces this message.
                    // For example, DriverAssigned followed by vehiclegeneratedtripid sends the
                    // trip message; the reverse order sends {"DriverAssigned","-1"}.
                    case "DriverAssigned":
                        message = new Dictionary<string, string>
                        {
                            { "DriverAssigned", "-1" }
                        };
                        isdatafound = false;
                        break;
                    case "DriverDeAssigned":
                        message = new Dictionary<string, string>
                        {
                            { "DriverDeAssigned", data.ContainsKey("RouteId") ? data["RouteId"].ToString() : "-1" }
                        };
                        isdatafound = false;
                        break;
                }
            }
            if (isdatafound)
            {
                // Fields never seen in the payload stay as empty strings, for example
                // HasTripStarted is "" when neither time was handled.
                message = new Dictionary<string, string>
                    {
                        {"vehiclegeneratedtripid",  vehiclegeneratedtripid},
                        {"routeinstanceid",  routeinstanceid},
                        {"HasTripStarted",  hasTripStarted},
                        {"tripstarttime",  tripStartTime }
                    };
            }
            StopFacade stopFacade = new StopFacade();
            // Saved only when a vehicle-generated trip id arrived. The second argument is true
            // when no end time was parsed, so a payload with a start time and no end time is saved
            // as still running.
            if (!string.IsNullOrEmpty(dtoTripStatus.VehicleGeneratedTripId))
                stopFacade.SaveTripStatus(dtoTripStatus.RouteInstanceId, tripEndTime == null, dtoTripStatus.TripStartTime, dtoTripStatus.VehicleGeneratedTripId);
            // Sent on every call; when no recognized key arrived, message is null and subscribers
            // receive null.
            MessagingCenter.Send(this, "NotificationReceived", message);
        }
    }
}
