using System;
using System.Threading.Tasks;
using ObreRo.LoginPage;
using ObreRo.Model;
using ObreRo.Model.Database;
using ObreRo.Network;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
namespace ObreRo
{
    public class MainPage : ContentPage, IMainPageDelegate
    {
        protected readonly MainPageViewModel model;
        private Acr.UserDialogs.IProgressDialog dialog;

        public MainPage()
        {
            // The as cast gives null when the binding context is not a MainPageViewModel, so model
            // can be null here.
            model = BindingContext as MainPageViewModel;

            // Runs each time this page is constructed.
            CrossFirebasePushNotification.Current.RegisterForPushNotifications();
        }

        public async Task NavigateToDashboardAsync(IAppContext appContext)
        {
            // Navigate to dashboard if driver is logged in already
            ToastUtil.Show("Successfully Logged in");
            // The dashboard goes in below this page, and removing this page keeps back navigation
            // from returning to the startup page.
            Navigation.InsertPageBefore(appContext.GetDashboardPage(), this);
            Navigation.RemovePage(this);
        }

        public async Task NavigateToLogin()
        {
            // Navigate to login if driver is not logged in
            ToastUtil.Show("Please Log in");
            Log.Print("Navigation.NavigationStack.Count: " + Navigation.ModalStack.Count);
            await Navigation.PushModalAsync(new DriverLoginPage());
        }

        public void DismissDialog()
        {
            // Disposing the progress dialog is what closes it; the IsShowing check skips a dialog
            // that is already closed.
            if (dialog != null && dialog.IsShowing)
            {
                dialog.Dispose();
            }
        }

        public void ShowProgressDialog(string message)
        {
            // Overwrites any earlier reference, so DismissDialog only closes the latest dialog.
            dialog = DialogUtil.ShowProgress(message);
        }
    }
}
