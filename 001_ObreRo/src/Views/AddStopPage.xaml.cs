/*
 * A map page where a driver picks a new stop for a route. The constructor builds the view model
 * from the route, sets up the map and the pin, and centres the camera. Save is switched off while
 * the map is being dragged. Once the page appears, each map move is checked against the device
 * location: inside 43 meters the rounded coordinates are reverse geocoded and their name is shown,
 * otherwise a toast appears and the camera recentres. Saving asks for confirmation, adds the stop
 * through the view model and closes the page on success. UpdateCamera stores the device location
 * that UpdateCoordinates later measures against.
 */
using ObreRo.CustomControls;
using ObreRo.Model;
using ObreRo.Model.Dratabex;
using ObreRo.Services;
using ObreRo.Utils;
using ObreRo.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddStopPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Built from the route passed to the constructor; it supplies the route name, the reverse
        /// geocoding result and the addStop call.
        /// </summary>
        public AddStopViewModel viewmodel;
        TaskCompletionSource<Place> _taskCompletionSource;
        /// <summary>
        /// Set only by UpdateCamera and used by UpdateCoordinates as the centre for the range
        /// check.
        /// </summary>
        private Location currentLocationValue;
        public static Place Place;
        private Circle _previousCircle;
        public static string PinImage { get; set; }
        private int allowedRadious = 1000;

        public AddStopPage(DriverRoute route = null)
        {
            InitializeComponent();
            // The static PinImage is set first so the pin image below reads the assigned value.
            PinImage = "stop.png";
            Place = new Place();
            viewmodel = new AddStopViewModel(route);
            LocationMap.IsShowingUser = true;
            LocationMap.HasZoomEnabled = true;
            LocationMap.HasScrollEnabled = true;
            pin.Source = PinImage;
            // Not awaited, so the constructor returns before the camera moves; OnAppearing runs
            // and awaits its own update.
            UpdateCamera().ConfigureAwait(false);
            // Save stays disabled for the whole drag and is enabled again only when the drag ends.
            LocationMap.DraggingStarted += (s, e) =>
            {
                SaveStop.IsEnabled = false;
            };
            LocationMap.DraggingEnded += (s, e) =>
            {
                SaveStop.IsEnabled = true;
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await UpdateCamera();
            // Subscribed after the awaited camera update, so the device location is normally
            // stored before any move is handled.
            LocationMap.MapMoved += UpdateCoordinates;
        }
       

        private async void OnAddStopClicked()
        {
            bool answer = await DisplayAlert("Confirmation", "Do you want to add this stop location to the " + viewmodel.getRouteName()+"?", "Yes", "No");
            // Only "Yes" goes on to add the stop; "No" leaves the page open.
            if (answer)
            {
                var result = await viewmodel?.addStop();
                // A null result from addStop keeps the user on the page.
                if (result != null)
                {
                    await Navigation.PopAsync();
                }

            }
        }

        private async void UpdateCoordinates(object sender, CustomMap.MapEventArgs e)
        {
            Console.WriteLine($"Latitude: {e.Latitude}");
            Console.WriteLine($"Latitude: {e.Longitude}");
            Console.WriteLine($"Latitude: {e.Radius}");
            // A zero latitude or longitude is treated as having no location, which shows a toast
            // and recentres.
            if (e.Latitude != 0 && e.Longitude != 0)
            {
                // The allowed range is 43 meters, slightly more than the 40 meter circle drawn on
                // the map.
                if (IsWithinRange(new Position(currentLocationValue.Latitude, currentLocationValue.Longitude), new Position(e.Latitude, e.Longitude), 43))
                {
                    // Five decimals is about 1.1 meters of latitude, so 12.3456789 becomes
                    // 12.34568 before geocoding.
                    var lat = Math.Round(e.Latitude, 5);
                    var lng = Math.Round(e.Longitude, 5);
                    await viewmodel.ReverseGecode(lat, lng);
                    // The label changes only when the view model reports an updated location.
                    if (viewmodel.getUpdatedLocation() != null)
                    {
                        currentLocation.Text = viewmodel.LocationName;
                        Console.WriteLine("Location Name: " + viewmodel.LocationName);
                    }
                }
                else
                {
                    ToastUtil.Show("Can not add stop out of range");

                    await UpdateCamera();
                }
            }
            else
            {
                ToastUtil.Show("Unable to get the location please try again");
                await UpdateCamera();
            }
        }

        private async Task UpdateCamera()
        {
            // The cached last known position is tried first, and a fresh low-accuracy request is
            // made only when there is none.
            currentLocationValue = await Geolocation.GetLastKnownLocationAsync();
            if (currentLocationValue != null)
            {
                var position = new Position(currentLocationValue.Latitude, currentLocationValue.Longitude);
                var TargetPosition = new Position(position.Latitude, position.Longitude);
                // A 50 meter radius gives a close street-level view around the device.
                LocationMap.MoveToRegion(MapSpan.FromCenterAndRadius(TargetPosition, Distance.FromMeters(50)));
                AddCircleOnMap(TargetPosition);
            }
            else
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Low);
                currentLocationValue = await Geolocation.GetLocationAsync(request);
                // If both lookups fail, the method returns with no camera move and no circle.
                if (currentLocationValue == null)
                {
                    ToastUtil.Show("Unable to get the location please try again");
                    return;
                }
                var position = new Position(currentLocationValue.Latitude, currentLocationValue.Longitude);

                LocationMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(50)));
                AddCircleOnMap(position);
            }
        }

        private bool IsWithinRange(Position center, Position newPosition, double rangeInMeters)
        {
            double distance = Location.CalculateDistance(center.Latitude, center.Longitude,
                                                 newPosition.Latitude, newPosition.Longitude,
                                                 DistanceUnits.Kilometers);
            // The distance comes back in kilometers, so 0.045 km becomes 45 meters, which is over
            // 43 and returns false.
            return (distance * 1000) <= rangeInMeters;
        }
        /// <summary>
        /// Only one circle is kept: the one from the last call is removed before a new one is
        /// added.
        /// </summary>
        private async void AddCircleOnMap(Position currentLocation)
        {
            // Remove the previous circle if it exists
            if (_previousCircle != null)
            {
                LocationMap.MapElements.Remove(_previousCircle);
            }

            // Initialize a circle with the specified position, radius, and style
            var circle = new Circle
            {
                Center = new Position(currentLocation.Latitude, currentLocation.Longitude),
                Radius = new Distance(40), // 40 meters radius
                StrokeColor = Color.Red,
                StrokeWidth = 5,
                FillColor = Color.FromRgba(173, 216, 230, 0.4)
            };

            // Save the reference to the new circle
            _previousCircle = circle;

            // Add the new circle to the map
            LocationMap.MapElements.Add(circle);
        }

        /// <summary>
        /// Handler for the save button; all of the confirmation and saving happens in
        /// OnAddStopClicked.
        /// </summary>
        public async void Handle_SaveClicked(object sender, EventArgs e)
        {
            this.OnAddStopClicked();
        }
    }
}
