/*
 * Backs a login screen. The login command reads the stored "ContextName" preference, where "M"
 * gives RalmeniaApp and anything else gives DratabexApp, and passes that name with the bound
 * DriverID and Password to LoginClicked. LoginClicked builds or reuses an IAppContext through
 * AppContextRouter, validates both fields, clears local shift and trip data when a different
 * driver was stored, and then calls the context's LoginAsync. All dialogs and the dashboard
 * navigation go through the _del page delegate, which must be assigned before any login runs. Text
 * sizes are fractions of the screen height in device-independent units.
 */
using Acr.UserDialogs;
using ObreRo.Extensions;
using ObreRo.LoginPage;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.Utils;
using ObreRo.ViewModels;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObreRo.Login
{
    public class LoginSelectionViewModel : BaseViewModel
    {
        /// <summary>
        /// LoginClicked and both login callbacks call this delegate without checking for null, so
        /// it must be set before the login command can run.
        /// </summary>
        public IDriverLoginPageDelegate _del;
        public INavigationService context;
        /// <summary>
        /// Kept across login attempts and rebuilt only when the requested context name differs from
        /// its Name.
        /// </summary>
        private IAppContext _appContext;
        private string contextName;
        private string versionName;
        private string driverID;
        private string password;

        /// <summary>
        /// As in LoginViewModel, a missing context falls back to DratabexApp, so the empty-context
        /// check never fires through this command.
        /// </summary>
        public DelegateCommand LoginCommand => new DelegateCommand(() =>
        {
            String contextname = Preferences.Get("ContextName", "");
            ContextName = (contextname == "M") ? "RalmeniaApp" : "DratabexApp";
            LoginClicked(ContextName, DriverID, Password);
        });
        /// <summary>
        /// Reads the stored context, maps it the same way LoginCommand does, and writes the same
        /// raw value back. The command's string argument is not used, so the only effect is to
        /// refresh ContextName.
        /// </summary>
        public DelegateCommand<string> ModeSelectorCommand => new DelegateCommand<string>(name => {
            String contextname = Preferences.Get("ContextName", "");
            ContextName = (contextname == "M") ? "RalmeniaApp" : "DratabexApp";
            Preferences.Set("ContextName", contextname);
        });
        public string ContextName
        {
            get { return contextName; }
            set { SetProperty(ref contextName, value); }
        }

        public string VersionName
        {
            get { return versionName; }
            set { SetProperty(ref versionName, value); }
        }
        public string DriverID
        {
            get { return driverID; }
            set
            {
                SetProperty(ref driverID, value);
            }
        }

        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        /// <summary>
        /// The static fields read the main display once, on the struct's first use, and keep those
        /// values afterwards. Dividing pixels by density gives device-independent units: for
        /// example, 1920 px at density 3 gives 640.
        /// </summary>
        public struct Constant
        {
            public static double ScreenWidth = (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density);
            public static double ScreenHeight = (DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density);
        }

        /// <summary>
        /// With a 640-unit-high screen this gives 448 for the title, 160 for text entries and about
        /// 44.8 for empityScreen.
        /// </summary>
        public float TitleSize => (float)(Constant.ScreenHeight * 0.7);

        public float TextEntrySize => (float)(Constant.ScreenHeight * 0.25);

        public float empityScreen => (float)(Constant.ScreenHeight * 0.07);

        // _del is set by LoginSelectionPage when it gets this view model.
        public LoginSelectionViewModel(INavigationService navigationService) : base(navigationService)
        {
            context = navigationService;
            // Produces a label such as "Version " followed by the app's version string.
            VersionName = "Version " + Xamarin.Essentials.AppInfo.VersionString;
        }
        /// <summary>
        /// Because this method is async void, callers cannot await it. The try/catch keeps any
        /// exception from the context setup, validation, local cleanup or awaited login inside the
        /// method; the catch only closes the dialog and shows no message.
        /// </summary>
        public async void LoginClicked(string appContextName, string driverId, string password)
        {
            if (String.IsNullOrWhiteSpace(appContextName))
            {
                _del.ShowError("Please choose if you're a taxi or bus driver.");
                return;
            }

            try
            {
                // Reusing the context keeps any state it holds between attempts with the same app
                // name.
                if (_appContext == null || _appContext.Name != appContextName)
                {
                    _appContext = AppContextRouter.CreateAppContext(NavigationService, appContextName);
                }

                Log.Print("\nDriver Id: " + driverId);

                StringUtils str = new StringUtils();
                StringUtils.ValidationResult driverIDRes = str.IsDriverIdValid(driverId);
                StringUtils.ValidationResult passwordRes = str.IsPasswordValid(password);
                // Both checks always run. If both fail, only the driver ID error is shown.
                if (driverIDRes.IsValid && passwordRes.IsValid)
                {
                    _del.ShowProgressDialog("Logging In ...");
                    // If the stored driver's EmployeeId differs from the ID entered, the previous
                    // driver's local data is cleared before the server call. The same ID keeps
                    // that data. No stored driver, or no table at all, also skips the cleanup.
                    if (DbManager.Instance.TableExists<DratabexDriver>())
                    {
                        var currentDriver = DbManager.Instance.FirstOrDefault<DratabexDriver>();
                        if (currentDriver != null && currentDriver.EmployeeId != driverId)
                        {
                            DeleteAll();
                        }
                    }
                    await LoginToServerAsync(_appContext, driverId, password);
                }
                else if (!driverIDRes.IsValid)
                {
                    _del.ShowError(driverIDRes.ErrorMsg);
                }
                else if (!passwordRes.IsValid)
                {
                    _del.ShowError(passwordRes.ErrorMsg);
                }
            }
            catch (Exception)
            {
                _del.DismissDialog();
            }
        }

        /// <summary>
        /// The success callback receives a status string. "ERROR" is handled as rejected
        /// credentials: the error is shown and the dialog closed. Any other status stores the
        /// context on the delegate and queues the dashboard navigation on the main thread. The
        /// callback returns without waiting for that navigation to finish.
        /// </summary>
        async Task LoginToServerAsync(IAppContext appContext, string driverId, string pin)
        {
            await appContext.LoginAsync(driverId, pin, successAction: (status) =>
            {
                if(status == "ERROR")
                {
                    _del.ShowError(status, "Invalid Login Id or Password.");
                    _del.DismissDialog();
                    return Task.CompletedTask;
                }
                // This passes the _appContext field, while navigation uses the parameter. When
                // called from LoginClicked the two are the same object.
                _del.SetAppContext(_appContext);
                Device.BeginInvokeOnMainThread(async () =>
                {

                    await _del.NavigateToDashboardAsync(appContext, NavigationService);
                });
                return Task.CompletedTask;
            }, errorAction: (title, message) =>
            {
                _del.DismissDialog();
                _del.ShowError(title, message);
                return Task.CompletedTask;
            });
        }
        /// <summary>
        /// Wipes the previous driver's local state: the shift preferences, the home data and the
        /// trip status tables are dropped, and the passenger tables are emptied.
        /// </summary>
        private void DeleteAll()
        {
            // TripAlreadyInProgress is removed only when HasShiftStarted is present.
            if (Preferences.ContainsKey("HasShiftStarted"))
            {
                Preferences.Remove("HasShiftStarted");
                Preferences.Remove("TripAlreadyInProgress");
            }
            if (DbManager.Instance.TableExists<DTOHomeViewModel>())
            {
                DbManager.Instance.DropTable<DTOHomeViewModel>();
            }
            if (DbManager.Instance.TableExists<DTOAssignedPassengersViewModel>())
            {
                // Dropping and then recreating the table leaves it present but empty, so later
                // reads find a table with no rows.
                DbManager.Instance.DropTable<DTOAssignedPassengersViewModel>();
                DbManager.Instance.CreateTable<DTOAssignedPassengersViewModel>();
            }
            if (DbManager.Instance.TableExists<DTOAllPassengersViewModel>())
            {
                DbManager.Instance.DropTable<DTOAllPassengersViewModel>();
                DbManager.Instance.CreateTable<DTOAllPassengersViewModel>();
            }
            if (DbManager.Instance.TableExists<DTOTripStatus>())
            {
                DbManager.Instance.DropTable<DTOTripStatus>();
            }
            if (DbManager.Instance.TableExists<DTOAttendance>())
            {
                DbManager.Instance.CreateTable<DTOAttendance>();
            }
            if (DbManager.Instance.TableExists<DTOTripStatus>())
            {
                DbManager.Instance.CreateTable<DTOTripStatus>();
            }
        }
    }
}
