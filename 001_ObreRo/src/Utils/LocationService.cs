using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ObreRo.Utils
{
    /// <summary>
    /// LocationService class
    /// </summary>
    public class LocationService
    {
        private static LocationService _instance;
        private CancellationTokenSource _cts;
        private bool _isTracking;

        /// <summary>
        /// Created on first access and shared from then on.
        /// </summary>
        public static LocationService Instance => _instance ?? (_instance = new LocationService());
        
        // Store user's current location
        public Location UserLocation { get; private set; }
        
        private LocationService()
        {
            _isTracking = false;
        }
        
        /// <summary>
        /// Starts continuous location tracking
        /// </summary>
        public void StartTrackingLocation()
        {
            // Calls made while tracking is active do nothing, so only one polling loop runs.
            if (_isTracking)
                return;

            _cts = new CancellationTokenSource();
            _isTracking = true;
            
            // Start tracking in a background task
            Task.Run(async () =>
            {
                // Cancelling makes GetLocationAsync or Task.Delay throw. The catch then ends the
                // loop.
                try
                {
                    // Each pass asks for a best-accuracy fix with up to 30 s allowed, then waits
                    // 10 s. A null fix keeps the last known location.
                    while (!_cts.Token.IsCancellationRequested)
                    {
                        // Get the current location
                        var location = await Geolocation.GetLocationAsync(
                            new GeolocationRequest
                            {
                                DesiredAccuracy = GeolocationAccuracy.Best,
                                Timeout = TimeSpan.FromSeconds(30)
                            }, _cts.Token);
                            
                        if (location != null)
                        {
                            UserLocation = location;
                        }
                        
                        // Wait 10 seconds before next update
                        await Task.Delay(10000, _cts.Token);
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // Clearing the flag on any exit, including errors, lets StartTrackingLocation
                    // start a new loop.
                    _isTracking = false;
                }
            }, _cts.Token);
        }
        
        /// <summary>
        /// Stops location tracking
        /// </summary>
        public void StopTrackingLocation()
        {
            if (!_isTracking)
                return;
                
            // The flag is cleared here as well, so an immediate restart gets a fresh token source.
            _cts.Cancel();
            _isTracking = false;
        }
        
        /// <summary>
        /// Calculates distance to a location from user's current position
        /// </summary>
        /// <param name="stopLatitude">Target latitude</param>
        /// <param name="stopLongitude">Target longitude</param>
        /// <returns>Distance in meters</returns>
        public double CalculateDistance(double stopLatitude, double stopLongitude)
        {
            // Without a fix, double.MaxValue is returned so it sorts after every real distance.
            if (UserLocation == null)
                return double.MaxValue;
                
            var stopLocation = new Location(stopLatitude, stopLongitude);
            // Example: 1.25 km becomes 1250 m.
            return Location.CalculateDistance(UserLocation, stopLocation, DistanceUnits.Kilometers) * 1000; // Convert to meters
        }
    }
}
