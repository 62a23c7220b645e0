/*
 * Shows one driver route's stops and passengers, lets the driver start or end the trip, and
 * records each passenger's attendance. OnNavigatedTo takes the route from the navigation
 * parameters, restores its saved trip status, and loads the assigned and all-passenger lists
 * (local database copy first, server otherwise). It then builds the stop and passenger lists and
 * draws the stops on the map. Setting HasTripStarted runs StartAndEndTripCommand, and the three
 * attendance commands go through MarkAttendance and PutAttendance. All steps share selectedRoute
 * and passengers, so the route must be set and passengers loaded before stops are bound.
 */
using Acr.UserDialogs;
using ObreRo.CustomControls;
using ObreRo.Enums;
using ObreRo.Facade;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.UIUtils;
using ObreRo.Utils;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ObreRo.ViewModels
{
    /// <summary>
    /// View model behind the manage-passengers page; the progress dialog shown in the constructor
    /// stays up until OnNavigatedTo or a loader dismisses it.
    /// </summary>
    public class ManagePassangerViewModel : BaseViewModel
    {


        #region Data Members

        /// <summary>
        /// MarkAttendance compares this with "P"; with any other value, including the default "S",
        /// attendance uses SelectedStop.
        /// </summary>
        private string selectedTab = "S";
        DTOOrganizationConfiguration orgConfig;
        readonly Services.IDeviceService deviceService;
        readonly IStopFacade stopFacade;

        readonly IAppContext _appContext;
        /// <summary>
        /// Set through setDelegate; CheckUserLoggedIn calls it without a null check, so setDelegate
        /// must run first.
        /// </summary>
        IManagePassangerDelegate del;
        /// <summary>
        /// Comes from the "route" navigation parameter, and BindStops or BindStopsByOrder may
        /// replace it with the copy saved in the local database.
        /// </summary>
        DriverRoute selectedRoute;
        /// <summary>
        /// Last stop that HideOrShowStopDetail expanded, kept so the next tap on a different stop
        /// can collapse it.
        /// </summary>
        StopViewModel oldStop;
        String vehicleGeneratedTripId;
        /// <summary>
        /// Passengers with a route entry for selectedRoute; BindPassengers and the stop binding
        /// read it, so it must be loaded first.
        /// </summary>
        ObservableCollection<Passenger> passengers;
        /// <summary>
        /// Every passenger returned for the route, from the cache or the server, bound without
        /// attendance by BindAllPassengers.
        /// </summary>
        ObservableCollection<Passenger> AllPassengers;
        string titleLableText;
        bool allowAddStop;
        string buttonTitleText;
        /// <summary>
        /// Both flags are read once from preferences when the view model is created; the start/end
        /// command writes "TripAlreadyInProgress" for later instances.
        /// </summary>
        bool isTripValid = Preferences.Get("HasShiftStarted", false);
        bool isTripInProgress = Preferences.Get("TripAlreadyInProgress", false);

        ObservableCollection<StopViewModel> stopsList;
        ObservableCollection<PassengerViewModel> passengersList;
        ObservableCollection<PassengerViewModel> allPassengersList;
        StopViewModel selectedStop;
        DateTime startTime;
        DateTime endTime;
        bool hasTripStarted;

        #endregion


        #region Commands

        /// <summary>
        /// The getter builds a new command on every access, so each HasTripStarted assignment runs
        /// a fresh instance.
        /// </summary>
        public DelegateCommand StartAndEndTripCommand
        {

            get
            {

                return new DelegateCommand(async () =>
                {


                    try
                    {
                        stopFacade.ShowProgressDialog("Loading Trips...");

                        if (selectedRoute == null) return;

                        // The toggle is compared with the locally saved status, and a request is
                        // sent only when they differ.
                        var savedRoute = stopFacade.LoadTripStatus(selectedRoute.RouteInstanceId);
                        bool savedRouteStatus = savedRoute?.HasTripStarted ?? false;

                        // Example: toggle true and saved false means start; toggle false and saved
                        // true means end; equal values (such as when OnNavigatedTo restores the
                        // saved value) send nothing.
                        if ((!HasTripStarted && !savedRouteStatus) || (HasTripStarted && savedRouteStatus))
                        {
                            stopFacade.DismissDialog();
                            return;
                        }

                        // Throws FeatureNotEnabledException when location is off, which the first
                        // catch handles before any request is built.
                        var GPSLocation = await GetLocation();

                        // Ending reuses the saved trip id so the end matches its start; starting
                        // makes a new id by Base64-encoding the 16 bytes of a random GUID, giving
                        // 24 characters.
                        vehicleGeneratedTripId = savedRouteStatus ? savedRoute?.VehicleGeneratedTripId : Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                        DateTime tripStartDate = DateTime.UtcNow;

                        // When HasTripStarted is false the call is an end: Start carries the saved
                        // start time and End carries now. When it is true the call is a start:
                        // Start carries now and End is null.
                        var tripRequest = new TripRequest()
                        {
                            VehicleGeneratedTripId = vehicleGeneratedTripId,

                            Start = !HasTripStarted ? new Model.Dratabex.Start
                            {
                                RouteInstanceId = selectedRoute.RouteInstanceId,
                                Time = Helper.UTCDateToString(savedRoute.TripStartTime, "yyyy-MM-dd h:mm:ss tt"),
                                Lat = GPSLocation.Latitude,
                                Lon = GPSLocation.Longitude
                            } : new Model.Dratabex.Start
                            {
                                RouteInstanceId = selectedRoute.RouteInstanceId,
                                Time = Helper.UTCDateToString(tripStartDate, "yyyy-MM-dd h:mm:ss tt"),
                                Lat = GPSLocation.Latitude,
                                Lon = GPSLocation.Longitude
                            },
                            End = !HasTripStarted ? new Model.Dratabex.End
                            {
                                Time = Helper.UTCDateToString(DateTime.UtcNow, "yyyy-MM-dd h:mm:ss tt"),
                                Lat = GPSLocation.Latitude,
                                Lon = GPSLocation.Longitude
                            } : null,
                        };

                        tripRequest.Stops = new List<TripStop>();
                        // This throws if the route has no stop list. The general catch below then
                        // shows an error, and no request is sent.
                        foreach (var item in selectedRoute.Stops?.OrderBy(s => s.Order))
                        {
                            // Each stop is copied with its order, arrival time, wait time and
                            // instance id, in ascending Order.
                            tripRequest.Stops.Add(new TripStop()
                            {
                                Name = item.Name,
                                Lat = item.Lat,
                                Lon = item.Lon,
                                ArrivalTime = item.StopArrivalTime,
                                WaitTime = item.WaitTime,
                                Order = item.Order,
                                StopInstanceId = item.StopInstanceId
                            });
                        }

                        // The facade takes a list, so the single request is wrapped in one.
                        List<TripRequest> tripRequests = new List<TripRequest>() { tripRequest };

                        // Only the exact string "SUCCESS" counts as accepted; any other value
                        // takes the else branch.
                        string status = await stopFacade.TripStartEnd(tripRequests);

                        if (status == "SUCCESS")
                        {
                            // The saved status and preferences change only when the server answers
                            // "SUCCESS".
                            stopFacade.SaveTripStatus(selectedRoute.RouteInstanceId, HasTripStarted, tripStartDate, vehicleGeneratedTripId);
                            // Both keys get the new toggle value, so after an end both read false.
                            Preferences.Set("HasTripStarted", HasTripStarted);
                            Preferences.Set("TripAlreadyInProgress", HasTripStarted);
                        }
                        else
                        {
                            // On any other answer nothing was saved, so the toggle goes back to the
                            // saved status.
                            SetProperty(ref hasTripStarted, savedRouteStatus, nameof(HasTripStarted));
                        }
                        stopFacade.DismissDialog();
                    }
                    catch (FeatureNotEnabledException)
                    {
                        stopFacade.DismissDialog();
                        // The toggle is forced off here even if a trip was running, and the
                        // preferences below follow it.
                        stopFacade.ShowError("Please Turn on your Location");
                        // Set without the setter, which would run this command again.
                        SetProperty(ref hasTripStarted, false, nameof(HasTripStarted));
                        Preferences.Set("HasTripStarted", HasTripStarted);
                        Preferences.Set("TripAlreadyInProgress", HasTripStarted);
                    }
                    catch (Exception)
                    {
                        stopFacade.DismissDialog();
                        stopFacade.ShowError("Oops.. Some thing went wrong");
                        // Nothing was sent or saved, so the toggle goes back to the saved status.
                        SetProperty(ref hasTripStarted, stopFacade.LoadTripStatus(selectedRoute.RouteInstanceId)?.HasTripStarted ?? false, nameof(HasTripStarted));
                    }
                });
            }
        }


        /// <summary>
        /// Marks the passenger Present; BindStops, BindPassengers and BindAllPassengers hand it to
        /// each row as TapOnPresent.
        /// </summary>
        public DelegateCommand<PassengerViewModel> TickCommand
        {
            get
            {
                return new DelegateCommand<PassengerViewModel>(async (PassengerViewModel passenger) =>
                {
                    await MarkAttendance(passenger, AttendanceAction.Present);

                });
            }
        }


        /// <summary>
        /// Marks the passenger DropOff; rows get it as TapOnDropOff.
        /// </summary>
        public DelegateCommand<PassengerViewModel> DropOffCommand
        {

            get
            {
                return new DelegateCommand<PassengerViewModel>(async (PassengerViewModel passenger) =>
                {
                    await MarkAttendance(passenger, AttendanceAction.DropOff);
                });
            }
        }



        /// <summary>
        /// Marks the passenger Absent through MarkAttendance; rows get it as TapOnDelete.
        /// </summary>
        public DelegateCommand<PassengerViewModel> DeleteCommand
        {

            get
            {
                return new DelegateCommand<PassengerViewModel>(async (PassengerViewModel passenger) =>
                {
                    await MarkAttendance(passenger, AttendanceAction.Absent);
                });
            }
        }
        #endregion

        /// <summary>
        /// Built once by InitMap in the constructor; ShowOnMap clears and refills its pins and map
        /// elements.
        /// </summary>
        public CustomControls.CustomMap Map
        {
            get;
            private set;
        }

        public string TitleLableText
        {
            get { return titleLableText; }
            set
            {
                SetProperty(ref titleLableText, value);
            }
        }

        public bool AllowAddStop
        {
            get { return allowAddStop; }
            set
            {
                SetProperty(ref allowAddStop, value);
            }
        }

        public string ButtonTitleText
        {
            get { return buttonTitleText; }
            set
            {
                SetProperty(ref buttonTitleText, value);
            }
        }
        /// <summary>
        /// Its value decides where MarkAttendance takes the stop: the passenger's route for "P",
        /// SelectedStop for anything else.
        /// </summary>
        public string SelectedTab
        {
            get { return selectedTab; }
            set
            {
                SetProperty(ref selectedTab, value);
            }
        }

        public ObservableCollection<StopViewModel> StopsList
        {
            get { return stopsList; }
            set
            {
                SetProperty(ref stopsList, value);
            }
        }

        public ObservableCollection<PassengerViewModel> PassengersList
        {
            get { return passengersList; }
            set
            {
                SetProperty(ref passengersList, value);
            }
        }

        public ObservableCollection<PassengerViewModel> AllPassengersList
        {
            get { return allPassengersList; }
            set
            {
                SetProperty(ref allPassengersList, value);
            }
        }

        /// <summary>
        /// Set by HideOrShowStopDetail; when SelectedTab is not "P", MarkAttendance reads its Stop
        /// without a null check.
        /// </summary>
        public StopViewModel SelectedStop
        {
            get { return selectedStop; }
            set
            {
                SetProperty(ref selectedStop, value);
            }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set
            {
                SetProperty(ref startTime, value);
            }
        }

        public DateTime EndTime
        {
            get { return endTime; }
            set
            {
                SetProperty(ref endTime, value);
            }
        }

        /// <summary>
        /// The setter runs StartAndEndTripCommand on every assignment, even when the value does not
        /// change; code inside the command uses SetProperty on the field so it does not start
        /// itself again.
        /// </summary>
        public bool HasTripStarted
        {
            get { return hasTripStarted; }
            set
            {
                SetProperty(ref hasTripStarted, value);
                StartAndEndTripCommand.Execute();
            }
        }

        /// <summary>
        /// Starts from the "HasShiftStarted" preference; OnNavigatedTo sets it false when another
        /// route has a started trip.
        /// </summary>
        public bool IsTripValid
        {
            get { return isTripValid; }
            set
            {
                SetProperty(ref isTripValid, value);
            }
        }

        public bool IsTripInProgress
        {
            get { return isTripInProgress; }
            set
            {
                SetProperty(ref isTripInProgress, value);
            }
        }

        /// <summary>
        /// The collections are created empty so bindings and Clear calls have lists before
        /// OnNavigatedTo loads data; the button and title texts are placeholders that
        /// LoadPassengers replaces.
        /// </summary>
        public ManagePassangerViewModel(IStopFacade stopFacade, INavigationService navigationService, Services.IDeviceService deviceService) : base(navigationService)
        {

            this.stopFacade = stopFacade;
            this.stopFacade.ShowProgressDialog("Loading Stops...");
            InitMap();
            StopsList = new ObservableCollection<StopViewModel>();
            PassengersList = new ObservableCollection<PassengerViewModel>();
            AllPassengersList = new ObservableCollection<PassengerViewModel>();
            // The app context is later used by CheckUserLoggedIn to test the driver session.
            _appContext = AppContextRouter.LoadAppContext(navigationService);

            ButtonTitleText = "Continue";
            TitleLableText = "There are no passenger assigned to the routes, continue to add stops or assigned/de-assigned passengers";
            this.deviceService = deviceService;
        }


        /// <summary>
        /// Filters the given passengers to those with a route entry for selectedRoute, caches that
        /// set under the route id, and rebuilds PassengersList; selectedRoute must already be set.
        /// </summary>
        public async Task setPassengersList(List<Passenger> passengersList)
        {

            var passForRoute = passengersList.Where(x => x.Routes != null && x.Routes.Any(y => y.RouteInstanceId == selectedRoute.RouteInstanceId));
            if (passForRoute == null)
            {
                stopFacade.DismissDialog();
                return;
            }
            passengers = new ObservableCollection<Passenger>(passForRoute);
            SaveAssignedPassengers(passengers, selectedRoute.RouteInstanceId);
            BindPassengers();
        }

        /// <summary>
        /// Stores the page delegate that CheckUserLoggedIn uses to go to login.
        /// </summary>
        public void setDelegate(IManagePassangerDelegate stopPageDelegate)
        {
            del = stopPageDelegate;
        }

        public DriverRoute getSelectedRoute()
        {
            return this.selectedRoute;
        }

        public bool getAddButtonVisibility() { return AllowAddStop; }
        /// <summary>
        /// Keeps at most one stop expanded: tapping the expanded stop collapses it, and tapping
        /// another expands it and collapses the previous one. Example: tap A opens A; tap A again
        /// closes A; tap B opens B and closes A.
        /// </summary>
        public void HideOrShowStopDetail(StopViewModel stop)
        {
            if (stop == null) return;
            SelectedStop = stop;
            // The same stop only flips its visibility, and oldStop stays the same, so a third tap
            // on it opens it again.
            if (oldStop == stop)
            {
                stop.IsVisible = !stop.IsVisible;
                UpdateStop(stop);
                return;
            }
            stop.IsVisible = true;
            UpdateStop(stop);
            if (oldStop != null)
            {
                oldStop.IsVisible = false;
                UpdateStop(oldStop);
            }

            oldStop = stop;
        }

        /// <summary>
        /// async void, so the caller cannot await it and exceptions are not returned to it; a
        /// driver without a valid session is sent to login through the delegate.
        /// </summary>
        public async void CheckUserLoggedIn()
        {

            if (await _appContext.IsDriverLoggedIn())
            {

                Log.Print("User session is valid");
            }
            else
            {

                await del.NavigateToLogin();

            }
        }

        /// <summary>
        /// Order matters: the route and trip status are restored first, then assigned passengers,
        /// all passengers, stop binding and the map. Each step reads state the earlier steps set.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // Without a "route" parameter, as when coming back to the page, the earlier
                // selectedRoute is kept.
                DriverRoute route1 = parameters.GetValue<DriverRoute>("route");
                if (route1 != null)
                {
                    this.selectedRoute = parameters.GetValue<DriverRoute>("route");
                }

                if (selectedRoute == null) return;
                var savedRouteStatus = stopFacade.LoadTripStatus(selectedRoute.RouteInstanceId);

                if (savedRouteStatus != null)
                {
                    // The preference follows the saved status only when one exists; otherwise it
                    // is left unchanged.
                    Preferences.Set("HasTripStarted", savedRouteStatus.HasTripStarted);
                }
                // This assignment runs StartAndEndTripCommand, but the value equals the saved
                // status, so the command returns without sending.
                HasTripStarted = savedRouteStatus?.HasTripStarted ?? false;

                // Any other route with a started trip makes this trip invalid, so only one route
                // at a time counts as running.
                var savedRouteStatusList = stopFacade.LoadAllTripStatus(x => x.RouteInstanceId != selectedRoute.RouteInstanceId && x.HasTripStarted);

                if (savedRouteStatusList != null && savedRouteStatusList.Any())
                {
                    IsTripValid = false;
                }

                Title = selectedRoute.Name;
                StartTime = (selectedRoute.RouteStartTime);
                EndTime = (selectedRoute.RouteEndTime);

                if (selectedRoute != null)
                {
                    // Adding stops is allowed only for a route in training mode.
                    AllowAddStop = selectedRoute.IsTraningMode;
                }
                else
                {
                    AllowAddStop = false;
                }


                // LoadPassengers must finish before BindStops, which reads passengers to attach
                // riders to each stop.
                await LoadPassengers();
                await LoadAllPassengers();
                BindStops();
                // Uses selectedRoute.Stops after BindStops, so the map shows the database copy of
                // the route when one exists.
                await ShowOnMap(selectedRoute.Stops);
                stopFacade.DismissDialog();
            }
            catch (Exception)
            {
                // Any failure during loading only closes the dialog; no message is shown and later
                // steps are skipped.
                stopFacade.DismissDialog();
            }
        }

        /// <summary>
        /// Creates the map with an empty CustomPins list and centres it on one fixed pin. That pin
        /// is passed only to the focus call and is not added to the map.
        /// </summary>
        void InitMap()
        {
            Map = new CustomControls.CustomMap
            {
                IsShowingUser = true,
                MapType = MapType.Street,
                HasZoomEnabled = true,
                HasScrollEnabled = true,
                CustomPins = new List<CustomControls.CustomPin>()
            };
            List<CustomControls.CustomPin> pins = new List<CustomControls.CustomPin>();
            CustomControls.CustomPin pin = new CustomControls.CustomPin();
            pin.Name = "Doha";
            pin.Label = "Doha";
            pin.Type = PinType.Place;
            pin.PinType = CustomControls.CustomPin.PinTypes.STOP;
            pin.IsSelected = false;
            pin.Position = new Position(25.2854, 51.5310);
            pins.Add(pin);
            Utils.MapUtil.FocusWithRespectToPins(Map, pins, 1);
        }

        /// <summary>
        /// Clears all pins and map elements, then adds one clickable pin and one polyline for each
        /// stop in list order, and zooms to fit all stop pins.
        /// </summary>
        async Task ShowOnMap(List<Stop> selectedRouteStops)
        {
            CustomControls.CustomPin pin;

            List<CustomControls.CustomPin> pins = new List<CustomControls.CustomPin>();
            List<string> encodedRoutesList = new List<string>();
            List<Position> stopLocations = new List<Position>();

            // MapElements holds the drawn polylines, so clearing it removes lines left from an
            // earlier call.
            Map.Pins.Clear();
            Map.CustomPins.Clear();
            Map.MapElements.Clear();

            foreach (var stop in selectedRouteStops)
            {
                pin = Utils.MapUtil.GetStopPin(stop);
                pin.PinType = CustomControls.CustomPin.PinTypes.STOP;
                pin.Name = stop.Name;
                pin.Label = stop.Name;
                pins.Add(pin);
                // The click handler finds the stop by pin name, so pins keep the stop name as
                // Name.
                pin.MarkerClicked += Map_PinClicked;
                Map.Pins.Add(pin);
                Map.CustomPins.Add(pin);
                encodedRoutesList.Add(stop.EncodedRoute);
                stopLocations.Add(pin.Position);
                Utils.MapUtil.DrawPolyLine(Map, stop);
            }

            Utils.MapUtil.FocusWithRespectToPins(Map, pins, 1);
        }

        /// <summary>
        /// Finds the stop row whose Stop.Name equals the tapped pin's Name; with duplicate names
        /// the first row wins, and no match passes null, which HideOrShowStopDetail ignores.
        /// </summary>
        async void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            CustomControls.CustomPin customPin = (CustomControls.CustomPin)sender;
            StopViewModel stopViewModelToBeExpanded = StopsList.Where(x => x.Stop.Name == customPin?.Name).FirstOrDefault();

            HideOrShowStopDetail(stopViewModelToBeExpanded);
        }

        /// <summary>
        /// Removing the item and inserting it again at the same index raises collection-change
        /// events so the list redraws it. Stops not in StopsList (index -1) are ignored.
        /// </summary>
        void UpdateStop(StopViewModel stop)
        {
            int index = StopsList.IndexOf(stop);
            if (index != -1)
            {
                StopsList.Remove(stop);
                StopsList.Insert(index, stop);
            }
        }

        /// <summary>
        /// Rebuilds StopsList in ascending Order, pairing each stop with the passengers whose route
        /// entries name it as the pick stop, and loads each passenger's saved attendance for that
        /// stop.
        /// </summary>
        public void BindStops()
        {
            StopsList?.Clear();

            //Need to update selected route from local database. It may have unsaved data from the Stop page details.

            var dbSelectedRoute = getUpdatedDBStops();
            // The database copy replaces selectedRoute only when one is found; otherwise the route
            // from navigation stays.
            if (dbSelectedRoute != null)
            {
                this.selectedRoute = dbSelectedRoute;
            }

            if (this.selectedRoute != null)
            {


                foreach (var stop in selectedRoute?.Stops?.OrderBy(s => s.Order))
                {
                    // A passenger matches if any of their route entries has this stop's instance
                    // id as PickStopInstanceId; passengers must be non-null here.
                    var passForStop = passengers
                      .Where(x => x.Routes?.Count(y => y.PickStopInstanceId == stop.StopInstanceId) > 0)
                      ?.ToList();

                    //Binded with passengerforStop
                    var obsPassengerVMs = new ObservableCollection<PassengerViewModel>();
                    foreach (var item in passForStop)
                    {
                        obsPassengerVMs.Add(new PassengerViewModel
                        {
                            IsVisible = false,
                            AttendanceAction = stopFacade.LoadPassengersAttendance(item.PassengerId, stop.StopInstanceId),
                            Passenger = item,
                            TapOnPresent = TickCommand,
                            TapOnDropOff = DropOffCommand,
                            TapOnDelete = DeleteCommand,
                        });
                    }

                    StopsList?.Add(
                        new StopViewModel
                        {
                            IsVisible = false,
                            Stop = stop,
                            Passengers = obsPassengerVMs
                        }
                    );
                }
            }
        }
        /// <summary>
        /// Builds StopsList with the same steps as BindStops: refresh the route from the database,
        /// then one row per stop in ascending Order with its pick-up passengers.
        /// </summary>
        public void BindStopsByOrder()
        {
            StopsList?.Clear();

            //Need to update selected route from local database. It may have unsaved data from the Stop page details.

            var dbSelectedRoute = getUpdatedDBStops();
            if (dbSelectedRoute != null)
            {
                this.selectedRoute = dbSelectedRoute;
            }

            if (this.selectedRoute != null)
            {


                foreach (var stop in selectedRoute?.Stops?.OrderBy(s => s.Order))
                {
                    var passForStop = passengers
                      .Where(x => x.Routes?.Count(y => y.PickStopInstanceId == stop.StopInstanceId) > 0)
                      ?.ToList();

                    //Binded with passengerforStop
                    var obsPassengerVMs = new ObservableCollection<PassengerViewModel>();
                    foreach (var item in passForStop)
                    {
                        obsPassengerVMs.Add(new PassengerViewModel
                        {
                            IsVisible = false,
                            AttendanceAction = stopFacade.LoadPassengersAttendance(item.PassengerId, stop.StopInstanceId),
                            Passenger = item,
                            TapOnPresent = TickCommand,
                            TapOnDropOff = DropOffCommand,
                            TapOnDelete = DeleteCommand,
                        });
                    }

                    StopsList?.Add(
                        new StopViewModel
                        {
                            IsVisible = false,
                            Stop = stop,
                            Passengers = obsPassengerVMs
                        }
                    );
                }
            }
        }


        /// <summary>
        /// Returns the assigned passengers whose PassengerId equals the argument; Where never
        /// returns null, so no match gives an empty list.
        /// </summary>
        public List<Passenger> getPassenderByRouteID(int PassengerId)
        {
            var pass = passengers.Where(x => x.PassengerId == PassengerId);
            return pass == null ? null : pass.ToList();
        }

        /// <summary>
        /// Looks up the saved route with the same RouteInstanceId; the loop does not stop early, so
        /// the last match wins. Returns null when nothing matches, when nothing is saved, or when
        /// selectedRoute is null.
        /// </summary>
        public DriverRoute getUpdatedDBStops()
        {
            DriverRoute dbSelectedRoute = null;
            if (selectedRoute != null)
            {
                HomeFacade homefacade = new HomeFacade();
                ObservableCollection<HomeViewModel> savedRoute = homefacade.LoadSavedRoutes();
                if (savedRoute != null)
                {
                    for (int i = 0; i < savedRoute.Count; i++)
                    {
                        if (savedRoute[i].DriverRoute.RouteInstanceId == selectedRoute.RouteInstanceId)
                        {
                            dbSelectedRoute = savedRoute[i].DriverRoute;
                        }
                    }
                }
            }
            else
            {
                dbSelectedRoute = selectedRoute;
            }
            return dbSelectedRoute;
        }

        /// <summary>
        /// Uses the cached list if it was synced today; otherwise fetches passengers for the route
        /// from the server and caches them. An empty result leaves AllPassengersList as it was.
        /// </summary>
        public async Task LoadAllPassengers()
        {
            stopFacade.ShowProgressDialog("Loading Passengers...");

            var passModels = new ObservableCollection<Passenger>();

            var restFromDB = LoadAllPassengersFromDB();
            // Null means no table, no row, or a row synced before today.
            if (restFromDB == null)
            {
                passModels = new ObservableCollection<Passenger>(await stopFacade.GetAllPassengerData(selectedRoute.RouteInstanceId));
                SaveAllPassengers(passModels);
            }
            else
            {
                passModels = new ObservableCollection<Passenger>(restFromDB);
            }


            if (passModels.Count == 0)
            {
                AllPassengers = new ObservableCollection<Passenger>();
                stopFacade.DismissDialog();
                return;
            }

            AllPassengers = new ObservableCollection<Passenger>(passModels);
            BindAllPassengers();
            stopFacade.DismissDialog();
        }

        /// <summary>
        /// Loads the route's assigned passengers from today's cache or from the server, then keeps
        /// those with a route entry for selectedRoute and binds them. The title text tells the
        /// driver whether any are assigned.
        /// </summary>
        public async Task LoadPassengers()
        {
            stopFacade.ShowProgressDialog("Loading Passengers...");

            var passModels = new ObservableCollection<Passenger>();

            var restFromDB = LoadAssignedPassengersFromDB(selectedRoute.RouteInstanceId);
            if (restFromDB == null)
            {
                // The server list is cached unfiltered under this route id; the route filter below
                // runs on every load, whether the list came from the server or the cache.
                passModels = new ObservableCollection<Passenger>(await stopFacade.GetPassengerRoute());
                SaveAssignedPassengers(passModels, selectedRoute.RouteInstanceId);
            }
            else
            {
                passModels = new ObservableCollection<Passenger>(restFromDB);
            }


            // Even with no passengers, passengers is set to an empty collection so later stop
            // binding can loop over it.
            if (passModels.Count == 0)
            {
                this.passengers = new ObservableCollection<Passenger>();
                ButtonTitleText = "Continue";
                TitleLableText = "There are no passengers assigned to the routes, continue to add stops or assigned/de-assigned passengers";
                stopFacade.DismissDialog();
                return;
            }
            var passForRoutelist = passModels.Where(x => x.Routes != null &&
                                                     x.Routes.Any(y => y.RouteInstanceId == selectedRoute.RouteInstanceId));
            if (passForRoutelist == null)
            {
                stopFacade.DismissDialog();
                ButtonTitleText = "Continue";
                TitleLableText = "There are no passenger assigned to the routes, continue to add stops or assigned/de-assigned passengers";
                return;
            }
            ButtonTitleText = "Continue";
            TitleLableText = "You can manage assigned passengers to the routes, continue to add stops or assigned/de-assigned passengers";
            this.passengers = new ObservableCollection<Passenger>(passForRoutelist);
            BindPassengers();
            stopFacade.DismissDialog();
        }

        /// <summary>
        /// Rebuilds PassengersList, taking each passenger's attendance at their pick stop on this
        /// route; without a route entry the value stays 0, and without a matching stop the lookup
        /// uses stop id 0.
        /// </summary>
        public void BindPassengers()
        {
            PassengersList?.Clear();
            foreach (var passenger in passengers)
            {
                var passengerRoute = passenger?.Routes?.FirstOrDefault(x => x.RouteInstanceId == selectedRoute.RouteInstanceId);
                int passengerAttendance = 0;
                if (passengerRoute != null)
                {
                    var stop = selectedRoute.Stops.FirstOrDefault(x => x.StopInstanceId == passengerRoute.PickStopInstanceId);
                    passengerAttendance = stopFacade.LoadPassengersAttendance(passenger.PassengerId, stop != null ? stop.StopInstanceId : 0);
                }
                PassengersList.Add(
                    new PassengerViewModel
                    {
                        IsVisible = false,
                        AttendanceAction = passengerAttendance,
                        Passenger = passenger,
                        TapOnPresent = TickCommand,
                        TapOnDropOff = DropOffCommand,
                        TapOnDelete = DeleteCommand,
                    }
                );


            }
            // Assigning a new sorted collection raises a property change; ascending order puts
            // lower attendance values first, so values 2, 0, 1 become 0, 1, 2.
            PassengersList = new ObservableCollection<PassengerViewModel>(PassengersList?.OrderBy(x => x.AttendanceAction));

        }

        /// <summary>
        /// Rebuilds AllPassengersList with attendance 0 for every passenger and no stored lookup.
        /// </summary>
        public void BindAllPassengers()
        {
            AllPassengersList?.Clear();
            foreach (var passenger in AllPassengers)
            {

                var passengerAttendance = 0;
                AllPassengersList.Add(
                    new PassengerViewModel
                    {
                        IsVisible = false,
                        AttendanceAction = passengerAttendance,
                        Passenger = passenger,
                        TapOnPresent = TickCommand,
                        TapOnDropOff = DropOffCommand,
                        TapOnDelete = DeleteCommand,
                    }
                );


            }


        }


        /// <summary>
        /// Adds a "Current" pin at the device position. A coordinate that is exactly 0 is replaced
        /// by a fixed fallback, and location errors are only logged.
        /// </summary>
        async Task MoveToCurrentLocation()
        {
            //Current pin
            try
            {
                var location = await Geolocation.GetLocationAsync();
                location.Accuracy = 100;
                CustomControls.CustomPin currentPin = new CustomControls.CustomPin();
                currentPin.Name = "Current";
                currentPin.Label = "Current";
                currentPin.Type = PinType.Place;
                currentPin.PinType = CustomControls.CustomPin.PinTypes.CURRENT;
                currentPin.IsSelected = false;

                currentPin.Position = new Position((location.Latitude == 0) ? 25.194199500150262 : location.Latitude, (location.Longitude == 0) ? 51.47576451301575 : location.Longitude);

                Map.Pins.Add(currentPin);
                Map.CustomPins.Add(currentPin);
            }
            catch (FeatureNotEnabledException)
            {
                Log.Print("Location Disabled Please enable location services to get your current location.");
            }
            catch (Exception ex)
            {
                Log.Print("Error Unable to get location: " + ex.Message);
            }
        }


        /// <summary>
        /// Requests a high-accuracy fix with a 10-second timeout on the main thread and passes the
        /// result or exception back through a TaskCompletionSource, so callers see
        /// FeatureNotEnabledException and other errors.
        /// </summary>
        private static Task<Location> GetLocation()
        {
            var request = new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(10));
            var locationTaskCompletionSource = new TaskCompletionSource<Location>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    locationTaskCompletionSource.SetResult(await Geolocation.GetLocationAsync(request));
                }
                catch (Exception ex)
                {
                    locationTaskCompletionSource.SetException(ex);
                }
            });
            return locationTaskCompletionSource.Task;
        }

        /// <summary>
        /// Chooses the stop, checks that the trip is running, sends the attendance, and on success
        /// stores it and re-sorts the passenger list. Every early exit closes the dialog and most
        /// show an error.
        /// </summary>
        async Task MarkAttendance(PassengerViewModel passenger, AttendanceAction attendanceAction)
        {
            try
            {
                stopFacade.ShowProgressDialog("Loading Attendance...");

                Stop selectedStop = null;

                // On tab "P" the stop comes from the passenger's own route entry for this route; a
                // passenger with no route entries leaves the stop null.
                if (selectedTab == "P")
                {
                    if (passenger.Passenger.Routes != null && passenger.Passenger.Routes.Any())
                    {
                        var passengerRoute = passenger.Passenger.Routes.FirstOrDefault(x => x.RouteInstanceId == selectedRoute.RouteInstanceId);
                        if (passengerRoute == null)
                        {
                            stopFacade.DismissDialog();
                            stopFacade.ShowError("Route is not available");
                            return;
                        }

                        // For route Type 1 the stop is the passenger's pick stop, and a missing
                        // one stops the call with "Stop is not assigned"; for other types the
                        // expanded SelectedStop is used and may be null.
                        if (selectedRoute.Type == 1)
                        {
                            selectedStop = selectedRoute.Stops.FirstOrDefault(x => x.StopInstanceId == passengerRoute.PickStopInstanceId);
                        }
                        else
                        {
                            selectedStop = SelectedStop?.Stop;
                        }
                    }

                    if (selectedStop == null && selectedRoute.Type == 1)
                    {
                        stopFacade.DismissDialog();
                        stopFacade.ShowError("Stop is not assigned");
                        return;
                    }

                }

                // A non-supervisor needs the toggle on; a null passenger returns without any
                // message.
                if (!IsSupervisor)
                {
                    if (!HasTripStarted || passenger == null)
                    {
                        stopFacade.DismissDialog();
                        if (!HasTripStarted)
                        {
                            stopFacade.ShowError("Trip is not started");
                        }
                        return;
                    }
                }
                // On any tab other than "P" the stop is SelectedStop.Stop, which throws if no stop
                // has been selected; the catch then only closes the dialog.
                selectedStop = (selectedTab == "P") ? selectedStop : SelectedStop.Stop;
                if (selectedStop == null)
                {
                    // With no stop, attendance is recorded against stop id 0 at the current GPS
                    // position and time.
                    var location = await GetLocation();
                    selectedStop = new Stop
                    {
                        StopInstanceId = 0,
                        ArrivalTime = DateTime.UtcNow,
                        Lat = location.Latitude,
                        Lon = location.Longitude
                    };
                }
                // Supervisors are checked against the saved trip status rather than the toggle.
                var savedRouteStatus = stopFacade.LoadTripStatus(selectedRoute.RouteInstanceId);
                if (IsSupervisor)
                {
                    if (savedRouteStatus == null || !savedRouteStatus.HasTripStarted)
                    {
                        stopFacade.DismissDialog();
                        stopFacade.ShowError("Trip is not started");
                        return;
                    }
                }
                var result = await PutAttendance(passenger.Passenger.PassengerId, selectedStop, attendanceAction);
                // An empty result, which PutAttendance also returns when it refuses, shows a
                // generic error; a non-empty answer other than "SUCCESS" shows nothing and changes
                // nothing.
                if (String.IsNullOrEmpty(result))
                {
                    stopFacade.ShowError("Oops.. Some thing went wrong");
                }
                // The row's new value and the local record change only after the server accepts
                // it.
                if (result == "SUCCESS")
                {
                    passenger.AttendanceAction = (int)attendanceAction;
                    // Only attendance the server accepted is saved locally.
                    stopFacade.SavePassengerAttendance(passenger.Passenger.PassengerId, selectedStop.StopInstanceId, (int)attendanceAction, selectedRoute.RouteInstanceId);
                }
                // Re-sorting by attendance moves the updated passenger to its new position.
                this.PassengersList = new ObservableCollection<PassengerViewModel>(PassengersList.OrderBy(x => x.AttendanceAction));
            }
            catch (Exception)
            {
                stopFacade.DismissDialog();
            }
            stopFacade.DismissDialog();
        }

        /// <summary>
        /// Sends one attendance record stamped with the current UTC time and the stop's
        /// coordinates. Without a saved trip status, a non-supervisor gets an error and an empty
        /// string, and a supervisor gets a new random trip id.
        /// </summary>
        async Task<string> PutAttendance(int passengerID, Stop stop, AttendanceAction attendenceAction)
        {

            var savedRouteStatus = stopFacade.LoadTripStatus(selectedRoute.RouteInstanceId);
            if (!IsSupervisor && savedRouteStatus == null)
            {
                stopFacade.ShowError("Trip is not started");
                return "";
            }
            // Reusing the saved trip id ties the attendance to the trip that the start request
            // opened.
            string vehicleGeneratedTripId = savedRouteStatus?.VehicleGeneratedTripId ?? Convert.ToBase64String(Guid.NewGuid().ToByteArray());

            AttendanceRequest attendanceRequest = new AttendanceRequest
            {
                VehicleGeneratedTripId = vehicleGeneratedTripId,
                Attendance = new List<Model.Dratabex.Attendance>()
                {
                    new Model.Dratabex.Attendance
                    {
                        // The trip id appears both on the request and inside the attendance
                        // record.
                        VehicleGeneratedTripId = vehicleGeneratedTripId,
                        Id=passengerID,
                        Type="K",
                        StopInstanceId=stop.StopInstanceId,
                        Time=Helper.UTCDateToString(DateTime.UtcNow, "yyyy-MM-dd h:mm:ss tt"),
                        Lat=stop.Lat,
                        Lon=stop.Lon,
                        Action=(int)attendenceAction
                    }
                }
            };

            return await stopFacade.PutAttendance(new List<AttendanceRequest>() { attendanceRequest }); ;

        }

        /// <summary>
        /// Stores all passengers as one JSON row stamped with the local time, creating the table if
        /// needed and deleting the row FirstOrDefault returns before inserting the new one.
        /// </summary>
        public void SaveAllPassengers(ObservableCollection<Passenger> passengersModels)
        {
            if (!DbManager.Instance.TableExists<DTOAllPassengersViewModel>())
            {
                DbManager.Instance.CreateTable<DTOAllPassengersViewModel>();
            }
            if (DbManager.Instance.TableExists<DTOAllPassengersViewModel>())
            {
                DTOAllPassengersViewModel rest = new DTOAllPassengersViewModel();
                rest.syncDate = DateTime.Now;
                rest.AllPassengers = JsonConvert.SerializeObject(passengersModels);


                var v = DbManager.Instance.FirstOrDefault<DTOAllPassengersViewModel>(null);
                if (v != null)
                {
                    DbManager.Instance.Delete<DTOAllPassengersViewModel>(v);
                }
                DbManager.Instance.Insert<DTOAllPassengersViewModel>(rest);
            }
        }

        /// <summary>
        /// Returns the cached list only if its sync date is today in local time. Example: saved at
        /// 23:59 and read at 00:01 the next day returns null, so the caller fetches again.
        /// </summary>
        public ObservableCollection<Passenger> LoadAllPassengersFromDB()
        {
            if (DbManager.Instance.TableExists<DTOAllPassengersViewModel>())
            {
                var passengers = DbManager.Instance.FirstOrDefault<DTOAllPassengersViewModel>(null);
                if (passengers != null && passengers.syncDate.Date < DateTime.Now.Date)
                {
                    return null;
                }
                if (passengers != null)
                {
                    var rest = JsonConvert.DeserializeObject<ObservableCollection<Passenger>>(passengers.AllPassengers);
                    return passengers == null ? null : rest;
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the route's assigned passengers as JSON with its route id and local sync time,
        /// deleting the row FirstOrDefault with a null filter returns before inserting.
        /// </summary>
        public void SaveAssignedPassengers(ObservableCollection<Passenger> passengersModels, int routeInstaceId)
        {
            if (!DbManager.Instance.TableExists<DTOAssignedPassengersViewModel>())
            {
                DbManager.Instance.CreateTable<DTOAssignedPassengersViewModel>();
            }
            if (DbManager.Instance.TableExists<DTOAssignedPassengersViewModel>())
            {
                DTOAssignedPassengersViewModel rest = new DTOAssignedPassengersViewModel();
                rest.syncDate = DateTime.Now;
                rest.RouteInstanceId = routeInstaceId;
                rest.AssignedPassengers = JsonConvert.SerializeObject(passengersModels);


                var v = DbManager.Instance.FirstOrDefault<DTOAssignedPassengersViewModel>(null);
                if (v != null)
                {
                    DbManager.Instance.Delete<DTOAssignedPassengersViewModel>(v);
                }
                DbManager.Instance.Insert<DTOAssignedPassengersViewModel>(rest);
            }
        }

        /// <summary>
        /// Reads the row for this route id and applies the same same-day rule as
        /// LoadAllPassengersFromDB; null sends the caller to the server.
        /// </summary>
        public ObservableCollection<Passenger> LoadAssignedPassengersFromDB(int routeInstaceId)
        {
            if (DbManager.Instance.TableExists<DTOAssignedPassengersViewModel>())
            {
                var assignpassengers = DbManager.Instance.FirstOrDefault<DTOAssignedPassengersViewModel>(x => x.RouteInstanceId == routeInstaceId);
                if (assignpassengers != null && assignpassengers.syncDate.Date < DateTime.Now.Date)
                {
                    return null;
                }
                if (assignpassengers != null)
                {
                    var rest = JsonConvert.DeserializeObject<ObservableCollection<Passenger>>(assignpassengers.AssignedPassengers);
                    return assignpassengers == null ? null : rest;
                }
            }
            return null;
        }
    }
}
