/*
 * Returns the device's current position from the Geolocator plugin, or null when geolocation is
 * disabled or unavailable. Otherwise it asks for 50-metre accuracy and waits up to 10 seconds.
 */
using Plugin.Geolocator;
using System.Threading.Tasks;

namespace ObreRo.Services
{
    public class GetDeviceCurrentLocation
    {
        public static async Task<Plugin.Geolocator.Abstractions.Position> GetDeviceCurrentLocationAsync()
        {
            var locator = CrossGeolocator.Current;
            if(!locator.IsGeolocationEnabled || !locator.IsGeolocationAvailable)
            {
                return null;
            }

            locator.DesiredAccuracy = 50;
            var timeout = System.TimeSpan.FromMilliseconds(10000);
            var position = await locator.GetPositionAsync(timeout);
            
            return position;
        }
    }
}
