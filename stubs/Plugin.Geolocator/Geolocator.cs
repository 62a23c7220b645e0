// Stand-in for Xam.Plugin.Geolocator: the position is the stand-in device's GPS (null until it has one or
// when location is denied).
using System;
using System.Threading;
using System.Threading.Tasks;
using DeviceBridge;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        class DeviceGeolocator : IGeolocator
        {
            public double DesiredAccuracy { get; set; } = 100;
            public bool IsGeolocationAvailable => true;
            public bool IsGeolocationEnabled => true;

            /// <summary>
            /// Answers at once, ignoring timeout, token and heading: null without a fix or with
            /// Location denied, where the plugin waits for a fix.
            /// </summary>
            public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
            {
                var lat = Phone.Latitude; var lon = Phone.Longitude;
                return Task.FromResult(lat.HasValue && lon.HasValue && Phone.IsAllowed("Location")
                    ? new Position { Latitude = lat.Value, Longitude = lon.Value } : null);
            }
        }

        public static IGeolocator Current { get; } = new DeviceGeolocator();
    }
}
