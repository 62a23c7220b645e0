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
            if (p == PermissionStatus.Denied) return null;

            var manager = (TelephonyManager)Forms.Context.GetSystemService(Android.Content.Context.TelephonyService);
            return manager?.Imei;
        }
    }
}
