// Stand-in for Plugin.Permissions: statuses are Xamarin.Essentials' PermissionStatus (the app imports both
// namespaces and names PermissionStatus bare); granted unless the stand-in device's user denied it.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DeviceBridge;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Location }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        class DevicePermissions : IPermissions
        {
            static PermissionStatus Status(Permission p) => Phone.IsAllowed(p.ToString()) ? PermissionStatus.Granted : PermissionStatus.Denied;

            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));
            /// <summary>
            /// Always false here, where the plugin on Android asks the system.
            /// </summary>
            public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
            /// <summary>
            /// No prompt is shown: each permission just gets its current status.
            /// </summary>
            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
                Task.FromResult(permissions.Distinct().ToDictionary(p => p, Status));
        }

        public static IPermissions Current { get; } = new DevicePermissions();
    }
}
