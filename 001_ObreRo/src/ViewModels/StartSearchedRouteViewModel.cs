/*
 * Drives a driver's trip screen for one searched route: it loads the route's stops and passengers,
 * draws them on a map, starts and ends trips against the server, and records passenger attendance.
 * Navigation or setSelectedDataAsync sets selectedRoute and selectedTimeSlot, then
 * loadStopAndPassengerData fetches stops once, filters passengers by route instance, rebuilds
 * StopsList and redraws the map. Trip state is kept in step across the HasTripStarted property,
 * the trip status saved through stopFacade, and the HasTripStarted and TripAlreadyInProgress
 * preferences. Attendance depends on that state, since MarkAttendance and PutAttendance stop when
 * no started trip is found. A notification handler can also change the trip state when a start or
 * end arrives for the current route.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using ObreRo.CustomControls;
using ObreRo.Enums;
using ObreRo.Facade;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.Services;
using ObreRo.UIUtils;
using ObreRo.UseCases;
using ObreRo.Utils;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Location = Xamarin.Essentials.Location;
using Position = Xamarin.Forms.Maps.Position;

namespace ObreRo.ViewModels
{
    public class StartSearchedRouteViewModel : BaseViewModel
    {
        readonly IDeviceService deviceService;
        readonly IStopFacade stopFacade;
        private readonly IAppContext _appContext;
        /// <summary>
        /// Slot whose TimeItem feeds getTicksFromDate, either "Now" or a clock time; it must be set
        /// before an on-demand trip is requested.
        /// </summary>
        private TimeSlots selectedTimeSlot;
        /// <summary>
        /// Set by setDelegate and read only by CheckUserLoggedIn, so setDelegate has to run before
        /// that call can redirect to login.
        /// </summary>
        private IStopPageDelegate del;

        #region Delegate command

        /// <summary>
        /// The getter builds a new command on each read. There are two paths: when the route
        /// already holds a VehicleGeneratedTripId it sends a start or end for that trip, otherwise
        /// it asks the server to create an on-demand trip.
        /// </summary>
        public DelegateCommand StartAndEndTripCommand => new DelegateCommand(async () =>
        {
            try
            {
                // The dialog text depends on whether the route already carries a trip id.
                stopFacade.ShowProgressDialog(selectedRoute.VehicleGeneratedTripId != null ? "Ending Trip..." : "Starting Trip...");
                // GetLocation can throw FeatureNotEnabledException when location services are off;
                // the catch below reports it.
                Location location = await GetLocation();
                // Captured once so the request and the saved status share the same start time.
                DateTime tripStartDate = DateTime.UtcNow;
                if (selectedRoute == null) return;
                // A zero latitude or longitude counts as a failed fix, and the flags are reset to
                // not started so the preferences do not claim a running trip.
                if (location == null || location.Latitude == 0 || location.Longitude == 0)
                {
                    stopFacade.DismissDialog();
                    stopFacade.ShowError("Error in getting location,Please try again");
                    HasTripStarted = false;
                    Preferences.Set("HasTripStarted", HasTripStarted);
                    Preferences.Set("TripAlreadyInProgress", HasTripStarted);
                    return;
                }
                if (selectedRoute.VehicleGeneratedTripId != null)
                {
                    vehicleGeneratedTripId = selectedRoute.VehicleGeneratedTripId;
                    // Start is filled only while HasTripStarted is true and End only while it is
                    // false, so exactly one of the two carries the current time and position.
                    var trip = new TripRequest
                    {
                        VehicleGeneratedTripId = vehicleGeneratedTripId,
                        Start = !HasTripStarted
                            ? null
                            : new Start()
                            {
                                RouteInstanceId = selectedRoute.RouteId,
                                Time = Helper.UTCDateToString(tripStartDate, "yyyy-MM-dd h:mm:ss tt"),
                                Lat = location.Latitude,
                                Lon = location.Longitude
                            },
                        End = HasTripStarted
                            ? null
                            : new End()
                            {
                                Time = Helper.UTCDateToString(DateTime.UtcNow, "yyyy-MM-dd h:mm:ss tt"),
                                Lat = location.Latitude,
                                Lon = location.Longitude
                            },
                        Stops = new List<TripStop>()
                    };
                    // Stops go out in Order sequence, e.g. stored Orders 3, 1, 2 are sent as 1, 2,
                    // 3.
                    foreach (var stop in selectedRoute.Stops.OrderBy(s => s.Order))
                    {
                        trip.Stops.Add(new TripStop
                        {
                            Name = stop.Name,
                            Lat = stop.Lat,
                            Lon = stop.Lon,
                            ArrivalTime = stop.StopArrivalTime,
                            WaitTime = stop.WaitTime,
                            Order = stop.Order,
                            StopInstanceId = stop.StopInstanceId
                        });
                    }
                    // Only the answer "SUCCESS" changes local state; any other answer just closes
                    // the dialog and leaves everything as it was.
                    var tripStatus = await stopFacade.TripStartEnd(new List<TripRequest>() { trip });
                    if (tripStatus == "SUCCESS")
                    {
                        // Local status and the OnDemandRefresh, HasTripStarted and
                        // TripAlreadyInProgress preferences are written only after the server
                        // accepts, and the route's trip id is then cleared so the next press takes
                        // the on-demand path.
                        stopFacade.SaveTripStatus(selectedRoute.RouteInstanceId, HasTripStarted, tripStartDate, vehicleGeneratedTripId);
                        Preferences.Set("OnDemandRefresh", true);
                        Preferences.Set("HasTripStarted", HasTripStarted);
                        Preferences.Set("TripAlreadyInProgress", HasTripStarted);
                        selectedRoute.VehicleGeneratedTripId = null;
                    }
                    stopFacade.DismissDialog();
                    return;
                }
                // With no trip id a new on-demand trip is requested; its start time is the current
                // time for the "Now" slot or today at the chosen clock time, turned from local
                // time into UTC.
                var tripOnDemand = new OnDemandTripRequest()
                {
                    RouteId = selectedRoute.RouteId,
                    StartTime = Helper.UTCDateToString(new DateTime(getTicksFromDate()).ToUniversalTime(), "yyyy-MM-dd h:mm:ss tt"),
                    Lat = location.Latitude,
                    Lon = location.Longitude
                };
                OnDemandTripStartResponse tripOnDemandResponse = await stopFacade.TripStartEndOnDemand(tripOnDemand);
                // A non-null trip id in the response means the server started the trip; the route
                // adopts that id and the returned route instance id, which attendance calls and
                // the notification handler later compare against.
                if (tripOnDemandResponse.VehicleGeneratedTripId != null)
                {
                    Preferences.Set("OnDemandRefresh", true);
                    HasTripStarted = true;
                    vehicleGeneratedTripId = tripOnDemandResponse.VehicleGeneratedTripId;
                    selectedRoute.VehicleGeneratedTripId = vehicleGeneratedTripId;
                    selectedRoute.RouteInstanceId = tripOnDemandResponse.RouteInstanceId;
                    // BindStops reads selectedRoute.Stops, so the server's stops must be assigned
                    // before rebinding; the passengers are those of the new route instance.
                    selectedRoute.Stops = tripOnDemandResponse.Stops;
                    await LoadPassengers();
                    BindStops();
                    selectedRoute.StartTime = tripOnDemandResponse.StartTime;
                    // Saved under the new route instance id so
                    // LoadTripStatus(selectedRoute.RouteInstanceId) finds it later.
                    stopFacade.SaveTripStatus(tripOnDemandResponse.RouteInstanceId, HasTripStarted, tripStartDate, tripOnDemandResponse.VehicleGeneratedTripId);
                    Preferences.Set("HasTripStarted", HasTripStarted);
                    Preferences.Set("TripAlreadyInProgress", HasTripStarted);
                }
                else
                {
                    // Without a trip id the trip is treated as not started, yet the route still
                    // takes the RouteInstanceId from the response.
                    selectedRoute.VehicleGeneratedTripId = null;
                    HasTripStarted = false;
                    Preferences.Set("OnDemandRefresh", true);
                    vehicleGeneratedTripId = null;
                    selectedRoute.RouteInstanceId = tripOnDemandResponse.RouteInstanceId;
                    Preferences.Set("HasTripStarted", HasTripStarted);
                    Preferences.Set("TripAlreadyInProgress", HasTripStarted);
                }
                stopFacade.DismissDialog();
            }
            catch (FeatureNotEnabledException)
            {
                // Raised through GetLocation when location services are disabled; flags are reset
                // the same way as for a failed fix.
                stopFacade.DismissDialog();
                stopFacade.ShowError("Please Turn on your Location");
                HasTripStarted = false;
                Preferences.Set("HasTripStarted", HasTripStarted);
                Preferences.Set("TripAlreadyInProgress", HasTripStarted);
            }
            catch (Exception)
            {
                // Any other failure only closes the dialog; values already changed earlier in the
                // try stay changed.
                stopFacade.DismissDialog();
            }
        });

        // Mark Attendance
        public DelegateCommand<PassengerViewModel> TickCommand => new DelegateCommand<PassengerViewModel>(async (passenger) =>
        {
            // The three passenger commands differ only in the action passed: Present here, DropOff
            // and Absent below.
            await MarkAttendance(passenger, AttendanceAction.Present);
        });

        /// <summary>
        /// Opens navigation toward a stop chosen by the device's distance from it and from the stop
        /// before it.
        /// </summary>
        public DelegateCommand<StopViewModel> OpenRouteMapCommand => new DelegateCommand<StopViewModel>(async (stop) =>
        {
            await OpenRouteMap(stop, AttendanceAction.Present);
        });

        public DelegateCommand<PassengerViewModel> DropOffCommand => new DelegateCommand<PassengerViewModel>(async (passenger) =>
        {
            await MarkAttendance(passenger, AttendanceAction.DropOff);
        });
        public DelegateCommand<PassengerViewModel> DeleteCommand => new DelegateCommand<PassengerViewModel>(async (passenger) =>
        {
            await MarkAttendance(passenger, AttendanceAction.Absent);
        });
        #endregion
        #region Refresh Command
        /// <summary>
        /// Cached in the field, so every read returns the same Command instance, unlike the
        /// delegate commands above.
        /// </summary>
        ICommand refreshCommand;
        public ICommand RefreshCommand => refreshCommand ?? (refreshCommand = new Command(async () =>
        {
            await RefreshStopAndPassengerData();
        }));
        #endregion
        public CustomMap Map { get; private set; }
        /// <summary>
        /// Starts at "S"; MarkAttendance handles "P" on its own path and uses SelectedStop for any
        /// other value.
        /// </summary>
        string selectedTab = "S";

        public string SelectedTab
        {
            get => selectedTab;
            set => SetProperty(ref selectedTab, value);
        }

        DateTime dateTitle;
        ObservableCollection<StopViewModel> stopsList;
        ObservableCollection<PassengerViewModel> passengersList;
        StopViewModel selectedStop;
        DateTime startTime, endTime;
        /// <summary>
        /// isTripValid and isTripInProgress are read from preferences when the instance is built;
        /// hasTripStarted starts false.
        /// </summary>
        bool hasTripStarted, isTripValid = Preferences.Get("HasShiftStarted", false), isTripInProgress = Preferences.Get("TripAlreadyInProgress", false);

        /// <summary>
        /// Central state: replaced on navigation or setSelectedDataAsync, its Stops filled lazily,
        /// and its RouteInstanceId and VehicleGeneratedTripId updated by the trip command and the
        /// notification handler.
        /// </summary>
        private DriverRoute selectedRoute;
        private DriverRoute route;
        /// <summary>
        /// Stop whose detail was last expanded, kept so HideOrShowStopDetail can collapse it when
        /// another stop is tapped.
        /// </summary>
        StopViewModel oldStop;
        string vehicleGeneratedTripId;

        public DateTime DateTitle
        {
            get => dateTitle;
            set => SetProperty(ref dateTitle, value);
        }

        public ObservableCollection<StopViewModel> StopsList
        {
            get => stopsList;
            set => SetProperty(ref stopsList, value);
        }

        public ObservableCollection<PassengerViewModel> PassengersList
        {
            get => passengersList;
            set => SetProperty(ref passengersList, value);
        }

        public StopViewModel SelectedStop
        {
            get => selectedStop;
            set => SetProperty(ref selectedStop, value);
        }

        public DateTime StartTime
        {
            get => startTime;
            set => SetProperty(ref startTime, value);
        }

        public DateTime EndTime
        {
            get => endTime;
            set => SetProperty(ref endTime, value);
        }
        public bool HasTripStarted
        {
            get => hasTripStarted;
            set => SetProperty(ref hasTripStarted, value);
        }

        public bool IsTripValid
        {
            get => isTripValid;
            set => SetProperty(ref isTripValid, value);
        }
        public bool IsTripInProgress
        {
            get => isTripInProgress;
            set => SetProperty(ref isTripInProgress, value);
        }
        int vehicleId;
        /// <summary>
        /// Passengers of the current route instance, filled by LoadPassengers and read by BindStops
        /// and BindPassengers.
        /// </summary>
        private ObservableCollection<Passenger> passengers;

        public int VehicleId
        {
            get => vehicleId;
            set => SetProperty(ref vehicleId, value);
        }

        private async Task RefreshStopAndPassengerData()
        {
            await this.loadStopAndPassengerData();
        }

        public StartSearchedRouteViewModel(IStopFacade stopFacade, INavigationService navigationService, IDeviceService deviceService) : base(navigationService)
        {
            this.stopFacade = stopFacade;
            // This dialog is closed by loadStopAndPassengerData once the load finishes or fails.
            this.stopFacade.ShowProgressDialog("Loading Stops...");

            // Initialize map
            InitMap();
            StopsList = new ObservableCollection<StopViewModel>();
            PassengersList = new ObservableCollection<PassengerViewModel>();
            // Used by CheckUserLoggedIn to test the driver session.
            this._appContext = AppContextRouter.LoadAppContext(navigationService);
            this.deviceService = deviceService;
        }

        public void setDelegate(IStopPageDelegate stopPageDelegate)
        {
            this.del = stopPageDelegate;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            base.OnNavigatedFrom(parameters);
            // The route arrives as a SearchRouteItem under "route"; without it the previous
            // selection stays and its data is reloaded.
            SearchRouteItem r = parameters.GetValue < SearchRouteItem>("route");
            if (r != null)
            {
                // A fresh route with no Stops and the "Now" slot is built, so the next load
                // fetches stops and an on-demand start uses the current time.
                selectedTimeSlot = new TimeSlots();
                selectedTimeSlot.DriverRoute = r;
                selectedTimeSlot.TimeItem = "Now";
                selectedRoute = new DriverRoute()
                { 
                    RouteId = r.Id, Name = r.Name, Code = r.Code 
                };
                IsTripValid = Preferences.Get("HasShiftStarted", false);
                // Unsubscribing first keeps a single handler when the page is navigated to more
                // than once.
                MessagingCenter.Unsubscribe<App, Dictionary<string, string>>(this, "NotificationReceived");
                MessagingCenter.Subscribe<App, Dictionary<string, string>>(this, "NotificationReceived", (sender, param) =>
                {
                    // Work moves to the main thread because it changes bound properties.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Past this check the payload must also hold HasTripStarted,
                        // routeinstanceid and tripstarttime; a missing one throws
                        // KeyNotFoundException.
                        if (param != null && param.ContainsKey("vehiclegeneratedtripid"))
                        {
                            // Only the exact string "true" counts as started; "True" or "1" count
                            // as ended.
                            bool tripStarted = param["HasTripStarted"] == "true" ? true : false;
                            string routeInstanceId = param["routeinstanceid"];
                            string vehicleGeneratedTripId = param["vehiclegeneratedtripid"];
                            // A start is accepted only for the current route instance, e.g.
                            // routeinstanceid "42" matches RouteInstanceId 42; Convert.ToInt32
                            // throws on non-numeric text.
                            if (tripStarted && selectedRoute.RouteInstanceId == Convert.ToInt32(routeInstanceId))
                            {
                                HasTripStarted = tripStarted;
                                selectedRoute.VehicleGeneratedTripId = vehicleGeneratedTripId;
                                DateTime tripStartDate = Convert.ToDateTime(param["tripstarttime"]);
                                stopFacade.SaveTripStatus(selectedRoute.RouteInstanceId, HasTripStarted, tripStartDate, selectedRoute.VehicleGeneratedTripId);
                            }
                            else
                            {
                                // An end is accepted only when its trip id equals the one the
                                // route holds; the saved status then keeps the start time with a
                                // null trip id.
                                if (!tripStarted && selectedRoute.VehicleGeneratedTripId == vehicleGeneratedTripId)
                                {
                                    HasTripStarted = tripStarted;
                                    selectedRoute.VehicleGeneratedTripId = null;
                                    DateTime tripStartDate = Convert.ToDateTime(param["tripstarttime"]);
                                    stopFacade.SaveTripStatus(selectedRoute.RouteInstanceId, HasTripStarted, tripStartDate, selectedRoute.VehicleGeneratedTripId);
                                }
                            }
                        }
                        
                    });
                });
            }
            // Runs whether or not a route came with the parameters.
            await loadStopAndPassengerData();
        }

        /// <summary>
        /// Works like an accordion: tap A opens A, tap B opens B and closes A, tap B again closes
        /// B; a null stop does nothing.
        /// </summary>
        public void HideOrShowStopDetail(StopViewModel stop)
        {
            if (stop != null)
            {
                SelectedStop = stop;
                if (oldStop == stop)
                {
                    stop.IsVisible = !stop.IsVisible;
                    // UpdateStop re-inserts the item so bound lists redraw its row.
                    UpdateStop(stop);
                }
                else
                {
                    stop.IsVisible = true;
                    UpdateStop(stop);
                    StopViewModel s = this.oldStop;
                    if (s != null)
                    {
                        s.IsVisible = false;
                        UpdateStop(s);
                    }
                    this.oldStop = stop;
                }
            }
        }

        /// <summary>
        /// Returns the route's own list, so callers see and can change the same list; it is null
        /// until stops load.
        /// </summary>
        public List<Stop> getSelectedRouteStops()
        {
            return selectedRoute.Stops;
        }

        /// <summary>
        /// The slot's DriverRoute must be a SearchRouteItem, otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public async Task setSelectedDataAsync(TimeSlots data)
        {
            this.selectedTimeSlot = data;
            SearchRouteItem row = (SearchRouteItem)selectedTimeSlot.DriverRoute;
            // The new route has null Stops, so the load below fetches them for it.
            this.selectedRoute = new DriverRoute()
            { 
                RouteId = row.Id, Name = row.Name, Code = row.Code
            };
            await loadStopAndPassengerData();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and its exceptions do not reach them.
        /// </summary>
        public async void CheckUserLoggedIn()
        {
            bool isLoggedIn = await _appContext.IsDriverLoggedIn();

            if (!isLoggedIn)
            {
                await this.del.NavigateToLogin();
            }
            else
            {
                Log.Print("User session is valid");
            }
        }

        private async Task loadStopAndPassengerData()
        {
            try
            {
                // With no route selected it returns without closing the progress dialog.
                if (selectedRoute == null)
                    return;
                // Stops are fetched once per route; later loads, such as the refresh command,
                // reuse them.
                if (selectedRoute.Stops == null)
                {
                    var stops = await stopFacade.GetAllStopsByRouteIdData(selectedRoute.RouteId);
                    selectedRoute.Stops = stops;
                }
                Title = selectedRoute.Name;
                DateTitle = DateTime.Now.ToLocalTime();
                // Passengers load before BindStops because BindStops groups them by pick stop.
                await LoadPassengers();
                BindStops();
                await ShowOnMap(selectedRoute.Stops);
                stopFacade.DismissDialog();
            }
            catch (Exception)
            {
                // Errors are swallowed after closing the dialog, so a failed load leaves the lists
                // as they were.
                stopFacade.DismissDialog();
            }
        }

        /// <summary>
        /// The map is created once; ShowOnMap later clears and refills its pins and elements.
        /// </summary>
        private void InitMap()
        {
            Map = new CustomMap
            {
                IsShowingUser = true,
                MapType = MapType.Street,
                HasZoomEnabled = true,
                HasScrollEnabled = true,
                CustomPins = new List<CustomPin>()
            };
            // Until stops load, the view is focused on one placeholder pin labelled Doha, with 1
            // passed as the focus argument.
            MapUtil.FocusWithRespectToPins(Map, new List<CustomPin>()
            {
                new CustomPin()
                {
                    Name = "Doha",
                    Label = "Doha",
                    Type = PinType.Place,
                    PinType = CustomPin.PinTypes.STOP,
                    IsSelected = false,
                    Position = new Position(25.2854, 51.5310)
                }
            }, 1);
        }

        /// <summary>
        /// The flag is stored as a string: only exactly "True" returns true, while "true" or a
        /// missing key give false.
        /// </summary>
        public bool checkIfShiftIsValid()
        {
            var validShift = Preferences.Get("HasValidShift", "False");
            if (validShift != null && validShift == "True")
                return true;
            else
                return false;
        }

        /// <summary>
        /// True when preferences report a trip in progress but this view model has not marked one
        /// started.
        /// </summary>
        public bool isTripAlreadyStarted()
        {
            var tripAlreadyStarted = Preferences.Get("TripAlreadyInProgress", false);
            if (tripAlreadyStarted && !HasTripStarted)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Clears all pins and elements, then for each stop adds one clickable pin and the polyline
        /// MapUtil draws for it, fits the view to the stop pins and adds the current-position pin.
        /// </summary>
        private async Task ShowOnMap(List<Stop> selectedRouteStops)
        {
            List<CustomPin> stopMarkers = new List<CustomPin>();
            List<string> points = new List<string>();
            List<Position> polylinePoints = new List<Position>();

            var stopPin = new CustomPin();
            Map.Pins.Clear();
            Map.CustomPins.Clear();
            Map.MapElements.Clear();
            foreach (Stop stop in selectedRouteStops)
            {
                stopPin = MapUtil.GetStopPin(stop);
                stopPin.PinType = CustomPin.PinTypes.STOP;
                stopPin.Name = stop.Name;
                stopPin.Label = stop.Name;
                stopMarkers.Add(stopPin);
                // Tapping this pin's marker runs Map_PinClicked, which matches it back to a stop
                // by name.
                stopPin.MarkerClicked += Map_PinClicked;

                Map.Pins.Add(stopPin);
                Map.CustomPins.Add(stopPin);
                points.Add(stop.EncodedRoute);
                polylinePoints.Add(stopPin.Position);
                MapUtil.DrawPolyLine(Map, stop);
            }
            // 0.8 is passed as the focus argument, unlike the 1 used in InitMap.
            MapUtil.FocusWithRespectToPins(Map, stopMarkers, 0.8);
            //Current marker
            await MoveToCurrentLocation();
        }

        /// <summary>
        /// Pins are matched to stops by Name, so two stops sharing a name resolve to the first one
        /// in StopsList.
        /// </summary>
        private async void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            var customPin = (CustomPin)sender;
            var position = customPin.Position;
            if (customPin is not null && customPin.Name is not null)
            {
                // When no stop matches, null is passed and HideOrShowStopDetail does nothing.
                HideOrShowStopDetail(StopsList.Where(x => x.Stop.Name == customPin?.Name).FirstOrDefault());
                Location location = new Location(customPin.Position.Latitude, customPin.Position.Longitude);
                // Navigation opens on every pin tap, besides expanding the stop.
                OpenNavigation(customPin.Position.Latitude, customPin.Position.Longitude, customPin?.Name ?? "");
            }
        }

        /// <summary>
        /// The collection raises no event when a property of an item changes, so removing and
        /// reinserting at the same index gives bound lists a Remove and an Add for that row; an
        /// item not in the list is left alone.
        /// </summary>
        private void UpdateStop(StopViewModel stop)
        {
            int i = StopsList.IndexOf(stop);
            if (i != -1)
            {
                StopsList.Remove(stop);
                StopsList.Insert(i, stop);
            }
        }

        /// <summary>
        /// Stops are rebuilt in Order sequence, and each stop lists the passengers picked up there
        /// on this route instance.
        /// </summary>
        public void BindStops()
        {
            StopsList?.Clear();
            // selectedRoute and its Stops must be set first; each passenger's attendance is read
            // from local storage by passenger id and this stop's instance id.
            foreach (Stop stop in selectedRoute?.Stops.OrderBy(s => s.Order))
            {
                ObservableCollection<PassengerViewModel> passengersList = new ObservableCollection<PassengerViewModel>((passengers ?? new ObservableCollection<Passenger>())
                    .Where(p => p.Routes.Any(r => r.RouteInstanceId == selectedRoute.RouteInstanceId && r.PickStopInstanceId == stop.StopInstanceId))
                    .Select(p => new PassengerViewModel { Passenger = p, AttendanceAction = stopFacade.LoadPassengersAttendance(p.PassengerId, stop.StopInstanceId),
                        TapOnPresent = TickCommand, TapOnDropOff = DropOffCommand, TapOnDelete = DeleteCommand }));
                StopsList?.Add(new StopViewModel { IsVisible = false, Stop = stop, Passengers = passengersList, TapOnRouteMapIcon = OpenRouteMapCommand });
            }
        }

        /// <summary>
        /// Fetches all passenger routes and keeps passengers with an entry for the current
        /// RouteInstanceId, e.g. instance 7 keeps a passenger whose Routes include 7 and drops one
        /// with only 8; a null result gives an empty collection.
        /// </summary>
        public async Task LoadPassengers()
        {
            stopFacade.ShowProgressDialog("Loading Route...");
            var data = await stopFacade.GetPassengerRoute();
            if (data == null)
            {
                passengers = new ObservableCollection<Passenger>();
                stopFacade.DismissDialog();
                return;
            }
            // The Where is lazy and runs when the collection is built below, against
            // RouteInstanceId at that moment.
            var filteredData = data.Where(x => 
                x.Routes is not null && x.Routes.Where(y => y.RouteInstanceId == selectedRoute.RouteInstanceId).Any());
            if (filteredData == null)
            {
                stopFacade.DismissDialog();
                return;
            }
            passengers = new ObservableCollection<Passenger>(filteredData);
            stopFacade.DismissDialog();
        }
        /// <summary>
        /// Builds the flat passenger list; attendance is read for the passenger's pick stop on this
        /// instance, with stop id 0 when no stop matches, and is 0 when the passenger has no entry
        /// for this instance.
        /// </summary>
        public void BindPassengers()
        {
            PassengersList?.Clear();
            
            // LoadPassengers must have run first so passengers is not null.
            foreach (var passenger in passengers)
            {
                var passengerRoute = passenger?.Routes?.Where(x => x.RouteInstanceId == selectedRoute.RouteInstanceId).FirstOrDefault();
                var attendanceAction = 0;
                if(passengerRoute is not null)
                {
                    var stopToAssignAction = selectedRoute.Stops.Where(x => x.StopInstanceId == passengerRoute.PickStopInstanceId).FirstOrDefault();
                    attendanceAction = stopFacade.LoadPassengersAttendance(passenger.PassengerId, stopToAssignAction is not null ? stopToAssignAction.StopInstanceId : 0);
                }
                PassengersList.Add(new PassengerViewModel
                {
                    IsVisible = false,
                    AttendanceAction = attendanceAction,
                    Passenger = passenger,

                    TapOnPresent = TickCommand,
                    TapOnDropOff = DropOffCommand,
                    TapOnDelete = DeleteCommand
                });
            }
            // Sorted by AttendanceAction ascending, e.g. 0 before 1, and OrderBy is stable so
            // equal values keep their order; assigning a new collection lets the setter notify
            // bindings.
            PassengersList = new ObservableCollection<PassengerViewModel>(PassengersList?.OrderBy(x => x.AttendanceAction));
        }

        /// <summary>
        /// Adds a pin at the device position; a coordinate of exactly 0 is swapped for a fixed
        /// fallback value.
        /// </summary>
        private async Task MoveToCurrentLocation()
        {
            var location = await GetLocation();
            CustomPin currentStop = new CustomPin()
            {
                Name = "Current",
                Label = "Current",
                Type = PinType.Place,
                PinType = CustomPin.PinTypes.CURRENT,
                IsSelected = false,
                Position = new Position(location.Latitude == 0 ? 25.194199500150262 : location.Latitude, location.Longitude == 0 ? 51.475764513015754: location.Longitude)
            };
            Map.Pins.Add(currentStop);
            Map.CustomPins.Add(currentStop);
        }

        /// <summary>
        /// Runs geolocation on the main thread and hands the result back through a
        /// TaskCompletionSource, so callers can await it from any thread. It tries a fresh fix at
        /// medium accuracy with a 10-second timeout, then the last known location, and can complete
        /// with null when both are null.
        /// </summary>
        private static Task<Location> GetLocation()
        {
            var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
            var locationTaskCompletionSource = new TaskCompletionSource<Location>();
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    Location location = await Geolocation.GetLocationAsync(request);
                    if (location is null)
                        location = await Geolocation.GetLastKnownLocationAsync();
                    locationTaskCompletionSource.SetResult(location);
                }
                catch (Exception ex)
                {
                    // Awaiting callers get this exception rethrown, as the start command relies on
                    // for FeatureNotEnabledException.
                    locationTaskCompletionSource.SetException(ex);
                    locationTaskCompletionSource.TrySetResult(null);
                }
            });
            return locationTaskCompletionSource.Task;
        }

        /// <summary>
        /// Distances are compared only for a stop after the first that has an EncodedRoute; any
        /// other stop opens the map app at the stop directly.
        /// </summary>
        async Task OpenRouteMap(StopViewModel stopItem, AttendanceAction attendanceAction)
        {
            if (stopItem != null)
            {
                var stop = stopItem.Stop;
                // IndexOf uses the Stop's equality; BindStops hands out the same objects held in
                // selectedRoute.Stops.
                int index = selectedRoute.Stops.IndexOf(stopItem.Stop);
                if (stop.EncodedRoute != null && index > 0)
                {
                    Stop stopToReach = selectedRoute.Stops[index - 1];
                    // Location errors are swallowed and handled the same as a missing location.
                    Location currentLocation = null;
                    try
                    {
                        currentLocation = await GetLocation();
                    }
                    catch (Exception)
                    {
                    }
                    if (currentLocation == null)
                    {
                        stopFacade.ShowError("Error in getting location,Please try again");
                        return;
                    }
                    // Both distances are in kilometres, so the 2 below is a 2 km radius.
                    double distanceFromPreviousStop = CalculateDistance(currentLocation, new Location(stopToReach.Lat, stopToReach.Lon));
                    double distanceFromSelectedStop = CalculateDistance(currentLocation, new Location(stop.Lat, stop.Lon));
                    // Example: 5 km from the previous stop and 4 km from the selected one shows a
                    // message, waits 3 s and navigates to the previous stop; 1.5 km from the
                    // selected stop navigates there; 1 km from the previous and 3 km from the
                    // selected uses the encoded route.
                    if (distanceFromPreviousStop > 2 && distanceFromSelectedStop > 2)
                    {
                        stopFacade.ShowError("Your current location is far away from your starting stop");
                        await Task.Delay(3000);
                        await openMapAppsForNavigation(stopToReach);
                        return;
                    }
                    else if (distanceFromSelectedStop < 2)
                    {
                        stopFacade.ShowError("You are near to selected stop");
                        await Task.Delay(3000);
                        await openMapAppsForNavigation(stop);
                    }
                    else
                    {
                        string location = $"{stop.Lat},{stop.Lon}";
                        // If an app handles this scheme, the encoded route is passed as the
                        // ROUTE_INTENT query value; otherwise the map app opens at the stop.
                        if (await Launcher.CanOpenAsync("com.dratevo.mdtnavigation://"))
                        {
                            await Launcher.OpenAsync(new Uri($"com.dratevo.mdtnavigation://?ROUTE_INTENT={stop.EncodedRoute}"));
                        }
                        else
                        {
                            await openMapAppsForNavigation(stop);
                        }
                    }
                }
                else
                {
                    await openMapAppsForNavigation(stop);
                }
            }
        }

        /// <summary>
        /// Haversine great-circle distance with a 6371 km radius, so the result is in kilometres.
        /// Example: (0,0) to (1,0) gives deltaLat 0.017453 rad, a ≈ 7.615e-5, c ≈ 0.017453 and
        /// about 111.2 km.
        /// </summary>
        public static double CalculateDistance(Location location1, Location location2)
        {
            var deltaLatitude = DegreesToRadians(location2.Latitude - location1.Latitude);
            var deltaLongitude = DegreesToRadians(location2.Longitude - location1.Longitude);
            var a = Math.Sin(deltaLatitude / 2) * Math.Sin(deltaLatitude / 2) +
                    Math.Cos(DegreesToRadians(location1.Latitude)) * Math.Cos(DegreesToRadians(location2.Latitude)) *
                    Math.Sin(deltaLongitude / 2) * Math.Sin(deltaLongitude / 2);
            // The atan2 form gives the central angle for any a between 0 and 1.
            var c = 2f * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return Math.Abs(6371 * c);
        }

        private static double DegreesToRadians(double degrees)
        {
            // E.g. 180 degrees gives π and 90 gives π/2.
            return degrees * Math.PI / 180;
        }
        private async Task openMapAppsForNavigation(Stop stop)
        {
            OpenNavigation(stop.Lat, stop.Lon, stop.Name);
        }

        public void OpenNavigation(double latitude, double longitude, string address)
        {
            // IMapService is resolved from DependencyService on every call, so a platform
            // registration must exist or Get returns null.
            DependencyService.Get<IMapService>().OpenMap(latitude, longitude, address);
        }

        /// <summary>
        /// Checks run in order: on tab "P" the stop comes from the passenger's route,
        /// non-supervisors need HasTripStarted, supervisors need saved status showing a started
        /// trip, then the record is sent. Only "SUCCESS" updates the passenger, and BindPassengers
        /// runs after any answer.
        /// </summary>
        async Task MarkAttendance(PassengerViewModel passenger, AttendanceAction attendanceAction)
        {
            try
            {
                stopFacade.ShowProgressDialog("Loading Attendance...");
                Stop stopToAssign = null;
                if (SelectedTab == "P")
                {
                    if (passenger.Passenger.Routes is not null && passenger.Passenger.Routes.Any())
                    {
                        var passengerRoute = passenger.Passenger.Routes.Where(x => x.RouteInstanceId == selectedRoute.RouteInstanceId).FirstOrDefault();
                        if (passengerRoute is null)
                        {
                            stopFacade.DismissDialog();
                            stopFacade.ShowError("Route is not available");
                            return;
                        }

                        // Route Type 1 uses the passenger's pick stop; other types use the stop
                        // chosen on screen.
                        if (selectedRoute.Type == 1)
                            stopToAssign = selectedRoute.Stops.Where(x => x.StopInstanceId == passengerRoute.PickStopInstanceId).FirstOrDefault();
                        else
                            stopToAssign = SelectedStop?.Stop;

                    }

                    // Only Type 1 routes require a stop here; other types fall through to the
                    // location fallback below.
                    if (stopToAssign == null && selectedRoute.Type == 1)
                    {
                        stopFacade.DismissDialog();
                        stopFacade.ShowError("Stop is not assigned");
                        return;
                    }
                }
                if (!IsSupervisor)
                {
                    // A null passenger returns quietly for non-supervisors; the message shows only
                    // when the trip has not started.
                    if (!HasTripStarted || passenger == null)
                    {
                        stopFacade.DismissDialog();
                        if (!HasTripStarted) stopFacade.ShowError("Trip is not started");
                        return;
                    }
                }
                // Outside tab "P" SelectedStop must be set, or the NullReferenceException is
                // caught below and only the dialog closes.
                var attendanceStop = SelectedTab == "P" ? stopToAssign : SelectedStop.Stop;
                if (attendanceStop == null)
                {
                    // Without a stop, attendance is sent with stop id 0 at the device's current
                    // position.
                    Location location = await GetLocation();
                    attendanceStop = new Stop()
                    {
                        StopInstanceId = 0,
                        ArrivalTime = DateTime.UtcNow,
                        Lat = location.Latitude,
                        Lon = location.Longitude
                    };
                }

                DTOTripStatus oldTripStatus = stopFacade.LoadTripStatus(selectedRoute.RouteInstanceId);
                if (IsSupervisor)
                {
                    if(oldTripStatus == null || !oldTripStatus.HasTripStarted)
                    {
                        stopFacade.DismissDialog();
                        stopFacade.ShowError("Trip is not started");
                        return;
                    }

                }
                string modified = await PutAttendance(passenger.Passenger.PassengerId, attendanceStop, attendanceAction);
                // An empty answer, which PutAttendance returns when no trip status is saved, gets
                // the generic error.
                if (string.IsNullOrEmpty(modified))
                {
                    stopFacade.ShowError("Oops.. Some thing went wrong");
                }
                if (modified == "SUCCESS")
                {
                    passenger.AttendanceAction = (int)attendanceAction;
                    // Only attendance the server accepted is saved locally.
                    stopFacade.SavePassengerAttendance(passenger.Passenger.PassengerId, attendanceStop.StopInstanceId, (int)attendanceAction, selectedRoute.RouteInstanceId);
                }
                // Rebuilds and re-sorts the passenger list whatever the server answered.
                BindPassengers();
                stopFacade.DismissDialog();
            }
            catch (Exception)
            {
                stopFacade.DismissDialog();
            }
        }

        /// <summary>
        /// Sends one record for one passenger with the stop's id and coordinates, the current UTC
        /// time, type "K" and the action as an integer. The trip id comes from the saved status; a
        /// supervisor without saved status gets a fresh random one, 16 Guid bytes in Base64, which
        /// is 24 characters.
        /// </summary>
        private async Task<string> PutAttendance(int passengerID, Stop stop, AttendanceAction attendenceAction)
        {
            DTOTripStatus oldTripStatus = stopFacade.LoadTripStatus(selectedRoute.RouteInstanceId);
            if (!IsSupervisor && oldTripStatus == null)
            {
                stopFacade.ShowError("Trip is not started");
                // The empty string tells MarkAttendance that nothing was sent.
                return "";
            }
            var vehicleGeneratedTripId = oldTripStatus?.VehicleGeneratedTripId ?? Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            var attendance = new AttendanceRequest
            {
                VehicleGeneratedTripId = vehicleGeneratedTripId,
                Attendance = new List<Attendance>
                {
                    new Attendance
                    {
                        VehicleGeneratedTripId = vehicleGeneratedTripId,
                        Id =  passengerID,
                        Type = "K",
                        StopInstanceId = stop.StopInstanceId,
                        Time = Helper.UTCDateToString(DateTime.UtcNow,"yyyy-MM-dd h:mm:ss tt"),
                        Lat = stop.Lat,
                        Lon = stop.Lon,
                        Action = (int)attendenceAction
                    }
                }
            };
            return await stopFacade.PutAttendance(new List<AttendanceRequest>() { attendance });
        }

        /// <summary>
        /// Returns local-time ticks, so selectedTimeSlot must be set. "Now" gives the current time;
        /// otherwise today's date plus TimeItem is parsed, so "07:30 AM" gives today at 07:30.
        /// </summary>
        public long getTicksFromDate()
        {
            long tsTimestamp;
            if (selectedTimeSlot.TimeItem == "Now")
            {
                var newJourneyTime = DateTime.Now;
                tsTimestamp = newJourneyTime.Ticks;
            }
            else {
            
                var newJourneyTime = DateTime.Now;
                var date = newJourneyTime.ToString("yyyy-MM-dd") + " " + selectedTimeSlot.TimeItem;
                // The "hh" format needs a two-digit hour, so "7:30 AM" throws FormatException; the
                // invariant culture reads AM and PM.
                var time =  DateTime.ParseExact(date, "yyyy-MM-dd hh:mm tt", CultureInfo.InvariantCulture);
                tsTimestamp = time.Ticks;

            }
            return tsTimestamp;
        }

        /// <summary>
        /// Takes the vehicle id of the first returned entry; a null or empty result leaves
        /// VehicleId unchanged.
        /// </summary>
        private async Task FindVehicle()
        {
            var latLons = await stopFacade.FindVehicle();
            if (latLons == null || latLons.Count() <= 0)
                return;
            VehicleId = (int)(latLons?.FirstOrDefault().VehicleId);
        }
    }
}
