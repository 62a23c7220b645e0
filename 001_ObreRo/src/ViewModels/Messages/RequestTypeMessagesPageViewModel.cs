/*
 * Sends the chosen request type to the server with the device position and shows the returned
 * status as a toast. It stores that status as a local history row, then shows every stored status
 * for that type, newest first. The constructor starts this flow without awaiting it, and failures
 * are caught inside the flow. The progress dialog opens first and is disposed in the finally
 * block, so it also closes on the offline and invalid-request returns.
 */
using Acr.UserDialogs;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex.Messages;
using ObreRo.Services;
using Plugin.Connectivity;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObreRo.ViewModels.Messages
{
    public class RequestTypeMessagesPageViewModel : BaseViewModel
    {
        private string requestTypeMessage;

        public string RequestTypeMessage
        {
            get => requestTypeMessage;
            set => SetProperty(ref requestTypeMessage, value);
        }

        /// <summary>
        /// Evaluated fresh on each read; this class never raises a change notification for it.
        /// </summary>
        public DateTime CurrentTime => DateTime.Now;


        private ObservableCollection<RequestTypeMessageModel> requestTypeMessageHistories;
        public ObservableCollection<RequestTypeMessageModel> RequestTypeMessageHistories
        {
            get => requestTypeMessageHistories;
            set => SetProperty(ref requestTypeMessageHistories, value);
        }
        public RequestTypeMessagesPageViewModel(INavigationService navigationService, RequestTypeMessageModel requestType) : base(navigationService)
        {
            // The returned task is not awaited; ExecuteRequestTypeAPI handles its own exceptions
            // in its catch block.
            ExecuteRequestTypeAPI(requestType);
        }

        private async Task ExecuteRequestTypeAPI(RequestTypeMessageModel requestType)
        {
            IProgressDialog dialog = DialogUtil.ShowProgress("Loading...");
            try
            {
                // The connectivity check comes before validation, so an offline user sees this
                // toast even for an invalid request type.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    ToastUtil.Show("No Internet Connection Available");
                    return;
                }

                // A request needs a positive Id and a non-blank Name. Otherwise the method returns
                // silently: no toast, no network call, no history row.
                if (!(requestType.Id > 0 && !String.IsNullOrWhiteSpace(requestType.Name)))
                {
                    return;
                }

                // When no position comes back, 0 is sent for both latitude and longitude instead
                // of failing the request.
                var currentPosition = await GetDeviceCurrentLocation.GetDeviceCurrentLocationAsync();
                var statusMessage = await SendRequestAsyncService.SendRequestAsync(new SendRequestParameters
                {
                    Lat = currentPosition != null ? currentPosition.Latitude : 0,
                    Lon = currentPosition != null ? currentPosition.Longitude : 0,
                    RequestId = requestType.Id
                });

                ToastUtil.Show(statusMessage);
                // The insert has to come before SetBindingFields so the reloaded history already
                // contains this status.
                InsertMessageHistoryRequestType(statusMessage, requestType);
                SetBindingFields(requestType);
            }
            catch (Exception ex)
            {
                // Any exception from location, network or database ends here, and the history
                // display is left unchanged.
                ToastUtil.Show("Unable to send the request: " + ex.Message);
            }
            finally
            {
                dialog.Dispose();
            }
        }

        private void SetBindingFields(RequestTypeMessageModel requestType)
        {
            // Runs on the main thread so the bound properties change on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                RequestTypeMessage = requestType.Name;
                // This empty collection is the one GetRequestTypeHistories clears. It is then
                // replaced by the new collection assigned on the next line.
                RequestTypeMessageHistories = new ObservableCollection<RequestTypeMessageModel>();
                RequestTypeMessageHistories = GetRequestTypeHistories(requestType.Id);
            });
        }

        private void InsertMessageHistoryRequestType(string statusMessage, RequestTypeMessageModel requestType)
        {
            // MessageDateTime uses local time, and this value is what the history list is sorted
            // by.
            var historyRequestType = new DTORequestTypeMessage()
            {
                Message = statusMessage,
                MessageDateTime = DateTime.Now,
                RequestTypeId = requestType.Id,
                Name = requestType.Name
            };
            DbManager.Instance.InsertData(historyRequestType);
        }

        /// <summary>
        /// Builds a new collection from all stored rows with this type id, newest MessageDateTime
        /// first. For example, rows at 10:05 and 10:20 are listed as 10:20, then 10:05.
        /// RequestTypeId is not copied into the models.
        /// </summary>
        private ObservableCollection<RequestTypeMessageModel> GetRequestTypeHistories(int requestTypeId)
        {
            RequestTypeMessageHistories.Clear();
            var requestTypeMessages = new ObservableCollection<RequestTypeMessageModel>();

            DbManager.Instance.All<DTORequestTypeMessage>()
                                        .Where(m => m.RequestTypeId == requestTypeId)
                                        .OrderByDescending(m => m.MessageDateTime).ToList()
                                        .ForEach(msg =>
                                        {
                                            requestTypeMessages.Add(
                                                new RequestTypeMessageModel()
                                                {
                                                    Message = msg.Message,
                                                    MessageDateTime = msg.MessageDateTime,
                                                    Name = msg.Name
                                                });
                                        });

            return requestTypeMessages;
        }
    }
}
