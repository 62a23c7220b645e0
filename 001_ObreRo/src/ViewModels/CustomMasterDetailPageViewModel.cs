/*
 * Drives the side menu of the master-detail shell. On construction it reads shift and context
 * flags from Preferences and the first stored driver record from the local database, fills the
 * bound profile fields and decides which menu entries are visible. Menu taps reach NavigateAsync
 * through OnNavigateCommand as page names, apart from the LOGOUT marker. Logout runs either after
 * a confirmed dialog or on a messaging-center message from HomeFacade; both paths share the
 * App.isAlreadyLogedOut flag, clear stored credentials and local data, and reset navigation to the
 * login selection page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using ObreRo.Facade;
using ObreRo.Model;
using Prism.Services;
using System.Timers;
using Acr.UserDialogs;
using Xamarin.CommunityToolkit.Helpers;

namespace ObreRo.ViewModels
{
    public class CustomMasterDetailPageViewModel : BaseViewModel
    {

        private readonly INavigationService navigationService;
        private string driverName;
        private int driverRole;
        private string driverPin;
        private string driverPhone;
        private string driverPic;
        /// <summary>
        /// Mirrors the HasShiftStarted preference; logout is refused while it is true.
        /// </summary>
        private bool isShiftInProgress;
        /// <summary>
        /// True when the stored ContextName preference equals "S"; it selects the supervisor
        /// picture path and hides the fuel entry.
        /// </summary>
        private bool isSupervisor;
        private readonly IHomeFacade homeFacade;
        private bool showSurvey;
        private bool showLeavesManagment;
        private bool showHome;
        private bool showQRCode;
        private bool showFule;
        public DelegateCommand<string> OnNavigateCommand { get; set; }
        
        public string DriverName
        {
            get { return driverName; }
            set
            {
                SetProperty(ref driverName, value);
            }
        }

        public int DriverRole
        {
            get { return driverRole; }
            set
            {
                SetProperty(ref driverRole, value);
            }
        }
        public string DriverPin
        {
            get { return driverPin; }
            set
            {
                SetProperty(ref driverPin, value);

            }
        }
        public string DriverPhone
        {
            get { return driverPhone; }
            set
            {
                SetProperty(ref driverPhone, value);
            }
        }
        public string DriverPic
        {
            get { return driverPic; }
            set
            {
                SetProperty(ref driverPic, value);

            }
        }

        /// <summary>
        /// Built on every read from the installed app version, so it needs no backing field or
        /// change notification.
        /// </summary>
        public string VersionStr
        {
            get { return $"Made with love (Dratevo) Technologies V {AppInfo.VersionString}"; }
        }
        public bool IsShiftInProgress
        {
            get { return isShiftInProgress; }
            set
            {
                SetProperty(ref isShiftInProgress, value);
            }
        }
        public bool IsSupervisor
        {
            get { return isSupervisor; }
            set
            {
                SetProperty(ref isSupervisor, value);
            }
        }

        public bool ShowSurvey
        {
            get { return showSurvey; }
            set
            {
                SetProperty(ref showSurvey, value);
            }
        }

        public bool ShowLeavesManagment
        {
            get { return showLeavesManagment; }
            set
            {
                SetProperty(ref showLeavesManagment, value);
            }
        }

        public bool ShowHome
        {
            get { return showHome; }
            set
            {
                SetProperty(ref showHome, value);
            }
        }

        public bool ShowQRCode
        {
            get { return showQRCode; }
            set
            {
                SetProperty(ref showQRCode, value);
            }
        }
        public bool ShowFule
        {
            get { return showFule; }
            set
            {
                SetProperty(ref showFule, value);
            }
        }

        public CustomMasterDetailPageViewModel(INavigationService navigationService, IHomeFacade homeFacade) : base(navigationService)
        {

            isShiftInProgress = Preferences.Get("HasShiftStarted", false);
            isSupervisor = Preferences.Get("ContextName", string.Empty) == "S";

            showHome = true;
            showQRCode = true;
            showFule = true;

            this.navigationService = navigationService;
            this.homeFacade = homeFacade;

            OnNavigateCommand = new DelegateCommand<string>(NavigateAsync);

            // Takes the first stored driver row; with none, driverObj is null and the
            // null-conditional reads below leave name, phone and PIN null and the role 0.
            var driverObj = DbManager.Instance.FirstOrDefault<DratabexDriver>(null);
            DriverName = driverObj?.Name;
            DriverPhone = driverObj?.PhoneNo;
            DriverPin = driverObj?.EmployeeId;
            // Picture URL is server URL, then role path, then driver Id; a supervisor with Id 42
            // gets SelectedServerUrl + DRATABEX_SUPERVISOR_URL + "42". With no driver row the Id
            // concatenates as empty, leaving only the path prefix.
            DriverPic = EnvironmentConfig.SelectedServerUrl + (IsSupervisor == false ? Config.DRATABEX_DRIVER_URL + driverObj?.Id :
                Config.DRATABEX_SUPERVISOR_URL + driverObj?.Id);

            DriverRole = driverObj?.DriverRole ?? 0;

            #region Back Navigation fields

            // Role 1 shows home and survey only; any other role shows home and QR code, plus fuel
            // for non-supervisors. Leaves management is hidden either way.
            if (DriverRole == 1)
            {
                ShowFule = false;
                ShowHome = true;
                ShowQRCode = false;
                ShowSurvey = true;
                ShowLeavesManagment = false;
            }
            else
            {
                ShowFule = IsSupervisor == false;
                ShowHome = true;
                ShowQRCode = true;
                ShowSurvey = false;
                ShowLeavesManagment = false;
            }
            #endregion

            // Drops any earlier subscription of this instance to the same message key before
            // subscribing, so the handler is registered at most once per instance.
            MessagingCenter.Unsubscribe<HomeFacade>(this, "Invalid Login Id or Password.");
            MessagingCenter.Subscribe<HomeFacade>(this, "Invalid Login Id or Password.", (sender) =>
            {
                Logout(true);
            });
        }

        /// <summary>
        /// Empty input is ignored, LOGOUT is checked against the shift state and confirmed by
        /// dialog, and any other value is navigated to as a relative URI on the current stack.
        /// </summary>
        private async void NavigateAsync(string page)
        {

            if (string.IsNullOrEmpty(page))
                return;

            if (page == "LOGOUT")
            {
                // Re-reads the preference so a shift started or ended after construction is seen
                // by the check below.
                isShiftInProgress = Preferences.Get("HasShiftStarted", false);
                if (IsShiftInProgress)
                {
                    ToastUtil.Show("Please end the on going shift first");
                    return;
                }

                // LogoutFromApp is the dialog callback and proceeds only when it receives true.
                DialogUtil.ShowDialog("Confirmation", "Are you sure you want to logout?", "Logout", "Cancel", LogoutFromApp);
                return;
            }

            await navigationService.NavigateAsync(new Uri(page, UriKind.Relative));
        }

        /// <summary>
        /// Forced logout raised by the messaging-center message; unlike LogoutFromApp it shows a
        /// session timeout dialog before navigating.
        /// </summary>
        private async void Logout(bool shouldLogout)
        {
            if (shouldLogout)
            {
                // The static flag lets repeated triggers, from here or from LogoutFromApp, clear
                // data and navigate only once; it is set before any clearing starts.
                if (App.isAlreadyLogedOut)
                    return;
                App.isAlreadyLogedOut = true;
                SecureStorage.Remove("token");
                SecureStorage.RemoveAll();
                this.homeFacade.clearAllAttendenceDate();
                this.homeFacade.ClearAllLocalStorageData();
                // Dialog and navigation are posted to the main thread, where UI work runs; the
                // leading slash makes Prism reset the navigation stack to the login selection
                // page.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DialogUtil.ShowDialogWithOk("Session Timeout", "Please login to continue");
                    await navigationService.NavigateAsync("/LoginSelectionPage");
                });
            }
        }

        /// <summary>
        /// Returns unless the dialog answered true, then follows the same once-only clearing as
        /// Logout but navigates without the timeout dialog.
        /// </summary>
        private async void LogoutFromApp(bool shouldLogout)
        {
            if (!shouldLogout)
                return;
            if (App.isAlreadyLogedOut)
                return;
            App.isAlreadyLogedOut = true;
            SecureStorage.Remove("token");
            SecureStorage.RemoveAll();
            this.homeFacade.clearAllAttendenceDate();
            this.homeFacade.ClearAllLocalStorageData();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await navigationService.NavigateAsync("/LoginSelectionPage");
            });
        }
    }
}
