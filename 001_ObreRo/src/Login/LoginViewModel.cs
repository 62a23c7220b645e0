/*
 * Drives the driver login screen, with the page delegate injected through the constructor and a
 * title chosen from the stored context. The login command maps the "ContextName" preference to an
 * app context name. LoginClicked validates input and wipes local data when a different driver was
 * stored. LoginToServerAsync then calls the context's LoginAsync and, on success, marks the app as
 * logged in and navigates to the dashboard on the main thread. Separately, organization
 * configuration can be fetched from DratabexApi and written to the local database, keeping one row
 * per OrgUnitId.
 */
using Acr.UserDialogs;
using ObreRo.LoginPage;
using ObreRo.Model.Database;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.UIUtils;
using ObreRo.Utils;
using ObreRo.ViewModels;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObreRo.Login
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Assigned once in the constructor. Every dialog and the dashboard navigation go through
        /// it.
        /// </summary>
        private readonly IDriverLoginPageDelegate _del;
        /// <summary>
        /// Kept across login attempts and rebuilt only when the requested context name differs from
        /// its Name.
        /// </summary>
        private IAppContext _appContext;
        private string titleValue;
        private string contextName;
        private string driverID;
        private string password;

        /// <summary>
        /// A new command is created on every property read. Any stored context other than "M" maps
        /// to DratabexApp, so ContextName is never empty here and the empty-context check in
        /// LoginClicked does not fire from this path.
        /// </summary>
        public DelegateCommand LoginCommand => new DelegateCommand(() =>
        {
            String contextname = Preferences.Get("ContextName", "");
            ContextName = (contextname == "M") ? "RalmeniaApp" : "DratabexApp";           
            LoginClicked(ContextName, DriverID, Password);
        });

        /// <summary>
        /// Re-reads the stored context, sets ContextName from it and writes the same raw value
        /// back. The string argument is not used.
        /// </summary>
        public DelegateCommand<string> ModeSelectorCommand => new DelegateCommand<string>(name => {
            String contextname = Preferences.Get("ContextName", "");
            ContextName = (contextname == "M") ? "RalmeniaApp" : "DratabexApp";
            Preferences.Set("ContextName", contextname);
        });    
        public string TitleValue
        {
            get { return titleValue; }
            set { SetProperty(ref titleValue, value); }
        }

        public string ContextName
        {
            get { return contextName; }
            set { SetProperty(ref contextName, value); }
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
        /// The static fields read the main display once, on first use, and do not follow later
        /// changes. Pixels divided by density give device-independent units: for example, 1920 px
        /// at density 3 gives 640.
        /// </summary>
        public struct Constant
        {
            public static double ScreenWidth = (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density);
            public static double ScreenHeight = (DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density);
        }

        /// <summary>
        /// With a 640-unit-high screen this gives 480 for the title, 160 for text entries and 32
        /// for empityScreen.
        /// </summary>
        public float TitleSize => (float)(Constant.ScreenHeight * 0.75);

        public float TextEntrySize => (float)(Constant.ScreenHeight * 0.25);

        public float empityScreen => (float)(Constant.ScreenHeight * 0.05);

        public LoginViewModel(IDriverLoginPageDelegate mainPageDelegate, INavigationService navigationService) : base(navigationService)
        {
            _del = mainPageDelegate;
        }
        /// <summary>
        /// A missing key or any value other than "M" or "S" gives the bus driver title. "S" shows
        /// the supervisor title, but LoginCommand still maps it to DratabexApp, just like the bus
        /// case.
        /// </summary>
        public string setLableTitle()
        {
            string contextString = Preferences.Get("ContextName", "");
            switch (contextString)
            {
                case "M":                
                    return "Login as Taxi Driver";                
                case "S":                
                    return "Login as Supervisor";                
                default:
                    return "Login as Bus Driver";
            }
        }
        /// <summary>
        /// Because this method is async void, callers cannot await it. Exceptions from the context
        /// setup, validation, local cleanup or awaited login are caught below.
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
                // The same context is reused while the app name stays the same. Switching between
                // "M" and any other stored value builds a new one.
                if (_appContext == null || _appContext.Name != appContextName)
                {
                    _appContext = AppContextRouter.CreateAppContext(NavigationService, appContextName);
                }

                Log.Print("\nDriver Id: " + driverId);

                StringUtils str = new StringUtils();
                StringUtils.ValidationResult driverIDRes = str.IsDriverIdValid(driverId);
                StringUtils.ValidationResult passwordRes = str.IsPasswordValid(password);
                // Both checks always run. When both fail, only the driver ID message is shown.
                if (driverIDRes.IsValid && passwordRes.IsValid)
                {
                    _del.ShowProgressDialog("Logging In ...");
                    // If the stored driver's EmployeeId differs from the entered ID, the previous
                    // driver's local data is wiped before the server call. The same ID keeps it.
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
                // Any exception only closes the progress dialog and shows no message to the user.
                _del.DismissDialog();
            }
        }
        
        async Task LoginToServerAsync(IAppContext appContext, string driverId, string pin)
        {
            await appContext.LoginAsync(driverId, pin, successAction: (status) =>
             {
                 // The string "ERROR" passed to the success callback is treated as rejected
                 // credentials, not as a server failure.
                 if(status == "ERROR")
                 {
                     _del.ShowError(status, "Invalid Login Id or Password.");
                     _del.DismissDialog();
                     return Task.CompletedTask;
                 }
                // On success the progress dialog is dismissed by NavigateToDashboardAsync.
                _del.SetAppContext(_appContext);
                // Cleared on every successful login, before the dashboard navigation is queued.
                App.isAlreadyLogedOut = false;
                // Navigation is posted to the main thread. The callback returns at once without
                // waiting for it.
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
        /// Returns null when there is no connectivity, or when the API reports an error without
        /// calling the success callback. Otherwise it returns the list that the success callback
        /// stored. Of the possible errors, only the invalid-credentials message is broadcast
        /// through MessagingCenter, with this view model as sender; all others produce nothing.
        /// </summary>
        public async Task<List<OrganizationConfiguration>> GetOrganizationConfiguration()
        {
            List<OrganizationConfiguration> orgConfiguration = null;
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.GetOrganizationConfiguration(vehicleInfo =>
                {
                    orgConfiguration = vehicleInfo;
                    return Task.CompletedTask;
                }, (title, message) =>
                {
                    if(message == "Invalid Login Id or Password.")
                    {
                        MessagingCenter.Send<LoginViewModel>(this, "Invalid Login Id or Password.");
                    }
                    return Task.CompletedTask;
                });
            }
            return orgConfiguration;
        }

        /// <summary>
        /// Makes sure the table exists, then for each item copies its fields into a new row. Any
        /// row already holding the same OrgUnitId is deleted before the insert, so a later item
        /// with a repeated OrgUnitId replaces the earlier one. A null list throws on the foreach,
        /// and GetOrganizationConfiguration can return null, so callers need to check the result
        /// first.
        /// </summary>
        public void SaveConfiguration(List<OrganizationConfiguration> OrgConfigurations)
        {
            if (!DbManager.Instance.TableExists<DTOOrganizationConfiguration>())
            {
                DbManager.Instance.CreateTable<DTOOrganizationConfiguration>();
            }

            if (DbManager.Instance.TableExists<DTOOrganizationConfiguration>())
            {
                foreach (OrganizationConfiguration OrgConfiguration in OrgConfigurations)
                {
                    var orgconfigD = new DTOOrganizationConfiguration
                    {
                        Id = OrgConfiguration.Id,
                        OrgUnitId = OrgConfiguration.OrgUnitId,
                        AllowStopTrainingMode = OrgConfiguration.AllowStopTrainingMode,
                        CalculateTripEtas = OrgConfiguration.CalculateTripEtas,
                        ShowVehicleTrack = OrgConfiguration.ShowVehicleTrack,
                        ShowTripCompleted = OrgConfiguration.ShowTripCompleted,
                        ShowTripInProgress = OrgConfiguration.ShowTripInProgress,
                        SendPassengerCheckInNotification = OrgConfiguration.SendPassengerCheckInNotification,
                        SendPassengerCheckOutNotification = OrgConfiguration.SendPassengerCheckOutNotification,
                        ShowArrivalInDistance = OrgConfiguration.ShowArrivalInDistance,
                        AutoArrivalInDistance = OrgConfiguration.AutoArrivalInDistance
                    };
                    DTOOrganizationConfiguration organizationDTO =
                        DbManager.Instance.All<DTOOrganizationConfiguration>().Where(x => x.OrgUnitId == OrgConfiguration.OrgUnitId).FirstOrDefault();

                    // Only the first matching row is removed before the new row is inserted.
                    if (organizationDTO != null) DbManager.Instance.Delete<DTOOrganizationConfiguration>(organizationDTO);
                    DbManager.Instance.Insert<DTOOrganizationConfiguration>(orgconfigD);

                }                
            }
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
                // Dropping and then recreating the table leaves it present but empty.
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
