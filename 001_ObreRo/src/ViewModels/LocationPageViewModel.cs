/*
 * View model for a page that shows a tracked vehicle and the device's own position as pins on a
 * custom map. The constructor shows a progress dialog and builds the map around an initial pin.
 * OnNavigatedTo then reads the "vehiclePoint" parameter, places pins through ShowOnMap, refocuses
 * on them and dismisses the dialog. Tapping the vehicle pin passes its coordinates to a platform
 * map service to open navigation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObreRo.CustomControls;
using ObreRo.Model.Dratabex;
using ObreRo.UseCases;
using ObreRo.Utils;
using ObreRo.Views;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Acr.UserDialogs;
using Location = Xamarin.Essentials.Location;
using Geolocation = Xamarin.Essentials.Geolocation;

namespace ObreRo.ViewModels
{
    public class LocationPageViewModel : BaseViewModel

    {
        /// <summary>
        /// Created in the constructor and disposed in OnNavigatedTo on each exit path (missing
        /// parameter, success or exception), so the loading indicator always goes away.
        /// </summary>
        private IProgressDialog dialog;
        public CustomMap Map { get; private set; }
        public LocationPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            dialog = DialogUtil.ShowProgress("Loading Map...");
            InitMap();


        }
        /// <summary>
        /// The method is async void because it overrides a navigation callback, so exceptions are
        /// caught here instead of reaching the caller.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                var vehicleTrackPoint = parameters.GetValue<VehicleTrackPoint>("vehiclePoint");
                // With no vehicle point, the map keeps the focus set by InitMap.
                if (vehicleTrackPoint == null)
                {
                    dialog.Dispose();
                    return;

                }
                List<CustomPin> pins = await ShowOnMap(vehicleTrackPoint);
                // Focus covers the one or two pins ShowOnMap returned.
                MapUtil.FocusWithRespectToPins(Map, pins, 10);
                dialog.Dispose();
            } catch (Exception e)
            {
                // Failures in reading the parameter, placing pins or focusing are swallowed, and
                // only the dialog is dismissed.
                dialog.Dispose();
            }
              
           
        }


        /// <summary>
        /// CustomPins starts as an empty list so ShowOnMap can clear and add to it directly. The
        /// initial pin is passed only to FocusWithRespectToPins and is not added to the map's pin
        /// collections.
        /// </summary>
        private void InitMap()
        {
            Map = new CustomMap()
            {
                IsShowingUser = true,
                MapType = MapType.Street,
                HasZoomEnabled = true,
                HasScrollEnabled = true,
                MinimumHeightRequest = 200,
                CustomPins = new List<CustomPin>()
            };
            MapUtil.FocusWithRespectToPins(Map, new List<CustomPin> {   new CustomPin()
            {
                Name = "Doha",
                Label = "Doha",
                Type = PinType.Place,
                PinType = CustomPin.PinTypes.BUS,
                IsSelected = false,
                Position = new Position(25.2854, 51.531)
            }}, 1);
        }

       


        /// <summary>
        /// Attached to each vehicle pin in ShowOnMap, so the sender is that pin. A null name is
        /// sent as an empty string.
        /// </summary>
        private async void Map_PinClicked (object sender, PinClickedEventArgs e)
        {
            var stop = (CustomPin)sender;
            OpenNavigation(stop.Position.Latitude,stop.Position.Longitude,stop?.Name??"");
        }


        async Task openMapAppsForNavigation(Stop stop) {
            OpenNavigation(stop.Lat,stop.Lon,stop.Name);
        }

        /// <summary>
        /// IMapService is resolved through DependencyService on every call, so the platform
        /// implementation decides how the map opens.
        /// </summary>
        public void OpenNavigation (double latitude, double longitude, string address)
        {
            DependencyService.Get<IMapService>().OpenMap((latitude), (longitude), address);
        }



        /// <summary>
        /// Both pin collections are cleared first, so repeated calls replace pins instead of
        /// stacking them. Each pin is then added to both collections to keep them in step. The
        /// returned list holds the vehicle pin first, then the current-location pin if one was
        /// obtained.
        /// </summary>
        async Task<List<CustomPin>> ShowOnMap(VehicleTrackPoint vehicleTrackPoint)
        {
            var pins = new List<CustomPin>();
            Map.Pins.Clear();
            Map.CustomPins.Clear();
            Polyline polyLine = new Polyline { StrokeWidth = 4, StrokeColor = Color.FromHex("#1BA1E2") };
            polyLine.Geopath.Add(new Position(20.121,20.212));
            polyLine.Geopath.Clear();
            // If the vehicle coordinates are null, the pin falls back to the same position as the
            // initial pin in InitMap. Name and label stay null when there is no tracked vehicle.
            CustomPin customPin = new CustomPin()
            {
                Name = vehicleTrackPoint?.TrackedVehicle?.FleetNo,
                Label = vehicleTrackPoint?.TrackedVehicle?.FleetNo,
                Type = PinType.Place,
                PinType = CustomPin.PinTypes.BUS,
                IsSelected = false,
                Position = new Position(vehicleTrackPoint?.VehiclePoint.Lat??25.2854, vehicleTrackPoint?.VehiclePoint.Lon??51.531)
            };
            customPin.MarkerClicked += Map_PinClicked;
            Map.Pins.Add(customPin);
            Map.CustomPins.Add(customPin);
            pins.Add(customPin);

            try
            {
                Location currentLocation;
                // The current-location pin is added only after a location is obtained; if the
                // lookup throws, the list holds the vehicle pin alone.
                currentLocation = await Geolocation.GetLocationAsync();
                
                currentLocation.Accuracy = 100;
                var locationPin = new CustomPin()
                {
                    Name = "Current",
                    Label = "Current",
                    Type = PinType.Place,
                    PinType = CustomPin.PinTypes.CURRENT,
                    IsSelected = false,
                    Position = new Position(currentLocation.Latitude, currentLocation.Longitude)
                };
                Map.Pins.Add(locationPin);
                Map.CustomPins.Add(locationPin);
                pins.Add(locationPin);


                polyLine.Geopath.Add(new Position(vehicleTrackPoint?.VehiclePoint.Lat ?? 25.2854, vehicleTrackPoint?.VehiclePoint.Lon ?? 51.531));
                polyLine.Geopath.Add(new Position(currentLocation.Latitude, currentLocation.Longitude));
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // This more specific exception is caught first. Both handlers only log, so the
                // vehicle pin is still returned.
                Log.Print("Location Disabled Please enable location services to get your current location.");
            }
            catch (Exception ex)
            {
                Log.Print("Error Unable to get location: " + ex.Message);
            }

            return pins;


        }



    }
}
