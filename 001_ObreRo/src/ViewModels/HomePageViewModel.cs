/*
 * Drives the home screen. It finds the assigned vehicle, loads the organization configuration,
 * checks the server for an active shift, and builds the sorted list of assigned routes. It also
 * starts and ends shifts. Shift and trip state is kept in Preferences keys ("HasShiftStarted",
 * "StartTime", "HasTripStarted", "TripAlreadyInProgress"), which the shift command, BindData and
 * the route loader read back. Order matters: FindVehicle must run before the shift calls, because
 * they use VehicleId and VehicleTrackPoint. LoadConfigration should run before the routes are
 * built, so that each route gets its training-mode flag. The constructor starts RefreshPage, and
 * push notifications re-run the same load sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ObreRo.CustomControls;
using ObreRo.Facade;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.UIUtils;
using ObreRo.Utils;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ObreRo.ViewModels
{
    public class HomePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Set once in the constructor; every dialog, server call and local-storage operation goes
        /// through it.
        /// </summary>
        private IHomeFacade homeFacade;

        public DateTime Today { get; set; } = DateTime.Now;
        /// <summary>
        /// Starts as a single space and is replaced by FindVehicle; LoadAssignedRoutes copies the
        /// current value into each route row.
        /// </summary>
        private String fleetNo = " ";

        /// <summary>
        /// These initializers read persisted Preferences, so shift state survives a restart;
        /// StartTime falls back to the current UTC time when nothing is stored.
        /// </summary>
        private bool hasShiftStarted = Preferences.Get("HasShiftStarted", false);
        private DateTime startDateTime = Preferences.Get("StartTime", DateTime.UtcNow);
        private string shiftStartDateTime;
        public bool isStartedShiftApiCall = false;

        /// <summary>
        /// Toggles the shift: it starts one when HasShiftStarted is false and ends one otherwise.
        /// Local state flips only after the server accepts the request, and the server is then
        /// queried again to confirm. A new command object is built on each read of the property.
        /// </summary>
        public DelegateCommand StartShiftCommand => new DelegateCommand(async () =>
        {
            try
            {
                // start shift.
                if (VehicleTrackPoint == null)
                {
                    homeFacade.ShowError("Vehicle is not assigned");
                    return;
                }

                var isTripStarted = Preferences.Get("HasTripStarted", false);

                // A shift cannot be ended while a trip is running; "HasTripStarted" is written by
                // checkIfTriptIsInProgress from the loaded routes.
                if (HasShiftStarted && isTripStarted)
                {
                    homeFacade.ShowError("Please end the on going trip first");
                    return;
                }


                // StartEndShift must have been supplied through setStartEndButton before this
                // command runs; it is disabled so the request cannot be sent twice.
                StartEndShift.IsEnabled = false;


                homeFacade.ShowProgressDialog(HasShiftStarted ? "Ending Shifts..." : "Starting Shifts...");

                await Task.Delay(1000);

                // When starting, the new start time is saved before the request is built, so the
                // read of "StartTime" below returns this same value.
                if (!HasShiftStarted)
                {
                    StartDateTime = DateTime.UtcNow;
                    Preferences.Set("StartTime", StartDateTime);
                    Preferences.Set("StartDate", StartDateTime);
                    StartDateLocalTime = StartDateTime.ToLocalTime();
                    shiftStartDateTime = Helper.UTCDateToString(DateTime.UtcNow, "yyyy-MM-dd h:mm:ss tt");
                }

                // An empty endTime marks a start request; a formatted time marks an end request.
                var endTime = "";
                if (HasShiftStarted)
                    endTime = Helper.UTCDateToString(DateTime.UtcNow, "yyyy-MM-dd h:mm:ss tt");

                var driverId = DbManager.Instance.FirstOrDefault<DratabexDriver>().Id;

                var vehicleId = VehicleId;
                // Fallback start value: now for a start, or now minus 10 seconds for an end (for
                // example 12:00:00 UTC becomes 11:59:50). It is used only if no "StartTime" is
                // stored.
                var start = (endTime == "") ? DateTime.UtcNow : DateTime.UtcNow.AddSeconds(-10);
                try
                {
                    start = Preferences.Get("StartTime", start);
                }
                catch (Exception Exception)
                {
                    start = (endTime == "") ? DateTime.UtcNow : DateTime.UtcNow.AddSeconds(-10);
                }
                var startTime = Helper.UTCDateToString(start,  "yyyy-MM-dd h:mm:ss tt");
                var body = new ShiftRequest
                {
                    DriverId = driverId,
                    VehicleId = vehicleId,
                    StartDateTime = startTime,
                    EndDateTime = endTime
                };
                // A null, empty or "INVALID" response counts as failure: shift state is left
                // unchanged and the button is re-enabled.
                var response = await homeFacade.StartEndShift(body);
                
                isStartedShiftApiCall = false;
                if (string.IsNullOrEmpty(response) || response == "INVALID")
                {
                     homeFacade.DismissDialog();
                    StartEndShift.IsEnabled = true;
                    return;
                }


                // The three shift keys are kept in step; "HasValidShift" is stored as the string
                // "True" or "False" rather than a bool.
                HasShiftStarted = !HasShiftStarted;
                Preferences.Set("HasShiftStarted", HasShiftStarted);
                Preferences.Set("HasValidShift", HasShiftStarted == true ? "True" : "False");
                Preferences.Set("IsShiftInProgress", HasShiftStarted);
                if (!HasShiftStarted)
                {
                    // Ending a shift clears the shift and trip keys and the local attendance and
                    // storage data, then forces a fresh route download (isNewAssigned true)
                    // instead of using the cache.
                    ClearAllPreferences();
                    homeFacade.clearAllAttendenceDate();
                    homeFacade.ClearAllLocalStorageData();
                    await LoadAssignedRoutes(true); // when the driver ends shift
                }

                // Re-reads the shift from the server, which can override the toggle above if the
                // server disagrees.
                await GetActiveShiftCommand();

                homeFacade.DismissDialog();
                StartEndShift.IsEnabled = true;
            }
            catch (Exception exception)
            {
                homeFacade.ShowError(exception.Message);
                homeFacade.DismissDialog();
                StartEndShift.IsEnabled = true;

            }
        });


        /// <summary>
        /// Queries the server for an active shift on VehicleId; VehicleId is 0 until FindVehicle
        /// has found a vehicle. A non-null D in the result means a shift is open: its start time is
        /// stored under both "StartDate" and "StartTime", and BindData reloads the bound properties
        /// from them. Otherwise the shift keys are cleared to false. The error callback and any
        /// exception are ignored, so stored state stays as it was when the call fails.
        /// </summary>
        public async Task GetActiveShiftCommand()
        {
            try
            {
                await DratabexApi.GetActiveShift(VehicleId, activeShifts =>
                {
                    if (activeShifts != null && activeShifts.Result.Value.D != null)
                    {
                        HasShiftStarted = true;
                        Preferences.Set("HasShiftStarted", HasShiftStarted);
                        Preferences.Set("HasValidShift", "True");
                        Preferences.Set("IsShiftInProgress", HasShiftStarted);
                        var shiftStartTime = activeShifts.Result.Value.D.StartDateTime;
                        Preferences.Set("StartDate", shiftStartTime);
                        Preferences.Set("StartTime", shiftStartTime);
                        BindData();
                    }
                    else
                    {
                        HasShiftStarted = false;
                        Preferences.Set("HasShiftStarted", HasShiftStarted);
                        Preferences.Set("HasValidShift", "False");
                        Preferences.Set("IsShiftInProgress", HasShiftStarted);
                    }
                    return Task.CompletedTask;
                }, (title, message) =>
                {
                    return Task.CompletedTask;
                });
            }
            catch (Exception e)
            {
               
            }
        }

        /// <summary>
        /// Filled by LoadConfigration; while it is null, every route gets training mode false.
        /// </summary>
        private List<OrganizationConfiguration> orgConfigration;

        public DelegateCommand<object> RouteTapCommand => new DelegateCommand<object>((route) =>
        {
        });

        /// <summary>
        /// Uses the saved routes when there are any, and downloads them only when the cache is
        /// empty; on failure only the progress dialog is closed.
        /// </summary>
        public DelegateCommand LoadRoutesCommand => new DelegateCommand(async () =>
        {
            try
            {
                await LoadAssignedRoutes();
            }
            catch (Exception e)
            {
                 homeFacade.DismissDialog();
            }
            

        });

        /// <summary>
        /// Fuel type "4" opens AddFuelPage; any other value goes to the list page with the type as
        /// a query parameter, for example "2" gives "FuelListPage?fuelType=2".
        /// </summary>
        public DelegateCommand<string> NavigateToFuelCommand => new DelegateCommand<string>(async (fuelType) =>
        {
            try
            {
                if (fuelType == "4")
                {
                    await NavigationService.NavigateAsync("AddFuelPage");
                }
                else
                {
                    
                    await NavigationService.NavigateAsync("FuelListPage?fuelType=" + fuelType);
                }
            }
            catch (Exception e)
            {
            }
        });

        /// <summary>
        /// Created once by InitMap in the constructor; ShowOnMap later replaces its pins.
        /// </summary>
        public CustomMap Map
        {
            get;
            private set;
        }


        private ObservableCollection<HomeViewModel> driverRoutes;
        public ObservableCollection<HomeViewModel> DriverRoutes
        {
            get => driverRoutes;
            set { SetProperty(ref driverRoutes, value); }
        }

        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set { SetProperty(ref isRefreshing, value); }
        }


        /// <summary>
        /// PullToRefresh handles its own errors, so the dialog is always dismissed and the tab key
        /// restored afterwards, even when the refresh was skipped because one was already running.
        /// </summary>
        public DelegateCommand RefreshCommand => new DelegateCommand(async () =>
        {
            Preferences.Set("SelectedTabBar", 0); // condition for background update scenario
            await PullToRefresh();
            homeFacade.DismissDialog();
            Preferences.Set("SelectedTabBar", 1); // condition for background update scenario
        });
        
        /// <summary>
        /// Full page load in dependency order: vehicle, configuration, active shift, then route
        /// data. LoadHomeData looks up the vehicle once more itself.
        /// </summary>
        public DelegateCommand RefreshPage => new DelegateCommand(async () =>
        {
            Preferences.Set("SelectedTabBar", 0); // condition for background update scenario
            homeFacade.ShowProgressDialog("Loading Routes...");
            await FindVehicle();
            await LoadConfigration();
            await GetActiveShiftCommand();
            homeFacade.ShowProgressDialog("Loading Routes...");
            await LoadHomeData();
            homeFacade.DismissDialog();
            Preferences.Set("SelectedTabBar", 1); // condition for background update scenario
        });

        /// <summary>
        /// Each handler is unsubscribed before it is subscribed, so this instance does not register
        /// the same handler twice.
        /// </summary>
        public HomePageViewModel(INavigationService navigationService, IHomeFacade homeFacade) : base(navigationService)
        {
            this.homeFacade = homeFacade;
            InitMap();
            MessagingCenter.Unsubscribe<App, string>(this, "NotificationReceived");
            MessagingCenter.Subscribe<App, Dictionary<string, string>>(this, "NotificationReceived", (sender, param) =>
            {
                // Runs on the main thread because it updates bound properties and dialogs.
                // Configuration is loaded before the vehicle here, unlike in RefreshPage.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    homeFacade.ShowProgressDialog("Loading Routes...");
                    await LoadConfigration();
                    await FindVehicle();
                    await GetActiveShiftCommand();
                    await LoadHomeData();
                    homeFacade.DismissDialog();
                });
            });
            MessagingCenter.Unsubscribe<App>(this, "TokenRefreshed");
            MessagingCenter.Subscribe<App>(this, "TokenRefreshed", async (sender) =>
            {
                await homeFacade.UpdateNotificationToken();
            });

            // Execute starts the async load without awaiting it, so the constructor returns before
            // any data has arrived.
            RefreshPage.Execute();
        }

        /// <summary>
        /// Supplies the button that StartShiftCommand disables while its request is in flight.
        /// </summary>
        public void setStartEndButton(Button startEnd)
        {
            StartEndShift = startEnd;
        }

        /// <summary>
        /// A null result is still assigned to orgConfigration, so training mode falls back to
        /// false; only a non-null list is saved.
        /// </summary>
        private async Task LoadConfigration()
        {
            orgConfigration = await homeFacade.GetOrganizationConfiguration();
            if (orgConfigration != null)
            {
                homeFacade.SaveConfiguration(orgConfigration);
            }

        }

        /// <summary>
        /// Clears local storage and empties the list, refreshes the vehicle, and forces a server
        /// route reload. The header is then filled from the first stored DratabexDriver. With no
        /// driver, DriverName is null and DriverId is just "ID: ". The picture base URL depends on
        /// IsSupervisor.
        /// </summary>
        private async Task LoadHomeData()
        {
             homeFacade.ClearAllLocalStorageData();
            DriverRoutes = new ObservableCollection<HomeViewModel>();
            await FindVehicle();
            await LoadAssignedRoutes(true);
            var driver = DbManager.Instance.FirstOrDefault<DratabexDriver>();
            DriverName = driver?.Name;
            DriverId = "ID: " + driver?.EmployeeId;
            DriverPic = !IsSupervisor ? Config.DRATABEX_DRIVER_URL + driver?.Id : Config.DRATABEX_SUPERVISOR_URL + driver?.Id;
        }

        /// <summary>
        /// Reloads shift state from Preferences every time the page is shown; failures are
        /// swallowed.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);
                BindData();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Both properties write the same field, so the last line decides the stored value: it ends
        /// as the ToLocalTime conversion of the persisted "StartTime".
        /// </summary>
        private void BindData()
        {
            HasShiftStarted = Preferences.Get("HasShiftStarted", false);
            StartDateTime = Preferences.Get("StartTime", DateTime.UtcNow);
            StartDateLocalTime = Preferences.Get("StartTime", DateTime.Now).ToLocalTime();
        }

        /// <summary>
        /// Any route that carries a server trip id marks a trip as running. Both keys are set
        /// together, and "HasTripStarted" is what blocks ending a shift. DriverRoutes must be
        /// non-null when this runs.
        /// </summary>
        private void checkIfTriptIsInProgress()
        {
            var trip = DriverRoutes
                .FirstOrDefault(x => x.DriverRoute.VehicleGeneratedTripId != null);
            if (trip != null)
            {
                Preferences.Set("TripAlreadyInProgress", true);
                Preferences.Set("HasTripStarted", true);
            }
            else
            {
                Preferences.Set("HasTripStarted", false);
                Preferences.Set("TripAlreadyInProgress", false);
            }
           
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// The map starts with empty pin lists. Its focus is set from one fixed pin that is not
        /// added to the map; ShowOnMap later refocuses it on the vehicle.
        /// </summary>
        private void InitMap()
        {
            Map = new CustomMap
            {
                IsShowingUser = true,
                MapType = MapType.Street,
                HasZoomEnabled = false,
                HasScrollEnabled = true,
                CustomPins = new List<CustomPin>
                {

                }
            };
            MapUtil.FocusWithRespectToPins(Map, new List<CustomPin>
            {
                new CustomPin
                {
                    Name = "Doha",
                    Label = "Doha",
                    Type = PinType.Place,
                    PinType = CustomPin.PinTypes.BUS,
                    IsSelected = false,
                    Position = new Position(25.2854, 51.5310)
                }
            });
        }

        private bool isLoadingRouteData = false;

        /// <summary>
        /// Guarded by isLoadingRouteData so overlapping calls return at once instead of rebuilding
        /// DriverRoutes twice; the finally resets the flag on every exit, including a throw.
        /// </summary>
        private async Task LoadAssignedRoutes(bool isNewAssigned = false)
        {
            if (isLoadingRouteData)
                return;

            isLoadingRouteData = true;
            try
            {
            // Saved routes are used as they are, unless the cache is empty or the caller forces a
            // reload with isNewAssigned.
            DriverRoutes = homeFacade.LoadSavedRoutes();
            if ((DriverRoutes == null || !DriverRoutes.Any()) || isNewAssigned)
            {
                // Saved routes are deleted before the download, so stale routes do not remain
                // stored alongside new ones.
                homeFacade.DeleteRoutes();
                DriverRoutes = new ObservableCollection<HomeViewModel>();
                var routes = await homeFacade.GetDriverAssignedRoute();
                // On a null download the method exits with an empty list and deleted saved routes,
                // skipping the sort, SaveRoutes and the trip flags; finally still clears the
                // guard.
                if (routes == null)
                {
                    return;
                }

                foreach (var driverRoute in routes)
                {
                    // Training mode comes from the configuration entry whose OrgUnitId matches the
                    // route; it is false when there is no configuration or no match.
                    var isTraningMode = false;
                    if (orgConfigration != null)
                    {
                        var config = orgConfigration.Where(x => x.OrgUnitId == driverRoute.OrgUnitId)
                            .FirstOrDefault();
                        isTraningMode = config != null && config.AllowStopTrainingMode;
                    }

                    driverRoute.IsTraningMode = isTraningMode;
                    // A route that already has a server trip id starts as "In progress"; all
                    // others start with an empty status.
                    DriverRoutes.Add(new HomeViewModel
                    {
                        DriverRoute = driverRoute,
                        FleetNo = FleetNo,
                        IsTraningMode = isTraningMode,
                        Status = (driverRoute.VehicleGeneratedTripId != null) ? "In progress" : ""
                    });
                }
            }

            // Stored trip statuses override each matching route (by RouteInstanceId), giving "In
            // progress" or "completed". Routes with no stored status keep theirs, and an error on
            // one trip is logged and skipped.
            var pausedTrips = homeFacade.LoadAllTripStatus();
            if (pausedTrips != null)
            {
                foreach (var trip in pausedTrips)
                {
                    try
                    { 
                        if (DriverRoutes.FirstOrDefault(x => x.DriverRoute.RouteInstanceId == trip.RouteInstanceId) != null)
                        {
                            if (trip.HasTripStarted)
                            {
                                Preferences.Set("TripAlreadyInProgress", true);
                            }

                            DriverRoutes.FirstOrDefault(x => x.DriverRoute.RouteInstanceId == trip.RouteInstanceId)
                                .Status = trip.HasTripStarted ? "In progress" : "completed";
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }

            // The second sort is the primary key, and its stability keeps the time order within
            // ties. Status descends as "In progress", then "completed", then empty. Within each
            // group, the route starting closest to now comes first: for example, 10 minutes away
            // comes before 2 hours away.
            DriverRoutes = new ObservableCollection<HomeViewModel>(DriverRoutes.OrderBy(x => Math.Abs((x.DriverRoute.StartTime - DateTime.UtcNow).Ticks)).OrderByDescending(x=>x.Status));
            // The sorted list is saved, so the next cached load shows the same order; the trip
            // flags are then recomputed from it.
            homeFacade.SaveRoutes(DriverRoutes);
            checkIfTriptIsInProgress();
            }
            finally
            {
                isLoadingRouteData = false;
            }

        }

        /// <summary>
        /// With no vehicle found, the routes may be deleted and the previous VehicleTrackPoint and
        /// VehicleId are kept. Otherwise the first result becomes the current vehicle, and the map
        /// update is posted to the main thread.
        /// </summary>
        private async Task FindVehicle()
        {
            if (homeFacade == null)
            {
                return;
            }

            var result = await homeFacade.FindVehicle();
            if (result == null || result.Count() <= 0)
            {
                DeleteAssignedRouts();
                return;
            }
            VehicleTrackPoint = result != null ? result.FirstOrDefault() : null;

            FleetNo = VehicleTrackPoint?.TrackedVehicle.FleetNo;
            VehicleId = (int) VehicleTrackPoint?.VehicleId; ;
            Device.BeginInvokeOnMainThread(async () =>
            {
                {
                    ShowOnMap(VehicleTrackPoint);
                }
            });
            
        }

        /// <summary>
        /// Saved routes are kept when the "ContextName" preference equals "S"; in every other case
        /// they are deleted.
        /// </summary>
        private void DeleteAssignedRouts()
        {
            if (Preferences.Get("ContextName", "") != "S")
            {
                homeFacade.DeleteRoutes();
            }
        }

        /// <summary>
        /// Clears both pin collections and adds a single vehicle pin to each. A missing vehicle or
        /// position falls back to the same label and coordinates that InitMap uses.
        /// </summary>
        private void ShowOnMap(VehicleTrackPoint vehicleTrackPoint)
        {
            var pins = new List<CustomPin>();
            Map.Pins.Clear();
            Map.CustomPins.Clear();
            var pin = new CustomPin
            {
                Name = vehicleTrackPoint?.TrackedVehicle?.FleetNo ?? "Doha",
                Label = vehicleTrackPoint?.TrackedVehicle?.FleetNo ?? "Doha",
                Type = PinType.Place,
                PinType = CustomPin.PinTypes.BUS,
                IsSelected = false,
                Position = new Position(vehicleTrackPoint?.VehiclePoint?.Lat ?? 25.2854,
                    vehicleTrackPoint?.VehiclePoint?.Lon ?? 51.5310)
            };
            Map.Pins.Add(pin);
            Map.CustomPins.Add(pin);
            pins.Add(pin);
            MapUtil.FocusWithRespectToPins(Map, pins);
        }

        /// <summary>
        /// Removes the shift and trip-in-progress keys; "HasTripStarted" and "HasValidShift" are
        /// left as they were last set.
        /// </summary>
        private void ClearAllPreferences()
        {
            Preferences.Remove("StartDate");
            Preferences.Remove("StartTime");
            Preferences.Remove("DisplayStartDateTime");
            Preferences.Remove("HasShiftStarted");
            Preferences.Remove("IsShiftInProgress");
            Preferences.Remove("TripAlreadyInProgress");
        }

        private void Handle_SlideCompleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Guards PullToRefresh against overlapping runs.
        /// </summary>
        public bool IsRefreshBusy
        {
            get => isRefreshBusy;
            set { SetProperty(ref isRefreshBusy, value); }
        }

        string driverPic;
        public string DriverPic
        {
            get
            {
                return driverPic;
            }
            set
            {
                base.SetProperty(ref driverPic, value, "DriverPic");
            }
        }

        private string driverId;
        public string DriverId
        {
            get { return driverId; }
            set
            {
                SetProperty(ref driverId, value, "DriverId");
            }
        }

        private string driverName;
        public string DriverName
        {
            get { return driverName; }
            set
            {
                SetProperty(ref driverName, value, "DriverName");
            }
        }
        private VehicleTrackPoint vehicleTrackPoint;
        public VehicleTrackPoint VehicleTrackPoint
        {
            get { return vehicleTrackPoint; }
            set
            {
                SetProperty(ref vehicleTrackPoint, value, "VehicleTrackPoint");
            }
        }

        public string FleetNo
        {
            get { return fleetNo; }
            set
            {
                SetProperty(ref fleetNo, value, "FleetNo");
            }
        }

        public bool HasShiftStarted
        {
            get => hasShiftStarted;
            set { SetProperty(ref hasShiftStarted, value, "HasShiftStarted"); }
        }

        /// <summary>
        /// Also raises StartDateLocalTime, because both properties share this field.
        /// </summary>
        public DateTime StartDateTime
        {
            get => startDateTime;
            set { SetProperty(ref startDateTime, value, () => RaisePropertyChanged("StartDateLocalTime"), "StartDateTime"); }
        }

        /// <summary>
        /// This reads and writes the same field as StartDateTime, so setting either one changes
        /// both and raises both names.
        /// </summary>
        public DateTime StartDateLocalTime
        {
            get => startDateTime;
            set { SetProperty(ref startDateTime, value, () => RaisePropertyChanged("StartDateTime"), "StartDateLocalTime"); }
        }


        /// <summary>
        /// The vehicle is found first, because the shift query uses VehicleId.
        /// </summary>
        private async Task RefreshData()
        {
            await FindVehicle();
            await GetActiveShiftCommand();
        }

        /// <summary>
        /// Assigned through setStartEndButton; StartShiftCommand toggles it on and off.
        /// </summary>
        Button StartEndShift;
        private bool isRefreshBusy;
        private int vehicleId;
        /// <summary>
        /// Stays 0 until FindVehicle finds a vehicle, and keeps its previous value when a later
        /// search finds none.
        /// </summary>
        public int VehicleId
        {
            get { return vehicleId; }
            set
            {
                SetProperty(ref vehicleId, value, "VehicleId");
            }
        }

        /// <summary>
        /// IsRefreshBusy skips overlapping pull-to-refresh calls; it is reset even when a load throws.
        /// </summary>
        private async Task PullToRefresh()
        {
            if (IsRefreshBusy)
                return;

            IsRefreshBusy = true;
            try
            {
               // Configuration is loaded before the routes so that each row gets its training-mode
               // flag; any failure here is shown to the user.
               await LoadConfigration();

            await RefreshData();
            await LoadHomeData();
            }
            catch (Exception e)
            {
                homeFacade.ShowError(e.Message);
            }
            finally
            {
                IsRefreshBusy = false;
            }
        }

        /// <summary>
        /// If the server reports an active trip, it is saved as started and "TripAlreadyInProgress"
        /// is set. Otherwise every stored DTOTripStatus is rewritten as not started, keeping its
        /// start time and trip id, and the flag is cleared. Errors are ignored.
        /// </summary>
        private async Task ActiveTripAsync()
        {

            try
            {
                await DratabexApi.GetActiveTrip(VehicleId,
                    (activeTrip) =>
                    {
                        var facade = new StopFacade();
                        if ( activeTrip != null && activeTrip.Result.Value.D != null)
                        {
                            var tripData = activeTrip.Result.Value.D;
                            Preferences.Set("TripAlreadyInProgress", true);
                            facade.SaveTripStatus(tripData.RouteInstanceId, true, tripData.StartDateTime,tripData.VehicleGeneratedTripId);
                        }
                        else
                        {
                            var trip = DbManager.Instance.All<DTOTripStatus>();

                            foreach (var item in trip)
                            {
                                facade.SaveTripStatus(item.RouteInstanceId, false, item.TripStartTime, item.VehicleGeneratedTripId);
                            }

                            // no trip started from start
                            Preferences.Set("TripAlreadyInProgress", false);
                        }

                        return Task.CompletedTask;
                    },
                    (title, message) =>
                    {
                        return Task.CompletedTask;
                    });
            }
            catch (Exception e)
            {
            }
        }
    } 
}
