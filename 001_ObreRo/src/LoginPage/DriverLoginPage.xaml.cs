/*
 * Code-behind for a driver login page. It checks connectivity, picks an app context name from
 * stored preferences, and passes the entered ID and password to the view model. The view model
 * reports back through the delegate methods: errors, progress dialogs and the app context.
 * SetAppContext must run before NavigateToDashboardAsync, which reads the stored context's name.
 * It then either navigates with Prism or replaces the application's main page with a master-detail
 * menu.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRo.Login;
using Prism.Unity;
using Xamarin.Essentials;
using Prism.Navigation;
using Acr.UserDialogs;
using Plugin.FirebasePushNotification;
using Application = Xamarin.Forms.Application;
using Plugin.Connectivity;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Effects;
using ObreRo.MenuPage;

namespace ObreRo.LoginPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DriverLoginPage : ContentPage, IDriverLoginPageDelegate
	{
        #region Variables

        /// <summary>
        /// Comes from BindingContext in the parameterless constructor, or from the caller in the
        /// other constructor; the "as" cast leaves it null if the binding context is not a
        /// LoginViewModel.
        /// </summary>
        private readonly LoginViewModel model;

        private IAppContext _appContext;
        /// <summary>
        /// Holds the latest progress dialog so DismissDialog can dispose it; each
        /// ShowProgressDialog call overwrites it.
        /// </summary>
        private IProgressDialog dialog;
        /// <summary>
        /// Starts false, so the password entry begins masked.
        /// </summary>
        private bool showPassword = false;


        #endregion
        #region Properties
        /// <summary>
        /// Fractions of screen height in device-independent units; for a height of 800, TitleSize
        /// is 600, TextEntrySize 200 and empityScreen 40.
        /// </summary>
        public float TitleSize
        {
            get
            {
                return (float)(Constant.ScreenHeight * 0.75);
            }
        }
        public float TextEntrySize
        {
            get
            {
                return (float)(Constant.ScreenHeight * 0.25);
            }
        }
        public float empityScreen
        {
            get
            {
                return (float)(Constant.ScreenHeight * 0.05);
            }
        }
        #endregion
        #region Struct

        public struct Constant
        {
            /// <summary>
            /// Pixel size divided by display density, computed once on first static access; 1920 px
            /// at density 3 gives 640.
            /// </summary>
            public static double ScreenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            public static double ScreenHeight = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
        }

        #endregion
        #region Methods
        string _appContextName = "";


        public DriverLoginPage ()
		{
            InitializeComponent();
            model = BindingContext as LoginViewModel;
            // Requests push registration only while no FCM token is stored in the application
            // properties.
            if (!Application.Current.Properties.ContainsKey(App.FCM_TOKEN))
            {
                CrossFirebasePushNotification.Current.RegisterForPushNotifications();
             }
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one skips push registration.
        /// </summary>
        public DriverLoginPage(LoginViewModel vm) {
            InitializeComponent();
            this.model = vm;
        }

        
        public async Task NavigateToDashboardAsync(IAppContext appContext, INavigationService navigationService)
        {
            DismissDialog();
            ToastUtil.Show("Successfully Logged in");

            // Branches on the context saved by SetAppContext, so that must have run first.
            if (_appContext.Name == "DratabexApp")
            {
                await navigationService.NavigateAsync($"/CustomMasterDetailPage/{nameof(NavigationPage)}/MyTabbedPage");
                return;
            }
            // Any other context gets a menu as master and the context's dashboard, wrapped in a
            // navigation page, as detail.
            MasterDetailPage masterPage = new MasterDetailPage()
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


        protected override async void OnAppearing()
        {
            // When a driver is already logged in, the platform service is asked to finish the app;
            // the null-conditional call does nothing if no implementation is registered.
            if (_appContext != null && await _appContext.IsDriverLoggedIn())
            {
                DependencyService.Get<IFinishApp>()?.FinishKDApp();
            }

            TitleLable.Text = model.setLableTitle();
            

        }

        async void LoginClicked(object sender, EventArgs e)
        {
            if(!CrossConnectivity.Current.IsConnected)
            {
                ShowError("No Internet Connection Available");
                return;
            }
            var context = Preferences.Get("ContextName", "");
            // Any stored value other than "M", including the empty default when nothing is saved,
            // selects DratabexApp.
            _appContextName = (context == "M") ? "RalmeniaApp" : "DratabexApp";
            model.LoginClicked(_appContextName,driverId.Text, password.Text);
        }

        #endregion
        #region DriverLoginPageDelegate
        
        public void ShowError(string errorMsg)
        {
            ToastUtil.Show(errorMsg);
        }

        public void ShowError(string title, string errorMsg)
        {
            DialogUtil.ShowDialog(title, errorMsg);
        }

        public void ShowSuccess(string successMsg)
        {

        }

        public void DismissDialog()
        {
            // Disposes only a dialog that is still showing; the reference stays set afterwards.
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

        public async void backButtonClicked(object sender, EventArgs e)
        {
          
            await Navigation.PopModalAsync();

        }

        public async void showPasswordButtonClicked(object sender, EventArgs e)
        {
            // Flipping the flag unmasks the entry and swaps the icon in step.
            showPassword =! showPassword;
            password.IsPassword = !showPassword;
            showPasswordButton.Source = showPassword ? "showPassword.png": "hidePassword.png";
        }

        private void OnModeSelectorButtonClicked(object sender, EventArgs e)
        {
        }

        #endregion

    }
}
