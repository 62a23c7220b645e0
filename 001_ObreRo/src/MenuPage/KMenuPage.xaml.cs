/*
 * Side menu page for a master-detail layout, showing the driver's details and switching the detail
 * page when a menu item is tapped. The constructor builds the view model and passes the page in
 * twice, as the view (driver-detail setters) and as the delegate (dialogs and navigation), so the
 * model can call back into the page. Logout goes from a confirmation dialog to a connectivity
 * check to the view model. The progress dialog is shared between ShowProgressDialog and
 * DismissDialog through a single field.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using ObreRo.Views;
using Plugin.Connectivity;
using ObreRo.Views.Earning;
using ObreRo.Views.Rank;
using Prism.Navigation;
using Xamarin.Essentials;

namespace ObreRo.MenuPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KMenuPage : ContentPage, KMenuPage.IMenuView, KMenuPage.IMenuPageDelegate
    {

        readonly KMenuPageViewModel model;
        /// <summary>
        /// Holds the most recent progress dialog so DismissDialog can close it; showing another
        /// replaces the reference.
        /// </summary>
        IProgressDialog dialog;
        IAppContext _appContext;
        INavigationService _navigationService;

        public KMenuPage(IAppContext appContext, INavigationService navigationService)
        {
            _appContext = appContext;
            _navigationService = navigationService;
            // InitializeComponent creates the named controls that the setters write to, so it runs
            // before the view model is created and before SetVersion.
            InitializeComponent();
            model = new KMenuPageViewModel(_appContext, this, this);
            SetVersion();
        }

        public void SetDriverPic(string url) => driverPic.Source = url;

        void LogoutClicked(object sender, EventArgs e)
        {
            DialogUtil.ShowDialog("Confirmation", "Are you sure you want to logout?", "Logout", "Cancel", Logout);
        }

        void UnderConstructionItemClicked(object sender, EventArgs e)
        {
            // Expects this page to be the master of a MasterDetailPage and the tap to carry a
            // string parameter; hiding the menu happens for every tap.
            var parent = Parent as MasterDetailPage;
            var eventArgs = e as TappedEventArgs;
            parent.IsPresented = false;

            // Each match wraps its page in a new NavigationPage, replacing the whole previous
            // detail stack; an unmatched parameter leaves Detail unchanged.
            if (eventArgs.Parameter as string == "Home")
            {
                parent.Detail = new NavigationPage(_appContext.GetDashboardPage());
            }
            else if (eventArgs.Parameter as string == "Earnings")
            {
                parent.Detail = new NavigationPage(new EarningPage(_navigationService));
            }
            else if (eventArgs.Parameter as string == "Shifts")
            {
                parent.Detail = new NavigationPage(new ShiftListPage(_navigationService));
            }
            else if (eventArgs.Parameter as string == "Rank")
            {
                parent.Detail = new NavigationPage(new RankLocationMapPage(_navigationService));
            }
            else if (eventArgs.Parameter as string == "QRCode")
            {
                parent.Detail = new NavigationPage(new RankLocationMapPage(_navigationService));
            }
            else if(eventArgs.Parameter as string == "LeaveManagment")
            {
                parent.Detail = new NavigationPage(new LeaveManagmentPage());
            }
        }

        public async Task NavigateToLoginAsync()
        {
            // The leading slash makes Prism navigate absolutely, resetting the stack to the login
            // page.
            await _navigationService.NavigateAsync("/LoginSelectionPage");
        }

        /// <summary>
        /// Callback from the confirmation dialog; Cancel passes false and nothing happens.
        /// </summary>
        void Logout(bool shouldLogout)
        {
            if (shouldLogout)
            {
                // Offline, only a toast is shown and the view model is never asked to log out.
                if(!CrossConnectivity.Current.IsConnected)
                {
                    ToastUtil.Show("No Internet Connection Available");
                    return;
                }
                model.LogoutClicked();
            }
        }

        public void DismissDialog()
        {
            // The check lets this be called when no progress dialog was shown or it has already
            // closed.
            if (dialog != null && dialog.IsShowing)
                dialog.Dispose();
        }

        public void ShowErrorDialog(string title, string message)
        {
            DialogUtil.ShowDialog(title, message);
        }

        public void ShowProgressDialog(string message)
        {
            dialog = DialogUtil.ShowProgress(message);
        }

        public void SetDriverId(string _driverId) => driverId.Text = _driverId;

        public void SetDriverName(string name) => driverName.Text = name;

        public void SetDriverPhone(string phone) => driverPhone.Text = phone;

        /// <summary>
        /// Reads the installed app version through Xamarin.Essentials.
        /// </summary>
        public void SetVersion() => version.Text = "Version " + AppInfo.VersionString;

        /// <summary>
        /// Callbacks the view model uses for dialogs and navigation, implemented by this page.
        /// </summary>
        public interface IMenuPageDelegate
        {
            void ShowErrorDialog(string title, string errorMessage);
            void ShowProgressDialog(string message);
            void DismissDialog();
            Task NavigateToLoginAsync();
        }

        /// <summary>
        /// Setters the view model uses to fill the driver header.
        /// </summary>
        public interface IMenuView
        {
            void SetDriverPic(string url);
            void SetDriverId(string driverId);
            void SetDriverName(string name);
            void SetDriverPhone(string phone);
        }
    }

}
