/*
 * Collects a leave request's type, duration and start date from the page, derives the end date,
 * validates the input and posts the request to the server through DratabexApi. The three setters
 * may be called in any order: the start-date and duration setters both recompute the end date once
 * the other value is known. ValidateData is meant to run before AddLeaveRequest, which reads the
 * stored fields directly. A progress dialog is shown during the request and dismissed afterwards,
 * with every dialog operation marshalled to the main thread.
 */
using System;
using Acr.UserDialogs;
using ObreRo.Enums;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.UIUtils;
using Prism;
using Prism.Navigation;
using Xamarin.Forms;

namespace ObreRo.ViewModels
{
    public class AddLeaveRequestViewModel : BaseViewModel
    {
        /// <summary>
        /// -1 means "not chosen yet" for both vocationType and durationInDays; ValidateData and
        /// setStartDate test for that value.
        /// </summary>
        private int vocationType = -1;
        private int durationInDays = -1;
        private DateTime seletedDate = DateTime.Now;
        private string startDate = "";
        private string endDate = "";
        private string comment = "";
        private DriverRoute selectedRoute;
        private string _LocationName;
        private IProgressDialog dialog;
        private AddedLeaveData addedLeave;
        /// <summary>
        /// Set only by setStartDate, so setDurationType can tell a user-chosen date apart from the
        /// DateTime.Now default in seletedDate.
        /// </summary>
        private bool isDateSelected;

        private string editorText;
        public string EditorText
        {
            get
            {
                return editorText;
            }
            set
            {
                SetProperty(ref editorText, value);
            }
        }

        public AddLeaveRequestViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }

        public void setVocationType(string type)
        {
            // Matching ignores case. Any other text leaves the previous code unchanged, and a null
            // type throws on ToLower.
            if (type.ToLower() == "sick")
            {
                vocationType = 1;
            }
            else if (type.ToLower() == "casual")
            {
                vocationType = 2;
            }
            else if (type.ToLower() == "annual")
            {
                vocationType = 3;
            }
        }

        public void setDurationType(string durationValue)
        {
            // short.Parse throws FormatException on non-numeric text. With a start date already
            // chosen, a duration of 3 puts the end three calendar days after the start.
            durationInDays = short.Parse(durationValue);
            if (isDateSelected)
            {
                DateTime end = seletedDate.AddDays(durationInDays);
                endDate = end.ToString("yyyy-MM-dd");
            }
        }

        public void setStartDate(DateTime date)
        {
            isDateSelected = true;
            seletedDate = date;
            startDate = seletedDate.ToString("yyyy-MM-dd");
            // Whichever of setStartDate and setDurationType is called last fills in endDate, so
            // the order of the two calls does not matter.
            if (durationInDays != -1)
            {
                DateTime end = seletedDate.AddDays(durationInDays);
                endDate = end.ToString("yyyy-MM-dd");
            }
        }

        public async System.Threading.Tasks.Task<AddedLeaveData> AddLeaveRequest()
        {
            if (Helper.CheckConnectivity())
            {
                // Cleared so a result from an earlier call cannot be returned; it stays null when
                // the error callback runs.
                addedLeave = null;
                ShowProgressDialog("Requesting...");

                AddLeaveRequest addLeaveRequest = new AddLeaveRequest()
                {
                    type = vocationType,
                    start = startDate,
                    end = endDate,
                    comment = EditorText == null ? "" : EditorText
                };

                await DratabexApi.AddLeaveRequest(addLeaveRequest, addedRequestResponse => {

                    // The notification is sent before the response payload is stored in
                    // addedLeave.
                    Xamarin.Forms.MessagingCenter.Send<object>(this, "LeaveRequestMessage");

                    addedLeave = addedRequestResponse.D;
                    return System.Threading.Tasks.Task.CompletedTask;

                }, (title, message) =>
                {
                    DismissDialog();
                    // This exact server message is broadcast with this view model as sender
                    // instead of being shown in a dialog.
                    if (message == "Invalid Login Id or Password.")
                    {
                        Xamarin.Forms.MessagingCenter.Send<AddLeaveRequestViewModel>(this, "Invalid Login Id or Password.");
                    }
                    else
                    {
                        ShowError(title, message);
                    }
                    return System.Threading.Tasks.Task.CompletedTask;
                });
            }
            // Reached on every path, including offline, where the method returns null without
            // contacting the server.
            DismissDialog();
            return addedLeave;
        }

        public bool ValidateData()
        {
            // Checks run in this order and only the first missing value is reported. endDate needs
            // no check, because it has been computed once both duration and start are set.
            if (vocationType == -1)
            {
                ShowError("", "Please select the type");
                return false;
            }

            if (durationInDays == -1)
            {
                ShowError("", "Please select duration");
                return false;
            }

            if (startDate == "")
            {
                ShowError("", "Please select start date");
                return false;
            }
            return true;
        }

        public void DismissDialog()
        {
            // Both showing and dismissing are posted to the main thread, so this acts on whatever
            // dialog the field holds when the posted action runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dispose();
                }
            });
        }

        /// <summary>
        /// Unlike ShowError, this calls DialogUtil on the caller's thread.
        /// </summary>
        public void ShowErrorDialog(string title, string message)
        {
            DialogUtil.ShowDialog(title, message);
        }

        public void ShowProgressDialog(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog = DialogUtil.ShowProgress(message);
            });
        }

        public void ShowError(string title, string errorMsg)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DialogUtil.ShowDialog(title, errorMsg);
            });
        }
    }
}
