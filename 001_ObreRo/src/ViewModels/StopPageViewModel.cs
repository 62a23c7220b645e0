/*
 * Runs the route screen for a driver or supervisor. It resolves a route from navigation
 * parameters, loads the route's stops and passengers through stopFacade, merges the server's trip
 * progress into locally saved stop status, and rebuilds bindable stop and passenger lists plus map
 * pins. Starting or ending a trip, marking stops and marking attendance each send a request, and
 * they save trip, stop or attendance status through stopFacade only when the reply is "SUCCESS";
 * the list-building methods read that saved status back. While a trip runs, a ten-second timer
 * refreshes distances and auto-marks arrival at unlocked stops. Nothing loads until OnNavigatedTo
 * sets selectedRoute.
 */
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ObreRo.CustomControls;
using System.Collections.Generic;
using ObreRo.Facade;
using Xamarin.Essentials;
using Prism.Navigation;
using Prism.Commands;
using ObreRo.Enums;
using ObreRo.UIUtils;
using Xamarin.Forms.Maps;
using ObreRo.Services;
using System;
using ObreRo.UseCases;
using ObreRo.Utils;
using Prism.AppModel;
using Newtonsoft.Json;

using System.Windows.Input;

namespace ObreRo.ViewModels
{
    public class StopPageViewModel : BaseViewModel
    {
        private readonly IDeviceService deviceService;
        private readonly IStopFacade stopFacade;
        /// <summary>
        /// Holds stop instance ids where the server accepted attendance. isAlreadyExpanded reads it
        /// so those stops come back expanded after BindStops rebuilds the list. A successful trip
        /// start or end clears it.
        /// </summary>
        private List<int> LastStopMakedId = new List<int>();
        private IAppContext _appContext;
        private IStopPageDelegate del;
        /// <summary>
        /// OnNavigatedTo sets selectedRoute and route to the same DriverRoute instance.
        /// loadStopAndPassengerData reads the title and times from route and everything else from
        /// selectedRoute.
        /// </summary>
        private DriverRoute selectedRoute;
        private DriverRoute route;
        private string selectedTab = "S";
        /// <summary>
        /// Holds the stop whose detail HideOrShowStopDetail last opened, so that it can be
        /// collapsed when another stop is tapped.
        /// </summary>
        private StopViewModel oldStop;
        /// <summary>
        /// Holds the trip id sent by the last start or end request. Ending a trip reuses the
        /// route's id; starting a trip generates a new one.
        /// </summary>
        private string vehicleGeneratedTripId;
        private ObservableCollection<Passenger> passengers;
        private ICommand refreshCommand;
        /// <summary>
        /// Holds settings loaded for the route's org unit. A non-zero ShowArrivalInDistance or
        /// AutoArrivalInDistance replaces the default manual (500 m) or automatic (30 m) arrival
        /// distance.
        /// </summary>
        private DTOOrganizationConfiguration orgConfig;
        /// <summary>
        /// Asks the tracking timer to end at its next tick. Callers clear it before
        /// StartLocationTracking.
        /// </summary>
        private bool _shouldStopTimer = false;
        /// <summary>
        /// Set while a timer is alive, so StartLocationTracking never registers a second one.
        /// </summary>
        private bool _isTimerRunning = false;
        /// <summary>
        /// Holds the last device position. UpdateDistanceToStopsAsync refreshes it, and the arrival
        /// and skip commands reuse it.
        /// </summary>
        private Location userLocation;
        /// <summary>
        /// The page supplies this through setStartEndButton. The trip command disables it while a
        /// request is pending and enables it again after success, failure or a caught exception.
        /// </summary>
        private Button StartEndTripButton;
        /// <summary>
        /// Holds the server trip progress from the last reload; isAtCurrentStop reads its
        /// CurrentStop.
        /// </summary>
        private TripData allstopsTripData;
        private DateTime dateTitle;
        private ObservableCollection<StopViewModel> stopsList;
        private ObservableCollection<PassengerViewModel> passengersList;
        private StopViewModel selectedStop;
        private DateTime startTime;
        private DateTime endTime;
        private bool hasTripStarted;
        private bool canStartTrip;
        /// <summary>
        /// Read once at construction from the "HasValidShift" preference, which stores the text
        /// "True" rather than a bool.
        /// </summary>
        private bool isTripValid = Preferences.Get("HasValidShift", "") == "True" ? true : false;
        private bool isTripInProgress = Preferences.Get("TripAlreadyInProgress", false);
        private int vehicleId;

        /// <summary>
        /// Builds the map and empty lists, shows the loading dialog and registers for
        /// "NotificationReceived" messages. No route is known yet, so stop data loads only after
        /// OnNavigatedTo supplies one.
        /// </summary>
        public StopPageViewModel(IStopFacade stopFacade,
                                    INavigationService navigationService,
                                    IDeviceService deviceService) : base(navigationService)
        {
            this.stopFacade = stopFacade;
            this.stopFacade.ShowProgressDialog("Loading Stops...");
            InitMap();
            StopsList = new ObservableCollection<StopViewModel>();
            PassengersList = new ObservableCollection<PassengerViewModel>();
            _appContext = AppContextRouter.LoadAppContext(navigationService);
            this.deviceService = deviceService;
            if(selectedRoute != null)
            {
            orgConfig = this.stopFacade.LoadOrganizationConfiguration(selectedRoute.OrgUnitId);
            }
            // BaseViewModel.Destroy removes this subscription when navigation removes the page.
            MessagingCenter.Unsubscribe<App, Dictionary<string, string>>(this, "NotificationReceived");
            MessagingCenter.Subscribe<App, Dictionary<string, string>>(this, "NotificationReceived", (sender, param) =>
            {
                // The handler runs on the main thread because it changes bound properties and
                // reloads the bound lists.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (param != null)
                    {
                        // Only payloads that carry a trip id change the trip state; any other
                        // notification just triggers the reload below.
                        if (param.ContainsKey("vehiclegeneratedtripid"))
                        {
                            // The "HasTripStarted" value must be exactly "true" in lower case; any
                            // other text counts as the trip having ended. Local attendance for the
                            // route is deleted in both cases.
                            HasTripStarted = param["HasTripStarted"] == "true"? true : false;
                            stopFacade.DeleteAttendanceByRouteInstanceId(selectedRoute.RouteInstanceId);
                            string receivedRouteInstanceId = param["routeinstanceid"];
                            string receivedVehicleGeneratedTripId = param["vehiclegeneratedtripid"];
                            // A start notification is applied only when its route instance matches
                            // this route; for example "routeinstanceid" "42" matches
                            // RouteInstanceId 42. The trip id and start time are then saved, so
                            // the reload below treats the trip as running.
                            if(HasTripStarted && selectedRoute.RouteInstanceId == Convert.ToInt32(receivedRouteInstanceId))
                            {
                                selectedRoute.VehicleGeneratedTripId = receivedVehicleGeneratedTripId;
                                DateTime tripStartTime = Convert.ToDateTime(param["tripstarttime"]);
                                stopFacade.SaveTripStatus(selectedRoute.RouteInstanceId, HasTripStarted, tripStartTime, selectedRoute.VehicleGeneratedTripId);
                            }
                            else if(!HasTripStarted && selectedRoute.VehicleGeneratedTripId == receivedVehicleGeneratedTripId)
                            {
                                selectedRoute.VehicleGeneratedTripId = null;
                                DateTime tripStartTime = Convert.ToDateTime(param["tripstarttime"]);
                                stopFacade.SaveTripStatus(selectedRoute.RouteInstanceId, HasTripStarted, tripStartTime, selectedRoute.VehicleGeneratedTripId);
                            }
                        }

                    }
                    // The reload runs for every notification, including one with a null payload.
                    await loadStopAndPassengerData();
                });
            });
        }

        /// <summary>
        /// Wraps the shared loader for RefreshCommand, so a pull-to-refresh runs the same path as
        /// navigation.
        /// </summary>
        private async Task RefreshStopAndPassengerData()
        {
                await loadStopAndPassengerData();
        }
        /// <summary>
        /// Toggles the route's trip. When selectedRoute already holds a trip id, the request ends
        /// that trip; otherwise it starts a new one. After a "SUCCESS" reply, the current
        /// HasTripStarted decides whether tracking runs and whether the trip id is kept. On any
        /// other reply, HasTripStarted is inverted and tracking and CanStartTrip are set to match.
        /// Each read of the property builds a new command.
        /// </summary>
        public DelegateCommand StartAndEndTripCommand
        {
            get { return new DelegateCommand(async () => {
                      try{
                        // The button is disabled first, so further taps cannot send a second
                        // request while this one is pending.
                        StartEndTripButton.IsEnabled = false;
                        stopFacade.ShowProgressDialog(!string.IsNullOrEmpty(selectedRoute.VehicleGeneratedTripId) ? "Ending Trip..." : "Starting Trip...");
                        await Task.Delay(1000);
                        if(selectedRoute == null){ return; }
                        // The saved trip status serves two purposes: it is the fallback state if
                        // no location is found, and its start time is reused when ending.
                        var savedRoute = stopFacade.LoadTripStatus(selectedRoute.RouteInstanceId);
                        var savedRouteStatus = savedRoute?.HasTripStarted ?? false;
                        Location userLoc = await GetLocation();
                        // A zero latitude or longitude counts as no fix. The saved state is
                        // restored and the command stops before any request is sent.
                        if(userLoc == null || userLoc.Latitude == 0 || userLoc.Longitude == 0)
                        {
                            stopFacade.DismissDialog();
                            this.stopFacade.ShowError("Error in getting location,Please try again");
                            HasTripStarted = savedRouteStatus;
                            Preferences.Set("HasTripStarted", HasTripStarted);
                            Preferences.Set("TripAlreadyInProgress", HasTripStarted);
                            StartEndTripButton.IsEnabled = true;
                            return;
                        }
                        // Ending reuses the route's trip id. Starting builds an id from a new GUID
                        // encoded as Base64, where 16 bytes give a 24-character string.
                        vehicleGeneratedTripId = !string.IsNullOrEmpty(selectedRoute.VehicleGeneratedTripId) ? selectedRoute.VehicleGeneratedTripId : Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                        // Captured once, so the request's start time and the saved trip status
                        // carry the same instant.
                        DateTime tripStartDate = DateTime.UtcNow;
                        // When ending, Start carries the saved trip start time (or the route's
                        // StartTime if nothing is saved) and End carries the current time and
                        // position. When starting, Start uses tripStartDate and End is null. The
                        // pattern "yyyy-MM-dd h:mm:ss tt" uses a 12-hour clock with an AM/PM
                        // designator.
                        TripRequest tripRequest = new TripRequest{
                            VehicleGeneratedTripId = vehicleGeneratedTripId,
                            Start = !string.IsNullOrEmpty(selectedRoute.VehicleGeneratedTripId) ? new Model.Dratabex.Start{ RouteInstanceId = selectedRoute.RouteInstanceId, Time = Helper.UTCDateToString((savedRoute != null)? savedRoute.TripStartTime : selectedRoute.StartTime, "yyyy-MM-dd h:mm:ss tt"), Lat = userLoc.Latitude, Lon = userLoc.Longitude } : new Model.Dratabex.Start{ RouteInstanceId = selectedRoute.RouteInstanceId, Time = Helper.UTCDateToString( tripStartDate, "yyyy-MM-dd h:mm:ss tt"), Lat = userLoc.Latitude, Lon = userLoc.Longitude },
                            End = !string.IsNullOrEmpty(selectedRoute.VehicleGeneratedTripId) ? new Model.Dratabex.End{ Time = Helper.UTCDateToString(DateTime.UtcNow, "yyyy-MM-dd h:mm:ss tt"), Lat = userLoc.Latitude, Lon = userLoc.Longitude } : null,
                            Stops = new List<TripStop>()
                        };
                        // Sends every stop of the route, sorted by Order, with its planned arrival
                        // and wait times.
                        foreach (var stop in selectedRoute.Stops.OrderBy(s=>s.Order))
                        {
                            tripRequest.Stops.Add(new TripStop{ Name = stop.Name,
                                                                Lat = stop.Lat, 
                                                                Lon = stop.Lon,
                                                                ArrivalTime = stop.StopArrivalTime, 
                                                                WaitTime = stop.WaitTime, 
                                                                Order = stop.Order,
                                                                StopInstanceId = stop.StopInstanceId});
                        }
                        var result = await stopFacade.TripStartEnd(new List<TripRequest>{tripRequest});
                        // Only the exact string "SUCCESS" counts as accepted; any other reply,
                        // including null, takes the failure branch.
                        if (result == "SUCCESS")
                        {
                            StartEndTripButton.IsEnabled = true;
                            // The new trip state begins with no stop kept expanded and no local
                            // attendance for the route.
                            LastStopMakedId.Clear();
                            stopFacade.DeleteAttendanceByRouteInstanceId(selectedRoute.RouteInstanceId);
                            Preferences.Set("OnDemandRefresh", true);
                            // HasTripStarted decides here: true keeps the id just sent, and false
                            // clears it so the route reads as not started.
                            selectedRoute.VehicleGeneratedTripId = HasTripStarted? vehicleGeneratedTripId : null;
                            if (HasTripStarted)
                            {
                                // The stop flag is cleared before StartLocationTracking. A timer
                                // still alive from an earlier stop request then keeps running
                                // rather than ending at its next tick, because
                                // StartLocationTracking returns early while one runs.
                                _shouldStopTimer = false;
                                StartLocationTracking();
                            }
                            else
                            {
                                StopDistanceTracking();
                            }
                            stopFacade.SaveTripStatus(selectedRoute.RouteInstanceId, HasTripStarted, tripStartDate, vehicleGeneratedTripId);
                            // Runs before BindStops, which reads saved stop status to set the
                            // arrival, skip and enabled flags of each stop.
                            stopFacade.DeleteStopsStatus();
                            Preferences.Set("HasTripStarted", HasTripStarted);
                            Preferences.Set("TripAlreadyInProgress", HasTripStarted);
                            // Routes that allow trips keep CanStartTrip true. Otherwise
                            // CanStartTrip follows HasTripStarted, so a running trip still offers
                            // the button.
                            if (selectedRoute.CanStartTrip)
                            {
                                CanStartTrip = selectedRoute.CanStartTrip;
                            }
                            else if(!selectedRoute.CanStartTrip)
                            {
                                CanStartTrip = HasTripStarted;
                            }
                            BindStops();
                        }
                        else
                        {
                            StartEndTripButton.IsEnabled = true;
                            // Inverts the flag that the attempt acted on; tracking and
                            // CanStartTrip are then aligned with the restored value. Neither the
                            // preferences nor the saved trip status are written on this path.
                            HasTripStarted = !HasTripStarted;
                            if (HasTripStarted)
                            {
                                StartLocationTracking();
                            }
                            else
                            {
                                StopDistanceTracking();
                            }
                            if (selectedRoute.CanStartTrip)
                            {
                                 CanStartTrip = selectedRoute.CanStartTrip;
                            }
                            else if(!selectedRoute.CanStartTrip)
                            {
                                CanStartTrip = HasTripStarted;
                            }
                            this.stopFacade.ShowError("Please try again...");
                        }
                        this.stopFacade.DismissDialog();
                      }catch (FeatureNotEnabledException fneEx)
                      {
                          this.stopFacade.DismissDialog();
                          this.stopFacade.ShowError("Please Turn on your Location");
                          StartEndTripButton.IsEnabled = true;
                          HasTripStarted = isTripAlreadyStarted();
                          Preferences.Set("HasTripStarted", HasTripStarted);
                          Preferences.Set("TripAlreadyInProgress", HasTripStarted);
                      } 
                      catch (Exception ex)
                        {
                            StartEndTripButton.IsEnabled = true;
                            stopFacade.DismissDialog();
                            HasTripStarted = !string.IsNullOrEmpty(selectedRoute?.VehicleGeneratedTripId);
                            this.stopFacade.ShowError("Please try again...");
                        }
                });
            }
        }

       
        /// <summary>
        /// TickCommand and DropOffCommand both go through MarAttanceForPassenger, which picks the
        /// next action from the passenger's current attendance value.
        /// </summary>
        public DelegateCommand<PassengerViewModel> TickCommand
        {
            get
            {
                return new DelegateCommand<PassengerViewModel>(async (passenger) =>
                {
                    await MarAttanceForPassenger(passenger);
                
                });
            }
        }

         /// <summary>
         /// Opens turn-by-turn navigation to the tapped stop; see OpenRouteMap for how the target
         /// app is chosen.
         /// </summary>
         public DelegateCommand<StopViewModel> OpenRouteMapCommand
        {
            get
            {
                return new DelegateCommand<StopViewModel>(async (stop) =>{
                    await OpenRouteMap(stop, AttendanceAction.Present);
                });
            }
        }

         /// <summary>
         /// Passes the cached userLocation. MarkStopAsArrived fetches a fresh position when that is
         /// null or at 0,0.
         /// </summary>
         public DelegateCommand<StopViewModel> RouteMarkStopArrived
        {
            get
            {
                return new DelegateCommand<StopViewModel>(async (stop) =>{
                    await MarkStopAsArrived(stop, userLocation);
                });
            }
        }

         /// <summary>
         /// Passes the cached userLocation; UpdateStopStatus fetches a fresh position when it is
         /// missing or at 0,0.
         /// </summary>
         public DelegateCommand<StopViewModel> RouteMarkStopSkiped
        {
            get
            {
                return new DelegateCommand<StopViewModel>(async (stop) =>{
                    await MarkStopAsSkipped(stop, userLocation);
                });
            }
        }


        public DelegateCommand<PassengerViewModel> DropOffCommand
        {
            get
            {
                return new DelegateCommand<PassengerViewModel>(async (passenger) =>
                {
                    await MarAttanceForPassenger(passenger);
                });
            }
        }

        /// <summary>
        /// Navigation is done by the delegate passed to setDelegate, which must be set before this
        /// command runs.
        /// </summary>
        public DelegateCommand<PassengerViewModel> TapOnGuardians
        {
            get
            {
                return new DelegateCommand<PassengerViewModel>(async (passenger) =>
                {
                    await del.NavigateToGaurdianPage(passenger);
                });
            }
        }


        /// <summary>
        /// Marks the passenger Absent directly, whatever their current attendance is.
        /// </summary>
        public DelegateCommand<PassengerViewModel> DeleteCommand
        {
            get
            {
                return new DelegateCommand<PassengerViewModel>(async (passenger) =>
                {
                    await MarkAttendance(passenger, AttendanceAction.Absent);
                });
            }
        }

        /// <summary>
        /// Advances attendance by one step. Value 0 sends Present and then rebuilds the stop list;
        /// value 1 sends DropOff. Any other value does nothing.
        /// </summary>
        public async Task MarAttanceForPassenger(PassengerViewModel passenger)
        {
             if (passenger.AttendanceAction == 0)
             {
                 await MarkAttendance(passenger, AttendanceAction.Present);
                 BindStops();
             }
             else if (passenger.AttendanceAction == 1)
             {
                 await MarkAttendance(passenger, AttendanceAction.DropOff);
             }
        }

        public string SelectedTab
        {
            get { return selectedTab; }
            set { SetProperty(ref selectedTab, value); }
        }

        /// <summary>
        /// Created once and cached in refreshCommand, unlike the DelegateCommand properties, which
        /// build a new instance on each read.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new Command(async () =>
                {
                    await RefreshStopAndPassengerData();
                }));
            }
        }

        /// <summary>
        /// The page must call this before StartAndEndTripCommand runs, since the command enables
        /// and disables this button directly.
        /// </summary>
        public void setStartEndButton(Button startEndTrip) {
            StartEndTripButton = startEndTrip;
        }
        /// <summary>
        /// InitMap builds it in the constructor; ShowOnMap and MoveToCurrentLocation replace its
        /// pins on each load.
        /// </summary>
        public CustomMap Map { get; private set; }

        public DateTime DateTitle
        {
            get
            {
                return dateTitle;
            }
            set
            {
                SetProperty(ref dateTitle, value);
            }
        }

        public ObservableCollection<StopViewModel> StopsList
        {
            get
            {
                return stopsList;
            }
            set
            {
                SetProperty(ref stopsList, value);
            }
        }

        public ObservableCollection<PassengerViewModel> PassengersList
        {
            get
            {
                return passengersList;
            }
            set
            {
                SetProperty(ref passengersList, value);
            }
        }

        public StopViewModel SelectedStop
        {
            get
            {
                return selectedStop;
            }
            set
            {
                SetProperty(ref selectedStop, value);
            }
        }
        public DateTime StartTime
        {
            get
            {
                return startTime;
            }
            set
            {
                SetProperty(ref startTime, value);
            }
        }

        public DateTime EndTime
        {
            get
            {
                return endTime;
            }
            set
            {
                SetProperty(ref endTime, value);
            }
        }
        public bool HasTripStarted
        {
            get
            {
                return hasTripStarted;
            }
            set
            {
                SetProperty(ref hasTripStarted, value);
            }
        }

        public bool CanStartTrip
        {
            get
            {
                return canStartTrip;
            }
            set
            {
                SetProperty(ref canStartTrip, value);
            }
        }

        public bool IsTripValid
        {
            get
            {
                return isTripValid;
            }
            set
            {
                SetProperty(ref isTripValid, value);
            }
        }

        public bool IsTripInProgress
        {
            get
            {
                return isTripInProgress;
            }
            set
            {
                SetProperty(ref isTripInProgress, value);
            }
        }
        /// <summary>
        /// FindVehicle sets this, and the loader uses it to fetch trip progress for the vehicle.
        /// </summary>
        public int VehicleId
        {
            get
            {
                return vehicleId;
            }
            set
            {
                SetProperty(ref vehicleId, value);
            }
        }
        public void setDelegate(IStopPageDelegate stopPageDelegate)
        {
            del = stopPageDelegate;
        }

        /// <summary>
        /// Works as an accordion. Tapping the open stop toggles it; tapping another stop opens it
        /// and closes the previous one. For example, with A open, tapping B makes B visible, hides
        /// A and sets oldStop to B. Each change goes through UpdateStop so the list redraws the
        /// item.
        /// </summary>
        public void HideOrShowStopDetail(StopViewModel stop)
        {
            if (stop == null)
            {
                return;
            }
            SelectedStop = stop;
            if (oldStop == stop)
            {
                stop.IsVisible = !stop.IsVisible;
                UpdateStop(stop);
            }
            else
            {
                stop.IsVisible = true;
                UpdateStop(stop);

                if (oldStop != null)
                {
                    oldStop.IsVisible = false;
                    UpdateStop(oldStop);
                }
                oldStop = stop;
            }
        }

        /// <summary>
        /// Returns selectedRoute's own list, so callers share it rather than receiving a copy.
        /// </summary>
        public List<Stop> getSelectedRouteStops()
        {
            return selectedRoute.Stops;
        }

        /// <summary>
        /// Reads the preference on every call, unlike isTripValid, which is read once; a missing
        /// key defaults to "False".
        /// </summary>
        public bool checkIfShiftIsValid(){
            string hasShift = Preferences.Get("HasValidShift","False");
            if(hasShift != null && hasShift == "True"){
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when preferences record a trip in progress while this view model's
        /// HasTripStarted is false. The trip command uses it to restore state after a location
        /// error.
        /// </summary>
        public bool isTripAlreadyStarted(){
            var isTripAlreadyStarted = Preferences.Get("TripAlreadyInProgress", false);
            if(isTripAlreadyStarted && !HasTripStarted){
                return true;
            }
            return false;
        }

        /// <summary>
        /// async void: callers cannot await this or catch its errors. del must be set before a
        /// failed session check navigates to login.
        /// </summary>
        public async void CheckUserLoggedIn()
        {
            if(await _appContext.IsDriverLoggedIn())
            {
                Log.Print("User session is valid");
            }
            else{
                await del.NavigateToLogin();
            }
        }

        /// <summary>
        /// Loads in a fixed order: stops (fetched once, then cached on selectedRoute), a merge of
        /// server stop progress into local status while a trip id exists, trip flags, passengers,
        /// tracking, the stop list, then the map. Any exception only closes the dialog, so the
        /// lists keep their previous content.
        /// </summary>
        private async Task loadStopAndPassengerData()
        {
            try
            {
                if(selectedRoute == null){ return; }
                var allstopsData = selectedRoute.Stops;
                if(selectedRoute.Stops == null) {
                    allstopsData = await stopFacade.GetAllStopsData(selectedRoute.RouteInstanceId);
                    this.selectedRoute.Stops = allstopsData;
                }
                // With a running trip, server progress is merged into local stop status keyed by
                // trip id, stop instance and order.
                if(selectedRoute.VehicleGeneratedTripId != null && selectedRoute.VehicleGeneratedTripId != "")
                {
                    try { 
                        // Progress is looked up by VehicleId, which OnNavigatedTo sets through
                        // FindVehicle before calling this loader.
                        allstopsTripData = await stopFacade.GetStopStatusForVehicleTrip(VehicleId);
                        var tripStops = allstopsTripData?.TripStops;
                        if(tripStops != null)
                        {   
                            foreach(var stopStatus in tripStops)
                            {
                                var stopData = allstopsData.Where(x=> x.StopInstanceId == stopStatus.StopInstanceId)?.FirstOrDefault();
                                var stopStatusSaved = stopFacade.LoadStopStatus(selectedRoute.VehicleGeneratedTripId, stopData.StopInstanceId, stopData.Order);
                                // Existing local status wins; only stops without a saved record
                                // take the server's values.
                                if(stopStatusSaved == null)
                                { 
                                    // Only IsSkipped true is recorded as skipped.
                                    if(stopStatus.IsSkipped == true)
                                    {
                                        // A stop skipped on the server is saved with status 0 and
                                        // a true final argument, unlike MarkStopAsSkipped, which
                                        // saves status 4 for a stop that is not last.
                                        stopFacade.SaveStopStatus(selectedRoute.VehicleGeneratedTripId, stopStatus.StopInstanceId, true, stopData.Order, 0, true);
                                    }
                                    else
                                    {
                                        // The order of checks matters. Arrival without departure
                                        // gives status 1, and arrival with departure gives status
                                        // 2; at the last stop an arrival gives status 3, as
                                        // marking it here does.
                                        if(stopStatus.ArrivalTime != null && stopStatus.DepartureTime == null && stopData.Order != allstopsData.Count) {
                                            stopFacade.SaveStopStatus(selectedRoute.VehicleGeneratedTripId, stopStatus.StopInstanceId, true, stopData.Order, 1, false);
                                        }
                                        else if(stopStatus.ArrivalTime != null && stopStatus.DepartureTime != null && stopData.Order != allstopsData.Count)
                                        {
                                            stopFacade.SaveStopStatus(selectedRoute.VehicleGeneratedTripId, stopStatus.StopInstanceId, true, stopData.Order, 2, false);
                                        }
                                        else if (stopData.Order == allstopsData.Count)
                                        {
                                            if (stopStatus.ArrivalTime != null)
                                            {
                                                stopFacade.SaveStopStatus(selectedRoute.VehicleGeneratedTripId, stopStatus.StopInstanceId, true, stopData.Order, 3, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
                // A failure in the merge above is swallowed, so loading continues. The saved trip
                // status then refreshes the "HasTripStarted" preference.
                var savedRoute = stopFacade.LoadTripStatus(selectedRoute.RouteInstanceId);
                if (savedRoute != null)
                {
                    Preferences.Set("HasTripStarted", savedRoute.HasTripStarted);
                }
                // A trip id on the route overrides the saved status. Without one, the saved flag
                // decides, and it defaults to false when nothing is saved.
                if (!string.IsNullOrEmpty(selectedRoute.VehicleGeneratedTripId))
                {
                    HasTripStarted = true;
                }
                else{
                    HasTripStarted = (savedRoute != null)? savedRoute.HasTripStarted : false;
                }
                Title = route.Name;
                DateTitle = route.RouteStartTime;
                StartTime = route.RouteStartTime;
                EndTime = route.RouteEndTime;
                if (selectedRoute.CanStartTrip)
                {
                    CanStartTrip = selectedRoute.CanStartTrip;
                }
                else if(!selectedRoute.CanStartTrip)
                {
                    CanStartTrip = HasTripStarted;
                }
                // Passengers must load before BindStops, which filters them per stop.
                await LoadPassengers();
                if (HasTripStarted)
                {
                    _shouldStopTimer = false;
                    StartLocationTracking();
                }
                else
                {
                    // When no trip runs, tracking is stopped and local attendance for the route is
                    // cleared as well.
                    StopDistanceTracking();
                    stopFacade.DeleteAttendanceByRouteInstanceId(selectedRoute.RouteInstanceId);
                }
                BindStops();
                // Map pins are rebuilt after the list, from the same cached stops.
                await ShowOnMap(selectedRoute.Stops);
                stopFacade.DismissDialog();
            }
            catch (Exception ex)
            {
                stopFacade.DismissDialog();
            }
        }

        /// <summary>
        /// Resolves the route only on the first navigation; later navigations reuse selectedRoute
        /// and just reload. A "route" parameter is used as it is.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if(selectedRoute == null){
                selectedRoute = parameters.GetValue<DriverRoute>("route");
                if (selectedRoute != null)
                {
                    route = selectedRoute;
                }
                else
                {
                    // A schedule is turned into a route with no trip id and with ScheduledTaskId
                    // as the instance id. Its "HH:mm:ss" times parse onto the current day, so
                    // "07:30:00" becomes 07:30 today.
                    var routeSchedual = parameters.GetValue<ScheduledTrip>("routeSchedual");
                    if (routeSchedual != null)
                    {
                        selectedRoute = new DriverRoute(){
                            RouteId = routeSchedual.RouteId,
                            RouteInstanceId = routeSchedual.ScheduledTaskId,
                            Name = routeSchedual.RouteName,
                            VehicleGeneratedTripId = null,
                            Code = routeSchedual.RouteCode,
                            CanStartTrip = routeSchedual.CanStartTrip,
                            RouteStartTime = routeSchedual.RouteStartTime,
                            RouteEndTime = routeSchedual.RouteEndTime,
                            StartTime = DateTime.ParseExact(routeSchedual.StartTime, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                            EndTime = DateTime.ParseExact(routeSchedual.EndTime, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
                        };
                    }
                    // If neither parameter is present, route and selectedRoute stay null and the
                    // loader returns early.
                    route = selectedRoute;
                }
                if(selectedRoute != null)
                {
                    orgConfig = this.stopFacade.LoadOrganizationConfiguration(selectedRoute.OrgUnitId);
                }
            }
           // FindVehicle must finish first, because the loader looks up trip progress by
           // VehicleId.
           await FindVehicle();
           await loadStopAndPassengerData();
        }

        //Helper functions
        private void InitMap() 
        {
            // Sets up a street map with the user's position, zoom and scroll. The single pin below
            // only sets the initial focus and is never added to the map's pins.
            Map = new CustomMap
            {
                IsShowingUser = true,
                MapType = MapType.Street,
                HasZoomEnabled = true,
                HasScrollEnabled = true,
                CustomPins = new List<CustomPin>(),
            };
            var pins = new List<CustomPin>
            {
                new CustomPin
                {
                    Name = "Doha",
                    Label = "Doha",
                    Type = PinType.Place,
                    PinType = CustomPin.PinTypes.STOP,
                    IsSelected = false,
                    Position = new Position(25.2854, 51.5310)
                }
            };

            MapUtil.FocusWithRespectToPins(Map, pins);
        }

        /// <summary>
        /// Rebuilds the map on each load. Pins, custom pins and drawn elements are cleared first so
        /// reloads do not stack duplicates. Each stop gets a pin wired to Map_PinClicked and a
        /// polyline from MapUtil; the view is then fitted to the stop pins, and the
        /// current-location pin is added last.
        /// </summary>
        private async Task ShowOnMap(List<Stop> selectedRouteStops)
        {
            List<CustomPin> Pins = new List<CustomPin>();
            List<string> encodedRoute = new List<string>();
            List<Position> positions = new List<Position>();
            CustomPin customPin = new CustomPin();
            Map.Pins.Clear();
            Map.CustomPins.Clear();
            Map.MapElements.Clear();
            foreach (var stop in selectedRouteStops)
            {
                customPin = MapUtil.GetStopPin(stop);
                customPin.PinType = CustomPin.PinTypes.STOP;
                customPin.Name = stop.Name;
                customPin.Label = stop.Name;
                Pins.Add(customPin);
                customPin.MarkerClicked += Map_PinClicked;
                Map.Pins.Add(customPin);
                Map.CustomPins.Add(customPin);
                encodedRoute.Add(stop.EncodedRoute);
                positions.Add(customPin.Position);
                MapUtil.DrawPolyLine(Map, stop);
            }
            MapUtil.FocusWithRespectToPins(Map, Pins, 0.8);
            await MoveToCurrentLocation();
        }

        /// <summary>
        /// Pin taps are matched to stops by name, so when stop names repeat, the first matching
        /// stop in StopsList is chosen. The tap opens that stop's detail and external navigation to
        /// the pin's position.
        /// </summary>
        private async void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            CustomPin selectedCustomPin = (CustomPin)sender;
            var position = selectedCustomPin.Position;
            if (selectedCustomPin?.Name != null)
            {
                StopViewModel stop = StopsList.Where(x => x.Stop.Name == selectedCustomPin?.Name)?.FirstOrDefault();
                HideOrShowStopDetail(stop);
                Location stopLocation = new Location(selectedCustomPin.Position.Latitude, selectedCustomPin.Position.Longitude);
                OpenNavigation(selectedCustomPin.Position.Latitude, selectedCustomPin.Position.Longitude, selectedCustomPin?.Name ?? "");
            }
        }

        /// <summary>
        /// Removing and reinserting at the same index makes the ObservableCollection raise change
        /// notifications, so bound list views redraw the item. A stop that is not in the list is
        /// ignored.
        /// </summary>
        private void UpdateStop(StopViewModel stop)
        {
            var index = StopsList.IndexOf(stop);
            if (index != -1)
            {
                StopsList.Remove(stop);
                StopsList.Insert(index, stop);
            }
        }

        /// <summary>
        /// Rebuilds StopsList on the main thread, in stop Order. Each stop gets its passengers, its
        /// saved arrival and skip state, and the enabled, current and expanded flags from the
        /// helper methods below. Distances are then refreshed.
        /// </summary>
        public void BindStops()
        {
            Device.BeginInvokeOnMainThread(async () => {
                StopsList?.Clear();
                foreach (var stop in selectedRoute.Stops.OrderBy(s => s.Order))
                {
                    // A passenger belongs to this stop when one of their routes has a matching
                    // stop id: the drop-off stop if their saved attendance at this stop is 1 or 2,
                    // otherwise the pickup stop. For example, a passenger with pickup 10 and no
                    // attendance at stop 10 is listed under stop 10. Passengers without routes are
                    // left out.
                    var pasengerList = passengers.Where(x => (x.Routes != null ? x.Routes.Any(y => (stopFacade.LoadPassengersAttendance(x.PassengerId, stop.StopInstanceId) == 1 || stopFacade.LoadPassengersAttendance(x.PassengerId, stop.StopInstanceId) == 2 ?y.DropStopInstanceId : y.PickStopInstanceId) == stop.StopInstanceId) : false)).ToList();
                     var _passengersViewModels = new ObservableCollection<PassengerViewModel>();
                    // Each passenger view model carries the stop's id and coordinates, which
                    // MarkAttendance uses to build the Stop sent with the attendance.
                    foreach (var passenger in pasengerList){ _passengersViewModels.Add(new PassengerViewModel()
                    {
                        IsVisible = false,
                        AttendanceAction = stopFacade.LoadPassengersAttendance(passenger.PassengerId, stop.StopInstanceId),
                        Passenger = passenger,
                        TapOnPresent = TickCommand,
                        TapOnDropOff = DropOffCommand,
                        TapOnGuardians = TapOnGuardians,
                        TapOnDelete = DeleteCommand,
                        StopInstanceId = stop.StopInstanceId,
                        StopLat = stop.Lat,
                        StopLong = stop.Lon
                    }); 
                    }
                    bool isActionEnabled;
                    isActionEnabled = isActionEnabeled(selectedRoute.RouteInstanceId, stop.StopInstanceId, stop.Order);

                    bool isCurrentStop;
                    isCurrentStop = isAtCurrentStop(selectedRoute.RouteInstanceId, stop.StopInstanceId, stop.Order);

                    bool isExpanded;
                    isExpanded = isAlreadyExpanded(stop.StopInstanceId);

                    // isArrivedEnable and isSkippedStop start false; HasSkipped and ArrivalStatus
                    // come from local saved status. IsAllMarkedPresent is true when any passenger
                    // has this stop as a pickup.
                    StopsList?.Add(new StopViewModel 
                    {
                        IsExpanable = isExpanded, 
                        IsVisible = false,
                        IsDirectionCompas = isDirectionCompasEnabeled(),
                        IsActionEnable = isActionEnabled,
                        IsCurrentStop = isCurrentStop,
                        isArrivedEnable = false,
                        isSkippedStop = false,
                        HasSkipped = GetHasSkipped(stop.StopInstanceId, stop.Order),
                        ArrivalStatus = GetArrivalStatus(stop.StopInstanceId, stop.Order),
                        Stop = stop, 
                        Passengers = _passengersViewModels,
                        TapOnRouteMapIcon = OpenRouteMapCommand,
                        TapOnRouteArrivedIcon = RouteMarkStopArrived,
                        TapOnRouteSkipIcon = RouteMarkStopSkiped,
                        IsAllMarkedPresent = isAllrMarkedPresent(stop.StopInstanceId)
                    });
                }
                // Runs after the rebuild, so the distances land on the new list items.
                await UpdateDistanceToStopsAsync();
            });
        }

        /// <summary>
        /// Returns the saved arrival status for this stop in the current trip, or 0 when none is
        /// saved. The marking methods write 1 for arrived, 2 for departed, 3 for the last stop
        /// reached and 4 for a skipped stop.
        /// </summary>
        public int GetArrivalStatus(int stopID, int orderID)
        {
            if (selectedRoute.VehicleGeneratedTripId != "")
            {
                var arrivedStatus = stopFacade.LoadStopStatus(selectedRoute.VehicleGeneratedTripId, stopID, orderID);
                if (arrivedStatus != null) { return arrivedStatus.ArrivedStatus; } else {  return 0; }
            }
            return 0;
        }

        /// <summary>
        /// Returns the saved skip flag for this stop in the current trip, or false when nothing is
        /// saved.
        /// </summary>
        public bool GetHasSkipped(int stopID, int orderID)
        {
            if (selectedRoute.VehicleGeneratedTripId != "")
            {
                var arrivedStatus = stopFacade.LoadStopStatus(selectedRoute.VehicleGeneratedTripId, stopID, orderID);
                if (arrivedStatus != null) { return arrivedStatus.IsMarkAsSkiped; } else {  return false; }
            }
            return false;
        }

        /// <summary>
        /// True for stops where attendance was accepted since the last trip start or end.
        /// </summary>
        public bool isAlreadyExpanded(int stopInstanceID){
            if(LastStopMakedId.Contains(stopInstanceID))
            {
                return true;
            }
            return false;
        }

        public bool isAllrMarkedPresent(int stopInstanceID)
        {
            // Counts passengers whose route has this stop as pickup; any such passenger makes the
            // result true.
            var AllattendenceMarked = passengers.Where(x => x.Routes != null ? x.Routes.Any(y =>  y.PickStopInstanceId == stopInstanceID) : false).ToList<Passenger>();
          
            if (AllattendenceMarked.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A current stop is shown only to supervisors watching a running trip. It is the stop the
        /// server reported in allstopsTripData during the last reload.
        /// </summary>
        public bool isAtCurrentStop(int routeId, int stopID, int orderID)
        {
            if(IsSupervisor && selectedRoute.VehicleGeneratedTripId != null && selectedRoute.VehicleGeneratedTripId != "")
            {
                if(allstopsTripData?.CurrentStop != null)
                {
                    if(allstopsTripData?.CurrentStop.StopInstanceId == stopID){
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// The compass is shown for drivers and hidden for supervisors.
        /// </summary>
        public bool isDirectionCompasEnabeled()
        {
            if(!IsSupervisor)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unlocks stops in order, for drivers on a running trip only. With no saved status, only
        /// order 1 is enabled. Otherwise every stop up to the last marked order is enabled, and the
        /// next one opens once the last marked stop is skipped or departed (status 2). For example,
        /// a last mark at order 3 with status 1 enables orders 1–3; with status 2 it enables orders
        /// 1–4.
        /// </summary>
        public bool isActionEnabeled(int routeId, int stopID, int orderID)
        {
            if(!IsSupervisor && selectedRoute.VehicleGeneratedTripId != null && selectedRoute.VehicleGeneratedTripId != "")
            {
                if (stopFacade.LoadStopStatus(selectedRoute.VehicleGeneratedTripId).Count == 0)
                {
                    if (orderID == 1)
                    {
                        return true;
                    }
                    return false;
                }
                var stopStatus = stopFacade.LastMarkedStopOrderID(selectedRoute.VehicleGeneratedTripId);
                if (stopStatus == null)
                {
                    if (orderID == 1)
                    {
                        return true;
                    }
                    return false;
                }
                if(orderID <= stopStatus.OrderID)
                {
                    return true;
                }
                if (stopStatus.IsMarkAsSkiped && orderID == stopStatus.OrderID + 1 )
                {
                    return true;
                }
                if (stopStatus.ArrivedStatus == 2 && orderID == stopStatus.OrderID + 1)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Fetches every passenger route and keeps passengers with a route on this route instance.
        /// A null reply leaves an empty list without binding. The dialog is dismissed on each
        /// return.
        /// </summary>
        public async Task LoadPassengers()
        {
            stopFacade.ShowProgressDialog("Loading Route...");
            var response = await stopFacade.GetPassengerRoute();
            if (response == null)
            {
                passengers = new ObservableCollection<Passenger>();
                stopFacade.DismissDialog();
                return;
            }
            var passengersData = response.Where(x => x.Routes != null ? x.Routes.Any(y => y.RouteInstanceId == selectedRoute.RouteInstanceId) : false);
            if (passengersData == null)
            {
                stopFacade.DismissDialog();
                return;
            }
            
            passengers = new ObservableCollection<Passenger>(passengersData);
            BindPassengers();
            stopFacade.DismissDialog();
            return;
        }

        /// <summary>
        /// Reads each passenger's attendance at their pickup stop for this route instance,
        /// defaulting to 0 when no route or stop matches. The final sort by AttendanceAction puts
        /// unmarked passengers first, so values 2, 0, 1 become 0, 1, 2. Assigning the new
        /// collection raises the change for PassengersList.
        /// </summary>
        public void BindPassengers()
        {
            PassengersList?.Clear();
            foreach (var passenger in passengers)
            {
                var passengerRoute = passenger?.Routes?.Where(x => x.RouteInstanceId == selectedRoute.RouteInstanceId)?.FirstOrDefault();
                int savedPassengerAttendance = 0;
                if (passengerRoute != null) 
                {
                    var passengerStop = selectedRoute.Stops.Where(x => x.StopInstanceId == passengerRoute.PickStopInstanceId)?.FirstOrDefault();
                     savedPassengerAttendance = stopFacade.LoadPassengersAttendance(passenger.PassengerId, passengerStop?.StopInstanceId ?? 0);
                }
                PassengersList.Add(new PassengerViewModel()
                {
                    IsVisible = false,
                    AttendanceAction = savedPassengerAttendance,
                    Passenger = passenger,
                    TapOnPresent = TickCommand,
                    TapOnDropOff = DropOffCommand,
                    TapOnGuardians = TapOnGuardians,
                    TapOnDelete = DeleteCommand
                });
            }
            PassengersList = new ObservableCollection<PassengerViewModel>(PassengersList?.OrderBy(x => x.AttendanceAction));
        }

        /// <summary>
        /// Reuses the cached position and fetches one only if none exists. A zero latitude or
        /// longitude is replaced by fixed fallback coordinates for the pin. Location errors,
        /// including disabled services, are logged and no pin is added.
        /// </summary>
        private async Task MoveToCurrentLocation()
        {
            try
            {
                if(userLocation == null){
                    userLocation = await GetLocation();
                }
                userLocation.Accuracy = 100;

                var customPin = new CustomPin 
                { 
                    Name = "Current",
                    Label = "Current",
                    Type = PinType.Place,
                    PinType = CustomPin.PinTypes.CURRENT,
                    IsSelected = false,
                    Position = new Position(userLocation.Latitude == 0 ? 25.194199500150262 : userLocation.Latitude, userLocation.Longitude == 0 ? 51.4757645130157540 : userLocation.Longitude)
                };

                Map.Pins.Add(customPin);
                Map.CustomPins.Add(customPin);
            }
            catch (FeatureNotEnabledException ex)
            {
                Log.Print("Location Disabled Please enable location services to get your current location.");
            }
            catch (Exception ex)
            {
                Log.Print("Error Unable to get location: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks for a best-accuracy fix with a ten-second timeout and falls back to the last known
        /// position; the result can be null. Xamarin.Essentials exceptions such as
        /// FeatureNotEnabledException propagate, and the callers here wrap this in try blocks.
        /// </summary>
        private static async Task<Location> GetLocation()
        {
            var loc = await Geolocation.GetLocationAsync(
                        new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10)));
            if (loc == null)
            {
                loc = await Geolocation.GetLastKnownLocationAsync();
            }
            return loc;
        }

        /// <summary>
        /// Skipping the last stop saves status 3 and ends distance tracking; skipping any other
        /// stop saves status 4 with a true final argument. This relies on stop orders running 1..n,
        /// so the last stop's Order equals StopsList.Count. An empty reply shows an error, and any
        /// reply other than "SUCCESS" leaves local state unchanged.
        /// </summary>
        private async Task MarkStopAsSkipped(StopViewModel stopItem, Location currentLocation)
        {
                stopFacade.ShowProgressDialog("Loading...");
                var response = await UpdateStopStatus(stopItem.Stop, (int)StopStatusActionType.Skipped, currentLocation);
                    stopFacade.DismissDialog(); 
                    if (string.IsNullOrEmpty(response))
                    {
                        stopFacade.ShowError("Oops.. Some thing went wrong");
                    }
                    if (response == "SUCCESS")
                    {
                        if(stopItem.Stop.Order == StopsList?.Count)
                        {
                            stopFacade.SaveStopStatus(selectedRoute.VehicleGeneratedTripId, stopItem.Stop.StopInstanceId, true, stopItem.Stop.Order, 3, false);
                            StopDistanceTracking();
                        }
                        else
                        {
                            stopFacade.SaveStopStatus(selectedRoute.VehicleGeneratedTripId, stopItem.Stop.StopInstanceId, true, stopItem.Stop.Order, 4, true);
                        }
                        BindStops();
                    }
        }

        /// <summary>
        /// Saves status 1, or status 3 at the last stop, which also stops the tracking timer. Both
        /// the manual arrive command and the timer's proximity check use this.
        /// </summary>
        private async Task MarkStopAsArrivedStatus(StopViewModel stopItem, Location currentLocation)
        {
                var response = await UpdateStopStatus(stopItem.Stop, (int)StopStatusActionType.Arrived, currentLocation);
                if (string.IsNullOrEmpty(response))
                {
                    stopFacade.ShowError("Oops.. Some thing went wrong");
                }
                if (response == "SUCCESS")
                {
                    if(stopItem.Stop.Order == StopsList?.Count)
                    {
                        stopFacade.SaveStopStatus(selectedRoute.VehicleGeneratedTripId, stopItem.Stop.StopInstanceId, true, stopItem.Stop.Order, 3, false);
                        StopDistanceTracking();
                    }
                    else
                    {
                        stopFacade.SaveStopStatus(selectedRoute.VehicleGeneratedTripId, stopItem.Stop.StopInstanceId, true, stopItem.Stop.Order, 1, false);
                    }
                    BindStops();
                }
        }

        /// <summary>
        /// Saves status 2, which isActionEnabeled uses to unlock the next stop in Order.
        /// </summary>
        private async Task MarkStopAsDeparted(StopViewModel stopItem)
        {
                var response = await UpdateStopStatus(stopItem.Stop, (int)StopStatusActionType.Departed, userLocation);
                if (string.IsNullOrEmpty(response))
                {
                    stopFacade.ShowError("Oops.. Some thing went wrong");
                }
                if (response == "SUCCESS")
                {
                    stopFacade.SaveStopStatus(selectedRoute.VehicleGeneratedTripId, stopItem.Stop.StopInstanceId, true, stopItem.Stop.Order, 2, false);
                    BindStops();
                }
        }

        /// <summary>
        /// One button covers two steps. With no saved status or status 0, it marks arrival if the
        /// stop is in range; with status 1, it marks departure. Statuses 2, 3 and 4 do nothing.
        /// </summary>
        private async Task MarkStopAsArrived(StopViewModel stopItem, Location currentLocation)
        {
            stopFacade.ShowProgressDialog("Loading...");
            if (currentLocation == null || (currentLocation.Latitude == 0 && currentLocation.Longitude == 0))
            {
                try { currentLocation = await GetLocation(); } catch (Exception ex) { Log.Print(ex.Message); }
            }
                if(currentLocation == null)
                {
                        stopFacade.DismissDialog();
                        stopFacade.ShowError("Error in getting location Please try again");
                        return;
                }
                var checkIfMarked = stopFacade.LoadStopStatus(selectedRoute.VehicleGeneratedTripId, stopItem.Stop.StopInstanceId, stopItem.Stop.Order);
                stopFacade.DismissDialog();
                if(checkIfMarked == null || checkIfMarked.ArrivedStatus == 0)
                {
                    // The range is in metres: 500 unless the org config sets a non-zero
                    // ShowArrivalInDistance. It is compared with DistaceFromCurrentLocation from
                    // UpdateDistanceToStopsAsync, not with the position fetched above. For
                    // example, 0.62 km away gives 620, which is over 500, so the error is shown.
                    var AutoInDestance = 500;
                    if(orgConfig?.ShowArrivalInDistance != null && orgConfig?.ShowArrivalInDistance != 0)
                    {
                        AutoInDestance = orgConfig?.ShowArrivalInDistance ?? 500;
                    }
                    if(stopItem.DistaceFromCurrentLocation <= AutoInDestance)
                    {
                        await MarkStopAsArrivedStatus(stopItem, currentLocation);
                    }
                    else
                    {
                        stopFacade.ShowError("You are not within the stop's vicinity. Please proceed to stop before confirming your arrival.");
                    }
                }
                else
                {
                    if(checkIfMarked.ArrivedStatus == 1)
                    {
                        await MarkStopAsDeparted(stopItem);
                    }
                }
        }
        /// <summary>
        /// Uses the external navigation app with the stop's encoded route when that app's scheme
        /// can be opened and the route exists; otherwise the platform map service opens at the
        /// stop's coordinates.
        /// </summary>
        private async Task OpenRouteMap(StopViewModel stopItem, AttendanceAction attendanceAction)
        {
            if (stopItem != null)
            {
                var stop = stopItem.Stop;
                if(await Launcher.CanOpenAsync("com.dratevo.mdtnavigation://") && stop.EncodedRoute != null)
                {
                    await Launcher.OpenAsync(new Uri ("com.dratevo.mdtnavigation://?ROUTE_INTENT="+stop.EncodedRoute));
                }
                else{
                    OpenNavigation(stop.Lat, stop.Lon, stop.Name);
                }
            }
        }

        private void OpenNavigation(double latitude, double longitude, string name)
        {
            DependencyService.Get<IMapService>().OpenMap(latitude, longitude, name);
        }

        /// <summary>
        /// Sends the attendance and, on "SUCCESS", updates the passenger, saves it locally and
        /// records the stop for expansion. The passenger list is rebound whatever the reply, so it
        /// re-reads saved attendance.
        /// </summary>
        private async Task MarkAttendance(PassengerViewModel passenger, AttendanceAction attendanceAction)
        {
           try{
            stopFacade.ShowProgressDialog("Loading Attendance...");
            // Any non-null trip id marks the trip as started before the checks below.
            if (selectedRoute.VehicleGeneratedTripId != null)
            {
                HasTripStarted = true;
            }
            // Drivers need a running trip and a passenger; supervisors are checked for a running
            // trip below, after the Stop is built.
            if (!IsSupervisor)
            {
                if (!HasTripStarted || passenger == null)
                {
                   stopFacade.DismissDialog();
                    if(!HasTripStarted)
                     {
                        stopFacade.ShowError("Trip is not started");
                    }
                    return;
                }
            }
            var selectedStop = new Stop() {StopInstanceId = passenger.StopInstanceId, Lat = passenger.StopLat, Lon = passenger.StopLong };
            if(IsSupervisor)
            {
                if(!HasTripStarted){
                    stopFacade.DismissDialog();
                    stopFacade.ShowError("Trip is not started");
                    return;
                }
            }
            var response = await PutAttendance(passenger.Passenger.PassengerId, selectedStop, attendanceAction);
            if (string.IsNullOrEmpty(response))
            {
                stopFacade.ShowError("Oops.. Some thing went wrong");
            }
            if (response == "SUCCESS")
            {
                // Recording the stop id keeps this stop expanded after the stop list is next
                // rebuilt.
                LastStopMakedId.Add(passenger.StopInstanceId);
                passenger.AttendanceAction = (int)attendanceAction;
                // Only attendance the server accepted is saved locally.
                stopFacade.SavePassengerAttendance(passenger.Passenger.PassengerId, selectedStop.StopInstanceId, (int)attendanceAction, selectedRoute.RouteInstanceId);
            }
            BindPassengers();
           }
           catch (Exception ex){
            stopFacade.DismissDialog();
        }
        stopFacade.DismissDialog();
        }

        /// <summary>
        /// Drivers need a trip id; without one, an error shows and "" is returned, which
        /// MarkAttendance treats as a failure. Supervisors without a trip id send a newly generated
        /// id. The coordinates sent are the stop's, not the device's, and the time is the current
        /// UTC time.
        /// </summary>
        private async Task<string> PutAttendance(int passengerID, Stop stop, AttendanceAction attendenceAction)
        {
            if(!IsSupervisor && selectedRoute.VehicleGeneratedTripId == null) { 
                this.stopFacade.ShowError("Trip is not started");
                return "";
            }
            var vehicleGeneratedTripId = (selectedRoute.VehicleGeneratedTripId ?? Convert.ToBase64String(Guid.NewGuid().ToByteArray()));
            AttendanceRequest attendanceRequest = new AttendanceRequest
            {
                VehicleGeneratedTripId = vehicleGeneratedTripId,
                Attendance = new List<Model.Dratabex.Attendance>
                {
                    new Model.Dratabex.Attendance
                    {
                        VehicleGeneratedTripId = vehicleGeneratedTripId,
                        Id = passengerID,
                        Type = "K",
                        StopInstanceId = stop.StopInstanceId,
                        Time = Helper.UTCDateToString(DateTime.UtcNow, "yyyy-MM-dd h:mm:ss tt"),
                        Lat = stop.Lat,
                        Lon = stop.Lon,
                        Action = (int)attendenceAction,
                    }
                }
            };
            var response = await stopFacade.PutAttendance(new List<AttendanceRequest> { attendanceRequest });
            return response;
        }

        /// <summary>
        /// Uses the same trip-id gating as PutAttendance. The position is fetched again when
        /// missing or at 0,0, and 0,0 is sent if none is available. The reply text is returned for
        /// the caller to compare with "SUCCESS".
        /// </summary>
        private async Task<string> UpdateStopStatus(Stop stop, int actionType, Location currentLocation)
        {
            if(!IsSupervisor && selectedRoute.VehicleGeneratedTripId == null) { 
                this.stopFacade.ShowError("Trip is not started");
                return "";
            }
            if (currentLocation == null || (currentLocation.Latitude == 0 && currentLocation.Longitude == 0))
            {
                try { currentLocation = await GetLocation(); } catch (Exception ex) { Log.Print(ex.Message); }
            }
            var vehicleGeneratedTripId = (selectedRoute.VehicleGeneratedTripId ?? Convert.ToBase64String(Guid.NewGuid().ToByteArray()));
            StopStatusRequest request = new StopStatusRequest
            {
                VehicleGeneratedTripId = vehicleGeneratedTripId,
                StopInstanceId = stop.StopInstanceId,
                ActionType = actionType,
                ActionDateTime = DateTime.UtcNow,
                Lat = currentLocation?.Latitude ?? 0,
                Lon = currentLocation?.Longitude ?? 0
            };
            var response = await stopFacade.UpdateStopStatus(request);
            return response;
        }

        /// <summary>
        /// Takes the first vehicle's id; a null or empty result leaves VehicleId unchanged.
        /// </summary>
        private async Task FindVehicle()
        {
            var result = await stopFacade.FindVehicle();
            if (result == null || result.Count() <= 0)
            {
                return;
            }
            var firstVehicle = result?.FirstOrDefault();
            VehicleId = firstVehicle?.VehicleId ?? default;
        }

        public void SetMenuItem(){
        }
        /// <summary>
        /// Ticks every ten seconds; returning false from the callback ends Device.StartTimer, which
        /// happens once _shouldStopTimer is set.
        /// </summary>
        private void StartLocationTracking()
        {
            if (_isTimerRunning)
            {
                return;
            }
            _isTimerRunning = true;
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                if (_shouldStopTimer)
                {
                    _isTimerRunning = false;
                    return false;
                }
                // Not awaited: the tick returns at once, so a slow check can overlap the next
                // tick.
                CheckProximityToStopsAsync();
                // Don't stop
                return true;
            });
        }

        /// <summary>
        /// Auto-marks arrival at unlocked stops within range. The range defaults to 30 m unless the
        /// org config sets a non-zero AutoArrivalInDistance. Distances are refreshed first, and
        /// only stops with no saved status or status 0 are marked.
        /// </summary>
        private async Task CheckProximityToStopsAsync()
        {
            double autoArrivalDistance = 30;
            if(orgConfig?.AutoArrivalInDistance != null && orgConfig?.AutoArrivalInDistance != 0)
            {
                autoArrivalDistance = orgConfig?.AutoArrivalInDistance ?? 30;
            }
             await UpdateDistanceToStopsAsync();
             // Iterates a copy because MarkStopAsArrivedStatus calls BindStops, which clears and
             // refills StopsList.
             var StopsLi = StopsList.ToList();
                foreach (var stopItem in StopsLi){
                    if(stopItem.isActionEnable)
                    {
                        if((stopItem.DistaceFromCurrentLocation <= autoArrivalDistance) )
                        {
                            var savedStopStatus = stopFacade.LoadStopStatus(selectedRoute.VehicleGeneratedTripId, stopItem.Stop.StopInstanceId, stopItem.Stop.Order);
                            stopFacade.DismissDialog();
                            if(savedStopStatus == null || savedStopStatus.ArrivedStatus == 0)
                            {
                                if(userLocation != null)
                                {
                                    await MarkStopAsArrivedStatus(stopItem, userLocation);
                                }
                            }
                        }
                    }
                }

        }

        /// <summary>
        /// Refreshes userLocation. If the lookup throws, the previous position stays; if it returns
        /// null, distances keep their old values. Kilometres are multiplied by 1000 to give metres,
        /// so 0.125 km becomes 125.
        /// </summary>
        private async Task UpdateDistanceToStopsAsync()
        {
            try
            {
                userLocation = await GetLocation();
            }
            catch (Exception ex) { Log.Print(ex.Message); }
            if (userLocation != null)
            {
                foreach (var stopItem in StopsList)
                {
                    Location stopLocation = new Location(stopItem.Stop.Lat, stopItem.Stop.Lon);
                    double distance = Location.CalculateDistance(userLocation, stopLocation, DistanceUnits.Kilometers) * 1000;
                    stopItem.DistaceFromCurrentLocation = distance;
                }
            }
        }
        
        /// <summary>
        /// Only sets a flag. The timer ends at its next tick, up to ten seconds later, and clears
        /// _isTimerRunning then.
        /// </summary>
        public void StopDistanceTracking(){
            _shouldStopTimer = true;
        } 
    }
}
