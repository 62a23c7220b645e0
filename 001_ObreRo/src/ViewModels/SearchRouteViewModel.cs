/*
 * Drives a route-search page. On creation it opens a progress dialog, fills the header from the
 * stored driver row, builds a map and asks the facade for the driver's vehicle. If a vehicle is
 * found it is pinned on the map; if not, assigned routes are deleted. Text from the search bar
 * goes through Search or TextChange to LoadRoutes, which fetches matching routes, tags each with
 * the vehicle's fleet number, sorts them by status and publishes them in DriverRoutes. The view
 * must hand over its SearchBar and ActivityIndicator through the two setters before any search
 * runs, because loading reads both.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ObreRo.CustomControls;
using ObreRo.Facade;
using ObreRo.Model.Dratabex;
using ObreRo.Resources.Languages;
using ObreRo.Utils;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using ObreRo.Model.Database;
using Xamarin.Essentials;
using ObreRo.Views;

namespace ObreRo.ViewModels
{
    public class SearchRouteViewModel : BaseViewModel
    {
        private readonly IHomeFacade homeFacade;
        private ObservableCollection<SearchRouteModel> driverRoutes;
        private ObservableCollection<SearchRouteModel> driverRoutesToSearch;
        private string driverPic;
        private string driverId;
        private string driverName;
        private string fleetNo;
        private bool hasShiftStarted;
        private DateTime startDateTime;
        public DelegateCommand<object> RouteTapCommand => new DelegateCommand<object>((route) =>
        {
        });
        /// <summary>
        /// Finding the vehicle, or failing to, closes the progress dialog opened in the
        /// constructor, so the page is never left behind a spinner.
        /// </summary>
        public DelegateCommand LoadRoutesCommand => new DelegateCommand(async () =>
        {
            try
            {
                await FindVehicle();
            }
            catch (Exception)
            {
            }
            homeFacade.DismissDialog();
        });

        public CustomMap Map { get; private set; }
        /// <summary>
        /// Like the other commands here, this property builds a new command every time it is read.
        /// Type "4" goes straight to AddFuelPage; any other value, including null, goes into the
        /// FuelListPage query string. Navigation errors are swallowed.
        /// </summary>
        public DelegateCommand<string> NavigateToFuelCommand => new DelegateCommand<string>(async (fuelType) =>
        {
            try
            {
                if (fuelType == "4")
                {
                    await NavigationService.NavigateAsync("AddFuelPage");
                    return;
                }
                await NavigationService.NavigateAsync("FuelListPage?fuelType=" + fuelType);
            }
            catch (Exception)
            {
            }
        });
        /// <summary>
        /// Captured once when the view model is built and never refreshed afterwards.
        /// </summary>
        public DateTime Today { get; set; } = DateTime.Now;
        public Command CommandSearch { get; }
        public Command ChangeText { get; }
        public SearchBar searchBar { get; set; }
        public ActivityIndicator activityItem { get; set; }
        public AsyncCommand RefreshCommand { get; }
        /// <summary>
        /// The results the user sees. BindData replaces the whole collection instead of editing it,
        /// so each search raises one property change.
        /// </summary>
        public ObservableCollection<SearchRouteModel> DriverRoutes { get => driverRoutes; set => SetProperty(ref driverRoutes, value); }
        /// <summary>
        /// The full fetched and sorted result set, kept apart from DriverRoutes, which BindData
        /// fills from it.
        /// </summary>
        public ObservableCollection<SearchRouteModel> DriverRoutesToSearch { get => driverRoutesToSearch; set => SetProperty(ref driverRoutesToSearch, value); }
        public string DriverPic { get => driverPic; set => SetProperty(ref driverPic, value); }
        public string DriverId { get => driverId; set => SetProperty(ref driverId, value); }
        public string DriverName { get => driverName; set => SetProperty(ref driverName, value); }
        public VehicleTrackPoint VehicleTrackPoint { get => vehicleTrackPoint; set => SetProperty(ref vehicleTrackPoint, value); }
        public string FleetNo { get => fleetNo; set => SetProperty(ref fleetNo, value); }
        public bool HasShiftStarted { get => hasShiftStarted; set => SetProperty(ref hasShiftStarted, value); }
        public DateTime StartDateTime { get => startDateTime; set => SetProperty(ref startDateTime, value); }
        /// <summary>
        /// Reads and writes the same field as StartDateTime, so the two properties always hold the
        /// same value.
        /// </summary>
        public DateTime StartDateLocalTime { get => startDateTime; set => SetProperty(ref startDateTime, value); }

        private VehicleTrackPoint vehicleTrackPoint;

        public SearchRouteViewModel(INavigationService navigationService, IHomeFacade homeFacade) : base(navigationService)
        {

            this.homeFacade = homeFacade;
            // The dialog opened here is closed by LoadRoutesCommand, run at the end of the
            // constructor, or by a failure in OnNavigatedTo.
            this.homeFacade.ShowProgressDialog("Loading Routes...");
            InitMap();
            DriverRoutes = new ObservableCollection<SearchRouteModel>();
            CommandSearch = new Command(Search);
            ChangeText = new Command(TextChange);
            // Takes the first stored driver row. If none exists, the null-conditionals leave the
            // name null, the ID as just "ID: " and the picture as the bare URL prefix.
            var dratabexDriver = DbManager.Instance.FirstOrDefault<DratabexDriver>();
            DriverName = dratabexDriver?.Name;
            DriverId = "ID: " + dratabexDriver?.EmployeeId;
            // Supervisors and drivers use different picture URL prefixes, and both are followed by
            // the driver's Id.
            DriverPic = IsSupervisor ? Config.DRATABEX_SUPERVISOR_URL + dratabexDriver?.Id : Config.DRATABEX_DRIVER_URL + dratabexDriver?.Id;
            MessagingCenter.Unsubscribe<App, Dictionary<string, string>>(this, "NotificationReceived");
            MessagingCenter.Subscribe<App, Dictionary<string, string>>(this, "NotificationReceived", (sender, param) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var json = param;
                });
            }, null);

            MessagingCenter.Unsubscribe<App>(this, "TokenRefreshed");
            // When the app announces a refreshed token, the facade sends the new token on.
            MessagingCenter.Subscribe<App>(this, "TokenRefreshed", async (sender) =>
            {
                await this.homeFacade.UpdateNotificationToken();
            }, null);
            // The command's lambda is async, so the constructor returns as soon as the vehicle
            // lookup first awaits, before the vehicle or fleet number is known.
            LoadRoutesCommand.Execute();
        }

        /// <summary>
        /// The view must call this before any search, because BindData reads the bar's text.
        /// </summary>
        public void setSearchBarItem(SearchBar bar)
        {
            searchBar = bar;
        }
        /// <summary>
        /// LoadRoutes toggles this indicator directly, so it must be set before the first search.
        /// </summary>
        public void setActivityIndicator(ActivityIndicator item)
        {
            activityItem = item;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // If the base handler throws, the constructor's progress dialog is dismissed and the
            // exception is swallowed.
            try
            {
                base.OnNavigatedTo(parameters);
            }
            catch (Exception)
            {
                homeFacade.DismissDialog();
            }
        }


        /// <summary>
        /// Empty or null text clears the visible results. One or two characters leave the current
        /// results as they are, and three or more start a fetch: "ab" does nothing, while "abc"
        /// searches.
        /// </summary>
        private void Search(object obj)
        {
            var searchText = (string)obj;
            if (searchText == null || searchText == "")
            {
                DriverRoutes = new ObservableCollection<SearchRouteModel>();
            }
            else if (searchText.Length >= 3)
            {

                LoadRoutes(searchText);
            }
        }
        /// <summary>
        /// Follows the same rules as Search. It runs on text changes, so each keystroke from the
        /// third character on starts its own fetch.
        /// </summary>
        private void TextChange(object obj)
        {
            var searchText = (string)obj;
            if (searchText == null || searchText == "")
            {
                DriverRoutes = new ObservableCollection<SearchRouteModel>();
            }
            else if (searchText.Length >= 3)
            {

                LoadRoutes(searchText);
            }
        }
        /// <summary>
        /// Declared async void, so callers don't wait for it. The indicator spins until the fetch
        /// and binding finish, and then the facade dialog is dismissed.
        /// </summary>
        private async void LoadRoutes(string searchText)
        {

            activityItem.IsRunning = true;
            await LoadSearchedRoutes(searchText: searchText);
            homeFacade.DismissDialog();
            activityItem.IsRunning = false;
        }
        private async Task BindData()
        {
            // The list is emptied first and only refilled while the bar still has text. Results
            // that arrive after the bar has been cleared are therefore not shown.
            DriverRoutes = new ObservableCollection<SearchRouteModel>();
            if (searchBar.Text != "")
            {
                DriverRoutes = new ObservableCollection<SearchRouteModel>(DriverRoutesToSearch.OrderByDescending(x => x.Status));
            }
        }



        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        private void InitMap()
        {
            // Zoom is off and scrolling is on. CustomPins starts empty and is filled later by
            // ShowOnMap.
            Map = new CustomMap()
            {
                IsShowingUser = true,
                MapType = MapType.Street,
                HasZoomEnabled = false,
                HasScrollEnabled = true,
                CustomPins = new List<CustomPin>(),
            };
            // Centres the map on a fallback position until the vehicle is found. This pin is used
            // only for focusing and is never added to the map's pin lists.
            MapUtil.FocusWithRespectToPins(Map, new List<CustomPin>()
            {
                new CustomPin()
                {
                    Name = "Doha",
                    Label = "Doha",
                    Type = PinType.Place,
                    PinType = CustomPin.PinTypes.BUS,
                    IsSelected = false,
                    Position = new Position(25.285400, 51.531000)
                },
            }, 1);
        }

        private async Task LoadSearchedRoutes(string searchText = "", bool isNewAssigned = false)
        {
            // A null reply dismisses the dialog and leaves both result lists as they were. An
            // empty reply still goes on and produces empty results.
            var driverRoutes = await homeFacade.GetDriverSearchedRoute(searchText: searchText);
            if (driverRoutes == null)
            {
                homeFacade.DismissDialog();
                return;
            }
            DriverRoutesToSearch = new ObservableCollection<SearchRouteModel>();
            foreach (var item in driverRoutes)
            {
                // Each route carries the FleetNo known at this moment, which is null until
                // FindVehicle has finished.
                DriverRoutesToSearch.Add(new SearchRouteModel() { DriverRoute = item,FleetNo = this.FleetNo });
            }

            // Sorted in descending status order, then BindData copies it into DriverRoutes.
            DriverRoutesToSearch = new ObservableCollection<SearchRouteModel>(DriverRoutesToSearch.OrderByDescending(x => x.Status));
            await BindData();
        }



        private async Task FindVehicle()
        {
            var list = await homeFacade.FindVehicle();
            // A null or empty reply counts as no vehicle: routes are deleted, and the map keeps
            // its fallback focus.
            if (list == null || list.Count() <= 0)
            {
                DeleteAssignedRouts();
                return;
            }

            VehicleTrackPoint = list?.FirstOrDefault();
            // This fleet number is stamped on every later search result.
            FleetNo = VehicleTrackPoint?.TrackedVehicle.FleetNo;
            ShowOnMap(VehicleTrackPoint);
        }

        private void DeleteAssignedRouts()
        {
            // Routes are deleted unless the stored ContextName is "S". A missing preference reads
            // as "", so it also leads to deletion.
            if (Preferences.Get("ContextName", "") != "S") 
            homeFacade.DeleteRoutes();
        }




        private void ShowOnMap(VehicleTrackPoint vehicleTrackPoint)
        {
            var customPins = new List<CustomPin>();
            // Both pin collections are cleared and then receive the same single pin, so repeated
            // calls never pile up pins.
            Map.Pins.Clear();
            Map.CustomPins.Clear();
            var vehicleDetail = new CustomPin()
            {
                Name = vehicleTrackPoint?.TrackedVehicle?.FleetNo ?? "Doha",
                Label = vehicleTrackPoint?.TrackedVehicle?.FleetNo ?? "Doha",
                Type = PinType.Place,
                PinType = CustomPin.PinTypes.BUS,
                IsSelected = false,
                Position = new Position(vehicleTrackPoint?.VehiclePoint.Lat ?? 25.285400, vehicleTrackPoint?.VehiclePoint.Lon ?? 51.531000),
            };
            Map.Pins.Add(vehicleDetail);
            Map.CustomPins.Add(vehicleDetail);
            customPins.Add(vehicleDetail);
            MapUtil.FocusWithRespectToPins(Map, customPins, 1);
        }

        private void ClearAllPreferences()
        {
            // Removes the six stored shift-state keys.
            Preferences.Remove("StartDate");
            Preferences.Remove("StartTime");
            Preferences.Remove("DisplayStartDateTime");
            Preferences.Remove("HasShiftStarted");
            Preferences.Remove("IsShiftInProgress");
            Preferences.Remove("TripAlreadyInProgress");
        }
        private async Task Handle_SlideCompletedAsync(object sender, EventArgs e)
        {
            
        }

        private async void OnTokenRefreshed(App sender)
        {
            await homeFacade.UpdateNotificationToken();
        }
    }
}
