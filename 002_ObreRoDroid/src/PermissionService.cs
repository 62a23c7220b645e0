/*
 * Wraps the Xamarin.Essentials camera permission calls for DependencyService, and reduces each
 * status to true only when it is Granted.
 */
using ObreRo.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(ObreRo.Droid.PermissionService))]

namespace ObreRo.Droid
{
    public class PermissionService : IPermissionService
    {
        public async Task<bool> CheckCameraPermissionAsync()
        {
            // Checking reads the current status without prompting the user, while
            // RequestCameraPermissionAsync may show the system dialog.
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            return (status == PermissionStatus.Granted);
        }

        public async Task<bool> RequestCameraPermissionAsync()
        {
            var status = await Permissions.RequestAsync<Permissions.Camera>();
            return (status == PermissionStatus.Granted);
        }
    }
}
