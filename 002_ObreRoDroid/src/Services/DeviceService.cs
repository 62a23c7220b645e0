/*
 * Returns a device identifier after asking for the phone permission. On Android 10 and later it
 * returns the secure Android ID, and on earlier versions the IMEI.
 */
using Android.Telephony;
using ObreRo.Services;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObreRo.Droid.Services
{
    public class DeviceService : IDeviceService
    {
        public async Task<string> GetIdentifier()
        {
            var p = await Permissions.RequestAsync<Permissions.Phone>();
            // Only an explicit Denied stops here; other non-granted statuses continue to the
            // lookup.
            if (p == PermissionStatus.Denied) return null;

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
                return Android.Provider.Settings.Secure.GetString(Forms.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);

            var manager = (TelephonyManager)Forms.Context.GetSystemService(Android.Content.Context.TelephonyService);
            return manager?.Imei;
        }
    }
}
