/*
 * Lets the user pick a login role and a server environment, then opens the driver login modally
 * and receives the login results as its delegate. Each role tap stores a code under the
 * ContextName preference and calls openLoginView. openLoginView pushes DriverLoginPage with a
 * LoginViewModel built from the view model's delegate, which OnBindingContextChanged sets to this
 * page, and its navigation service. The login flow then calls back into ShowProgressDialog,
 * ShowError, SetAppContext and NavigateToDashboardAsync. SetAppContext must run before
 * NavigateToDashboardAsync, which reads the stored context's Name.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ObreRo.Login;
using ObreRo.LoginPage;
using ObreRo.MenuPage;
using Plugin.FirebasePushNotification;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ObreRo.ViewModels;



namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSelectionPage : ContentPage, IDriverLoginPageDelegate
    {
        /// <summary>
        /// Kept so DismissDialog can close the progress dialog opened by ShowProgressDialog; each
        /// new call replaces it.
        /// </summary>
        IProgressDialog dialog;
        LoginSelectionViewModel model;

        IAppContext _appContext;

        string _appContextName = "";

        /// <summary>
        /// Set by openLoginView and cleared only in OnAppearing, so repeated taps push a single
        /// login page until this page appears again.
        /// </summary>
        bool isAlreadyClicked;
        private int tapCount = 0;
        private const int RequiredTaps = 5;
        public LoginSelectionPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Null when the binding context is another type; openLoginView reads it again before
            // use.
            model = BindingContext as LoginSelectionViewModel;
            EnvoirmentStack.IsVisible = false;
            LiveButton.BackgroundColor = Color.Green;
            LiveButton.TextColor = Color.White;
            // Live is the default, matching the green Live button set above.
            EnvironmentConfig.SelectedEnvironment = EnvironmentType.Live;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // openLoginView hands model._del to LoginViewModel, so this assignment is what routes
            // login callbacks back to this page.
            if (BindingContext is LoginSelectionViewModel vm) vm._del = this;
        }

        protected override void OnAppearing()
        {
            isAlreadyClicked = false;
            // Push registration is requested only while no FCM token is stored in the app
            // properties.
            if (!App.Current.Properties.ContainsKey(App.FCM_TOKEN))
            {
                CrossFirebasePushNotification.Current.RegisterForPushNotifications();
            }
        }
        private void OnToggleClicked(object sender, EventArgs e)
        {
            Button selectedButton = sender as Button;

            // All three buttons are reset first and only the sender is highlighted; a sender
            // matching none of them leaves all gray and the server URL unchanged.
            DevButton.BackgroundColor = StageButton.BackgroundColor = LiveButton.BackgroundColor = Color.LightGray;
            DevButton.TextColor = StageButton.TextColor = LiveButton.TextColor = Color.Black;

            if (selectedButton == DevButton)
            {
                EnvironmentConfig.setSelectedServerUrl(EnvironmentType.Dev);
                DevButton.BackgroundColor = Color.Green;
                DevButton.TextColor = Color.White;
            }
            else if (selectedButton == StageButton)
            {
                EnvironmentConfig.setSelectedServerUrl(EnvironmentType.Stage);
                StageButton.BackgroundColor = Color.Green;
                StageButton.TextColor = Color.White;
            }
            else if (selectedButton == LiveButton)
            {
                EnvironmentConfig.setSelectedServerUrl(EnvironmentType.Live);
                LiveButton.BackgroundColor = Color.Green;
                LiveButton.TextColor = Color.White;
            }

            EnvoirmentStack.IsVisible = false;
        }

        //Env Change
        void OnLabelTapped(object sender, EventArgs e)
        {
            // With RequiredTaps of 5, the fifth tap takes tapCount to 5, which passes the check
            // and resets the count to 0.
            tapCount++;
            if (tapCount >= RequiredTaps)
            {
                tapCount = 0;
                EnvoirmentStack.IsVisible = false;
            }
        }


        void BusDriverLoginTapped(object sender, EventArgs e)
        {
            // The three role handlers differ only in the code stored here before opening the same
            // login view.
            Preferences.Set("ContextName", "R");
            openLoginView();
        }

        async Task openLoginView()
        {
            if (isAlreadyClicked)
            {
                return;
            }
            isAlreadyClicked = true;
            try
            {
                model = BindingContext as LoginSelectionViewModel;

                // Any exception is only written to the console, and isAlreadyClicked stays set.
                await Navigation.PushModalAsync(new DriverLoginPage(new LoginViewModel(model._del, this.model.NavigationService)));
            }
            catch (Exception exc)
            {
                Console.WriteLine("Exception" + exc.Message);
            }
        }

        //Taxi
        void TaxiDriverLoginTapped(object sender, EventArgs e)
        {
            Preferences.Set("ContextName", "M");
            openLoginView();
        }

        //supervisor Login

        void SupervisorLoginTapped(object sender, EventArgs e)
        {
            Preferences.Set("ContextName", "S");
            openLoginView();
        }

        public async Task NavigateToDashboardAsync(IAppContext appContext, INavigationService navigationService)
        {
            DismissDialog();
            ToastUtil.Show("Successfully Logged in");
            // For that context name, Prism navigates by an absolute URI starting with "/".
            // Otherwise a master-detail page is built by hand and set as MainPage directly.
            if (_appContext.Name == "DratabexApp")
            {
                await navigationService.NavigateAsync("/CustomMasterDetailPage/NavigationPage/MyTabbedPage");
            }
            else
            {
                // The menu gets the same context and navigation service, and the detail page wraps
                // the context's own dashboard page.
                var masterPage = new MasterDetailPage()
                {
                    Master = new KMenuPage(appContext, navigationService)
                    {
                        IconImageSource = "menu_ico",
                        Title = " "
                    },
                    Detail = new NavigationPage(appContext.GetDashboardPage())
                    {
                        Title = "HOME",
                        BarTextColor = Color.Black,
                        BarBackgroundColor = Color.White
                    }
                };
                Application.Current.MainPage = masterPage;
            }
        }

        public void ShowError(string errorMsg)
        {
            ToastUtil.Show(errorMsg);
        }

        public void ShowError(string title, string errorMsg)
        {
            DialogUtil.ShowDialog(title, errorMsg);
        }

        /// <summary>
        /// Success produces no UI here; NavigateToDashboardAsync shows its own toast.
        /// </summary>
        public void ShowSuccess(string successMsg)
        {
        }

        public void DismissDialog()
        {
            // Disposes only a dialog that is still showing, so calling this with no dialog does
            // nothing.
            if (dialog != null && dialog.IsShowing)
            {
                dialog.Dispose();
            }
        }

        public void ShowProgressDialog(string message)
        {
            dialog = DialogUtil.ShowProgress(message);
        }

        public void SetAppContext(IAppContext appContext)
        {
            _appContext = appContext;

        }
    }
}
