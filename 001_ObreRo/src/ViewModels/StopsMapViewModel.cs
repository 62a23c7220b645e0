/*
 * Shows the stops of a route as pins on a map and, when a pin is tapped, starts turn-by-turn
 * navigation based on how far the device is from that stop and from the stop before it. Navigation
 * passes in the route's stops, and ShowOnMap turns them into pins, per-stop polylines and
 * StopsList, whose order the tap handler later uses to find the previous stop. A tap reads the
 * device location, measures great-circle distances in kilometres and then opens either a platform
 * map app or an external navigation app through a custom URI scheme. StopViewModel wraps one stop
 * with its passengers and bindable UI flags, and HideOrShowStopDetail toggles which one stop is
 * expanded.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObreRo.Facade;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using ObreRo.Model.Dratabex;
using ObreRo.Utils;
using ObreRo.Services;
using ObreRo.CustomControls;
using System.Linq;
using Position = Xamarin.Forms.Maps.Position;
using ObreRo.UseCases;
using System.Collections.ObjectModel;

namespace ObreRo.ViewModels
{
    public class StopsMapViewModel : BaseViewModel
    {
        private StopViewModel selectedStop;
        /// <summary>
        /// The last stop expanded by HideOrShowStopDetail, used to collapse it when another stop is
        /// chosen.
        /// </summary>
        private StopViewModel oldStop;
        /// <summary>
        /// Filled by ShowOnMap in the order the stops arrived; Map_PinClicked uses an index into it
        /// to find the stop before the tapped one.
        /// </summary>
        List<Stop> stopsList;
        public CustomMap Map { get; set; }
        public StopViewModel SelectedStop
        {
            get { return selectedStop; }
            set { SetProperty(ref selectedStop, value); }
        }
        public StopsMapViewModel(IStopFacade stopFacade, INavigationService navigationService, IDeviceService deviceService)
            : base(navigationService)
        {
            InitMap();
        }
        public List<Stop> StopsList
        {
            get => stopsList;
            set => SetProperty(ref stopsList, value);
        }
        /// <summary>
        /// Any exception from reading the "stopList" parameter or building the pins is swallowed,
        /// so a failed load leaves the map as it was.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                var param = parameters.GetValue<ObservableCollection<StopViewModel>>("stopList");
                await ShowOnMap(param);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Builds the map with an empty custom pin list and centres it on one fixed placeholder
        /// position. That pin is only passed to the focus helper with factor 1 and is never added
        /// to Map.Pins, so nothing is drawn until ShowOnMap runs.
        /// </summary>
        void InitMap()
        {
            Map = new CustomMap
            {
                IsShowingUser = true,
                MapType = MapType.Street,
                HasZoomEnabled = true,
                HasScrollEnabled = true,
                CustomPins = new List<CustomPin>(),
            };
            var position0 = new CustomPin()
            {
                Name = "Doha",
                Label = "Doha",
                Type = PinType.Place,
                PinType = CustomPin.PinTypes.STOP,
                IsSelected = false,
                Position = new Position(25.2854, 51.5310)
            };
            MapUtil.FocusWithRespectToPins(Map, new List<CustomPin>() { position0 }, 1);
        }
        /// <summary>
        /// Only pins created by ShowOnMap carry a stop and route. For the first stop (index 0), a
        /// stop not in StopsList (index -1) or a pin without an encoded route, the handler goes
        /// straight to the platform map app. Otherwise it compares the device position with the
        /// previous stop and the tapped stop, using a 2 km threshold on each distance.
        /// </summary>
        async void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            var position = (CustomPin)sender;
            if (position != null && position.stop != null)
            {
                var cuurentIndex = StopsList.IndexOf(position.stop);
                if (position.encodedRoute != null && cuurentIndex > 0)
                {
                    Stop stopToReach = StopsList[cuurentIndex - 1];
                    Location currentLocation = null;
                    try { currentLocation = await GetLocation(); } catch (Exception ex) { Log.Print(ex.Message); }
                    if (currentLocation == null)
                    {
                        ShowError("Error in getting location Please try again");
                        return;
                    }
                    // Example: 0.5 km from the previous stop and 5 km from the tapped one fails
                    // both of the first two tests. Control then reaches the external-navigation
                    // branch, which sends the encoded route.
                    var distanceFromPriviousStop = CalculateDistance(currentLocation, new Location(stopToReach.Lat, stopToReach.Lon));
                    var distanceFromClickedStop = CalculateDistance(currentLocation, new Location(position.Position.Latitude, position.Position.Longitude));
                    // Both stops more than 2 km away means the driver is sent to the previous stop
                    // first. The 3 s delay leaves the toast visible before the map app takes over.
                    if (distanceFromPriviousStop > 2 && distanceFromClickedStop > 2)
                    {
                        ShowError("Your current location is far away from your starting stop");
                        await System.Threading.Tasks.Task.Delay(3000);
                        var pos1 = new CustomPin();
                        pos1 = MapUtil.GetStopPin(stopToReach);
                        pos1.PinType = CustomPin.PinTypes.STOP;
                        pos1.Name = stopToReach.Name;
                        pos1.Label = stopToReach.Name;
                        await openMapAppsForNavigation(pos1);
                    }
                    else if (distanceFromClickedStop < 2)
                    {
                        ShowError("You are near to selected stop");
                        await System.Threading.Tasks.Task.Delay(3000);
                        await openMapAppsForNavigation(position);
                    }
                    else if (await Launcher.CanOpenAsync("com.dratevo.mdtnavigation://"))
                    {
                        await Launcher.OpenAsync(new Uri("com.dratevo.mdtnavigation://?ROUTE_INTENT=" + position.encodedRoute));
                    }
                    else
                    {
                        await openMapAppsForNavigation(position);
                    }
                }
                else
                {
                    await openMapAppsForNavigation(position);
                }
            }
        }
        /// <summary>
        /// Wraps a high-accuracy fix with a 10 s timeout in a TaskCompletionSource so the request
        /// can run on the main thread while the caller awaits it from anywhere. A failure reaches
        /// the awaiting caller as an exception. Map_PinClicked catches and logs it, then shows an
        /// error because the location stays null.
        /// </summary>
        private static Task<Location> GetLocation()
        {
            var request = new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(10));
            var locationTaskCompletionSource = new TaskCompletionSource<Location>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var location = await Geolocation.GetLocationAsync(request);
                    locationTaskCompletionSource.SetResult(location);
                }
                catch (Exception ex)
                {
                    locationTaskCompletionSource.SetException(ex);
                    locationTaskCompletionSource.TrySetResult(null);
                }
            });

            return locationTaskCompletionSource.Task;
        }
        /// <summary>
        /// Haversine great-circle distance on a sphere of radius 6371, so the result is in
        /// kilometres. Example: two points 1° of latitude apart on the same meridian give
        /// latDistance ≈ 0.01745 rad, a ≈ 7.6e-5, c ≈ 0.01745 and about 111.2 km.
        /// </summary>
        public static double CalculateDistance(Location location1, Location location2)
        {
            double latDistance = DegreesToRadians(location2.Latitude - location1.Latitude);
            double lonDistance = DegreesToRadians(location2.Longitude - location1.Longitude);
            double a = Math.Sin(latDistance / 2) * Math.Sin(latDistance / 2) +
                Math.Cos(DegreesToRadians(location1.Latitude)) * Math.Cos(DegreesToRadians(location2.Latitude)) *
                Math.Sin(lonDistance / 2) * Math.Sin(lonDistance / 2);
            // Atan2 of √a and √(1−a) gives the central angle in radians.
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return Math.Abs(6371 * c);
        }
        private static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
        /// <summary>
        /// Uses the pin's position and name as the destination for the platform map service.
        /// </summary>
        private async Task openMapAppsForNavigation(CustomPin customPin)
        {
            OpenNavigation(customPin.Position.Latitude, customPin.Position.Longitude, customPin?.Name);
        }
        /// <summary>
        /// The map service is looked up from the DependencyService on every call, so a platform
        /// implementation of IMapService must be registered.
        /// </summary>
        public void OpenNavigation(double latitude, double longitude, string address)
        {
            DependencyService.Get<IMapService>().OpenMap(latitude, longitude, address);
        }
        /// <summary>
        /// Rebuilds everything from the given stops. It clears pins, custom pins and map elements,
        /// then adds one pin and one polyline per stop and replaces StopsList. It finally focuses
        /// the view on all new pins with factor 0.8. A null collection throws in the loop, and
        /// OnNavigatedTo swallows that exception.
        /// </summary>
        private async Task ShowOnMap(ObservableCollection<StopViewModel> selectedRouteStops)
        {
            StopsList = new List<Stop>();
            var pins = new List<CustomPin>();
            var encodedRoutes = new List<string>();
            var positions = new List<Position>();
            CustomPin pos = new CustomPin();
            Map.Pins.Clear();
            Map.CustomPins.Clear();
            Map.MapElements.Clear();
            foreach (StopViewModel stopViewModel in selectedRouteStops)
            {
                pos = MapUtil.GetStopPin(stopViewModel.Stop);
                pos.PinType = CustomPin.PinTypes.STOP;
                pos.Name = stopViewModel.Stop.Name;
                pos.Label = stopViewModel.Stop.Name;
                pos.stop = stopViewModel.Stop;
                pos.encodedRoute = stopViewModel.Stop.EncodedRoute;
                pins.Add(pos);

                // Each pin gets its own handler subscription. Those pins are discarded on the next
                // rebuild, so old subscriptions do not fire for the new pins.
                pos.MarkerClicked += Map_PinClicked;
                Map.Pins.Add(pos);
                Map.CustomPins.Add(pos);

                encodedRoutes.Add(stopViewModel.Stop.EncodedRoute);
                positions.Add(pos.Position);
                // Added in the same order as the pins, so a stop's index here matches its route
                // position for the previous-stop lookup.
                StopsList.Add((stopViewModel).Stop);

                MapUtil.DrawPolyLine(Map, stopViewModel.Stop);
            }
            MapUtil.FocusWithRespectToPins(Map, pins, 0.8);
        }
        /// <summary>
        /// Marshals the toast onto the main thread, so it can be called after awaits that may
        /// resume on a background thread.
        /// </summary>
        public void ShowError(string errorMsg)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ToastUtil.Show(errorMsg);
            });
        }
        /// <summary>
        /// Adds a "Current" pin at the device position. A latitude or longitude of exactly 0 is
        /// each replaced on its own by a fixed fallback coordinate.
        /// </summary>
        private async Task MoveToCurrentLocation()
        {
            Location location;
            location = await Geolocation.GetLocationAsync();
            location.Accuracy = 100;
            var pos = new CustomPin()
            {
                Name = "Current",
                Label = "Current",
                Type = PinType.Place,
                PinType = CustomPin.PinTypes.CURRENT,
                IsSelected = false,
                Position = new Position((location.Latitude == 0) ? 25.194199500150262 : location.Latitude, (location.Longitude == 0) ? 51.475764513015754 : location.Longitude),
            };
            Map.Pins.Add(pos);
            Map.CustomPins.Add(pos);
        }
        /// <summary>
        /// Keeps at most one stop expanded. Example: tap A shows A; tap A again hides A; tap B
        /// shows B, hides A and remembers B. A null argument changes nothing, not even
        /// SelectedStop.
        /// </summary>
        public void HideOrShowStopDetail(StopViewModel stop)
        {
            if (stop == null)
                return;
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
        private void UpdateStop(StopViewModel stop)
        {

        }
    }
    /// <summary>
    /// Bindable wrapper for one route stop, holding its passengers, UI state flags and the commands
    /// the stop's icons invoke.
    /// </summary>
    public class StopViewModel : BindableBase
    {
        private Stop stop;
        private ObservableCollection<PassengerViewModel> passengers;
        /// <summary>
        /// Plain auto-property without change notification, so views only see changes through
        /// whatever refresh the caller performs.
        /// </summary>
        public bool IsVisible { get; set; }
        public bool isFistLastIndext { get; set; }
        public bool _isExpanable { get; set; }
        protected void OnPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
        public Stop Stop
        {
            get { return stop; }
            set { SetProperty(ref stop, value); }
        }
        /// <summary>
        /// Passengers must be assigned before this is read, because Count() on a null collection
        /// throws.
        /// </summary>
        public int passengersCount
        {
            get
            {
                return passengers.Count();
            }
        }

        /// <summary>
        /// Zero and one passenger both use the singular label; two or more use the plural.
        /// </summary>
        public string passengersTitle
        {
            get
            {
                if (passengers.Count() == 0 || passengers.Count() == 1)
                {
                    return "passenger";
                }
                return "passengers";
            }
        }
        public ObservableCollection<PassengerViewModel> Passengers
        {
            get { return passengers; }
            set { SetProperty(ref passengers, value); }
        }
        /// <summary>
        /// True only for the stop whose Order is 1, whatever the method of ordering elsewhere.
        /// </summary>
        public bool IsFistLastIndext
        {
            get
            {
                if (Stop.Order == 1)
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsExpanable
        {
            set
            {
                _isExpanable = value;
                OnPropertyChanged("IsExpanable");
            }
            get
            {
                return _isExpanable;
            }
        }
        /// <summary>
        /// Each lowercase public property below is the storage for the PascalCase property after
        /// it. Writing the lowercase one directly changes the value without raising
        /// PropertyChanged, so bindings should go through the PascalCase setter.
        /// </summary>
        public int arrivalStatus { get; set; }
        public int ArrivalStatus
        {
            set
            {
                arrivalStatus = value;
                OnPropertyChanged("ArrivalStatus");
            }
            get
            {
                return arrivalStatus;
            }
        }
        public bool hasSkipped { get; set; }
        public bool HasSkipped
        {
            set
            {
                hasSkipped = value;
                OnPropertyChanged("HasSkipped");
            }
            get
            {
                return hasSkipped;
            }
        }

        public string empityDataText { get; set; }
        /// <summary>
        /// Text for an empty passenger list, chosen by IsAllMarkedPresent at the moment it is read.
        /// </summary>
        public string EmpityDataText
        {
            get
            {
                if (IsAllMarkedPresent)
                {
                    return "All passenger(s) marked present";
                }
                else
                {
                    return "Passenger is not available";
                }
            }
        }
        public bool isArrivedEnable { get; set; }
        public bool IsArrivedEnable
        {
            set
            {
                isArrivedEnable = value;
                OnPropertyChanged("IsArrivedEnable");
            }
            get
            {
                return isArrivedEnable;
            }
        }
        public double distaceFromCurrentLocation { get; set; }
        public double DistaceFromCurrentLocation
        {
            set
            {
                distaceFromCurrentLocation = value;
                OnPropertyChanged("DistaceFromCurrentLocation");
            }
            get
            {
                return distaceFromCurrentLocation;
            }
        }
        public bool isActionEnable { get; set; }

        public bool IsActionEnable
        {
            set
            {
                isActionEnable = value;
                OnPropertyChanged("IsActionEnable");
            }
            get
            {
                return isActionEnable;
            }
        }
        public bool isDirectionCompas { get; set; }
        public bool IsDirectionCompas
        {
            set
            {
                isDirectionCompas = value;
                OnPropertyChanged("IsDirectionCompas");
            }
            get
            {
                return isDirectionCompas;
            }
        }
        public bool isCurrentStop { get; set; }
        public bool IsCurrentStop
        {
            set
            {
                isCurrentStop = value;
                OnPropertyChanged("IsCurrentStop");
            }
            get
            {
                return isCurrentStop;
            }
        }

        public bool isAllMarkedPresent { get; set; }
        public bool IsAllMarkedPresent
        {
            set
            {
                isAllMarkedPresent = value;
                OnPropertyChanged("IsAllMarkedPresent");
            }

            get
            {
                return isAllMarkedPresent;
            }
        }
        public bool isSkippedStop { get; set; }
        public bool IsSkippedStop
        {
            set
            {
                isSkippedStop = value;
                OnPropertyChanged("IsSkippedStop");
            }
            get
            {
                return isSkippedStop;
            }
        }

        /// <summary>
        /// The three tap commands are assigned from outside and receive the StopViewModel they act
        /// on as their parameter.
        /// </summary>
        public DelegateCommand<StopViewModel> TapOnRouteMapIcon { get; set; }

        public DelegateCommand<StopViewModel> TapOnRouteArrivedIcon { get; set; }

        public DelegateCommand<StopViewModel> TapOnRouteSkipIcon { get; set; }

        /// <summary>
        /// Leaves Stop and Passengers null until they are assigned, so the Order-based and
        /// count-based properties cannot be read before then.
        /// </summary>
        public StopViewModel()
        {
        }
    }
}
