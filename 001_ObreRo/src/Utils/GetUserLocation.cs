/*
 * Wraps the location permission check, a one-shot position fetch and reverse geocoding, and
 * reports each outcome as a Model.Status instead of throwing, with any data in a BaseModel. Every
 * method first checks for internet access and returns NoInternet, without calling the platform,
 * when it is missing. GetLocation keeps its CancellationTokenSource in a static field so that
 * Dispose can cancel a request that is still running. Each call replaces that source, so Dispose
 * reaches only the most recent one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObreRo.Model;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace ObreRo.Utils
{
    [Preserve(AllMembers = true)]
    public static class GetUserLocation
    {
        /// <summary>
        /// Reads the current permission and prompts the user only when it is not yet granted, then
        /// maps the final plugin status onto the model's status.
        /// </summary>
        public static async Task<ObreRo.Model.Status> CheckPermissions()
        {
            #region LocationPermissions

            ObreRo.Model.Status status = Model.Status.Unknown;
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return Model.Status.NoInternet;
            }

            try
            {
                var locationStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (locationStatus != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                    {
                        status = Model.Status.Failed;
                    }

                    // If the result dictionary lacks the Location key, the status read before the
                    // prompt is kept.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    if (results.ContainsKey(Permission.Location))
                        locationStatus = results[Permission.Location];
                }

                // Plugin statuses other than Granted, Denied and Disabled all become Unknown.
                if (locationStatus == PermissionStatus.Granted)
                {
                    status = Model.Status.Success;
                }
                else if (locationStatus == PermissionStatus.Denied)
                {
                    status = Model.Status.Denied;
                }
                else if (locationStatus == PermissionStatus.Disabled)
                {
                    status = Model.Status.Disabled;
                }
                else
                {
                    status = Model.Status.Unknown;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the permission plugin is reported as Failed rather than
                // passed to the caller.
                status = Model.Status.Failed;
            }

            #endregion

            return status;
        }

        /// <summary>
        /// Medium accuracy is requested; a null reading from the platform counts as Failed.
        /// </summary>
        private async static Task<BaseModel<Location>> GetLocation()
        {
            BaseModel<Location> result = new BaseModel<Location>();
            var request = new GeolocationRequest(GeolocationAccuracy.Medium);

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                result.Data = null;
                result.Status = Model.Status.NoInternet;
                return result;
            }

            try
            {
                // The new source overwrites the shared field that Dispose cancels.
                locationCts = new CancellationTokenSource();
                var data = await Geolocation.GetLocationAsync(request, locationCts.Token);
                if (data != null)
                {
                    result.Data = data;
                    result.Status = Model.Status.Success;
                }
                else
                {
                    result.Data = null;
                    result.Status = Model.Status.Failed;
                }
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Disabled location services map to FeatureNotEnabled. The specific catches come
                // before the general Exception clause, which takes everything else as Failed.
                result.Data = null;
                result.Status = Model.Status.FeatureNotEnabled;
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                result.Data = null;
                result.Status = Model.Status.FeatureNotSupported;
            }
            catch (PermissionException pEx)
            {
                result.Data = null;
                result.Status = Model.Status.PermissionException;
            }
            catch (Exception ex)
            {
                result.Data = null;
                result.Status = Model.Status.Failed;
            }

            return result;
        }

        /// <summary>
        /// Reverse-geocodes the location and keeps only the first placemark returned.
        /// </summary>
        public static async Task<BaseModel<Placemark>> GetAddress(Location location)
        {
            BaseModel<Placemark> result = new BaseModel<Placemark>();

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                result.Data = null;
                result.Status = Model.Status.NoInternet;
                return result;
            }

            try
            {
                var addresses = await Geocoding.GetPlacemarksAsync(location);
                if (addresses != null)
                {
                    var address = addresses?.FirstOrDefault();

                    // If the list is empty, neither Data nor Status is set here, so the caller
                    // gets BaseModel's initial values.
                    if (address != null)
                    {
                        result.Data = address;
                        result.Status = Model.Status.Success;
                    }
                }
                else
                {
                    result.Data = null;
                    result.Status = Model.Status.Failed;
                }

            }
            catch (FeatureNotSupportedException fnsEx)
            {
                result.Data = null;
                result.Status = Model.Status.FeatureNotSupported;
            }
            catch (Exception ex)
            {
                result.Data = null;
                result.Status = Model.Status.Failed;
            }
            return result;
        }

        private static CancellationTokenSource locationCts;

        /// <summary>
        /// Cancelling the token interrupts an awaiting GetLocationAsync, which then falls into the
        /// general catch as Failed; the null check covers the case where no fetch was ever started.
        /// </summary>
        public static void Dispose()
        {
            locationCts?.Cancel();
        }
    }
}
