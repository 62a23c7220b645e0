/*
 * Sends an SOS request with the device position when its command runs. A progress dialog is shown,
 * connectivity is checked, the position is fetched and sent with request type 1, and the server's
 * reply appears as a toast. Exceptions are shown as a toast too.
 */
using System;
using Prism.Commands;
using System.Threading.Tasks;
using ObreRo.Services;
using ObreRo.Model.Dratabex.Messages;
using ObreRo.Utils;
using Acr.UserDialogs;
using Plugin.Connectivity;

namespace ObreRo.ViewModels.ConfirmationPages
{
    public class SOSConfirmationPageViewModel
    {
        private const int SOSRequestType = 1;
        /// <summary>
        /// Each read of this property builds a new command around the same request method.
        /// </summary>
        public DelegateCommand CommandSOSRequestType
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    await this.ExecuteRequestTypeAPI();
                });
            }
        }
        private async Task ExecuteRequestTypeAPI()
        {
            var dialog = DialogUtil.ShowProgress("Loading...");
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    ToastUtil.Show("No Internet Connection Available");
                    // Returning here still runs the finally block, so the progress dialog is
                    // closed.
                    return;
                }
                var position = await GetDeviceCurrentLocation.GetDeviceCurrentLocationAsync();

                // A missing position is sent as latitude and longitude 0 rather than stopping the
                // request.
                var dataMessages = new SendRequestParameters
                {
                    Lat = position?.Latitude ?? 0,
                    Lon = position?.Longitude ?? 0,
                    RequestId = SOSRequestType
                };
                ToastUtil.Show(await SendRequestAsyncService.SendRequestAsync(dataMessages));
            }
            catch (Exception ex)
            {
                ToastUtil.Show("Unable to send the emergency request: " + ex.Message);
            }
            finally
            {
                dialog.Dispose();
            }
            return;
        }
    }
}
