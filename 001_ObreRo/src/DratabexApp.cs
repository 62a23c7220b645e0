/*
 * Implements the app context on top of a locally stored DratabexDriver record and a token kept in
 * SecureStorage. The constructor makes sure the table exists and caches its first row, which
 * SetMenuView later reads to fill in the menu. LoginAsync passes the credentials to DratabexApi;
 * when a driver comes back, it stores the token, replaces the stored row and reports SUCCESS.
 * LogoutAsync deletes the row and the token. Whether a driver is logged in is decided only by
 * whether the token exists.
 */
using System;
using System.Threading.Tasks;
using ObreRo.Dashboard;
using static ObreRo.MenuPage.KMenuPage;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.Views;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace ObreRo
{
    public class DratabexApp : IAppContext
    {
        private INavigationService navigationService;
        private DratabexDriver _dratabexDriver;
        public DratabexApp(INavigationService navigationService)
        {   
            this.navigationService = navigationService;

            // Create Table for dratabex driver information
            if (!DbManager.Instance.TableExists<DratabexDriver>())
            {
                DbManager.Instance.CreateTable<DratabexDriver>();
            }
            // The driver is read here once, and a later login replaces this field directly.
            _dratabexDriver = DbManager.Instance.FirstOrDefault<DratabexDriver>();
        }

        public string Name
        {
            get { return "DratabexApp"; }
        }

        public void SetMenuView(IMenuView menuView)
        {
            menuView.SetDriverId(_dratabexDriver.EmployeeId);
            menuView.SetDriverName(_dratabexDriver.Name);
            menuView.SetDriverPhone(_dratabexDriver.PhoneNo);
            // The picture URL is the base URL, then "/photo/", then the driver's Id; for Id 42 the
            // path ends in "/photo/42".
            menuView.SetDriverPic(Config.DRATABEX_BASE_URL + "/photo/" + _dratabexDriver.Id.ToString());

        }

        public async Task<bool> IsDriverLoggedIn()
        {
            // Check if token exists
            string token = await SecureStorage.GetAsync("token");
            // Only the token's presence is checked, not its content.
            return token != null;
        }

        public async Task LoginAsync(string username, string password, Func<string, Task> onSuccess, Func<string, string, Task> onFailure)
        {
            await DratabexApi.LoginAsync(username, password, async (DratabexDriver driverInfo) =>
            {
                if(driverInfo == null)
                {
                    await onSuccess("ERROR");
                }
                if (driverInfo != null)
                {
                    _dratabexDriver = driverInfo;
                    // Store token to login till driver logs out
                    try
                    {
                        await SecureStorage.SetAsync("token", _dratabexDriver.Token);
                    }
                    catch(Exception ex)
                    {

                    }

                    // Save Dratabex Driver to local device storage
                    // remove older records if there are any
                    DratabexDriver info = DbManager.Instance.FirstOrDefault<DratabexDriver>();
                    if(info != null)
                    {
                        DbManager.Instance.Delete(info);
                    }
                    DbManager.Instance.Insert(driverInfo);
                    await onSuccess("SUCCESS");
                }
                
            }, onFailure);
        }

        public async Task LogoutAsync(Func<Task> onSuccess, Func<string, string, Task> onFailure)
        {
            DbManager.Instance.Delete(_dratabexDriver);
            SecureStorage.Remove("token");
            await onSuccess();
        }


        /// <summary>
        /// Starts an absolute navigation to the tabbed page on the main thread. It also returns a
        /// new MyTabbedPage with argument 0, which the caller inserts into its own navigation
        /// stack.
        /// </summary>
        public Page GetDashboardPage()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await navigationService.NavigateAsync("/CustomMasterDetailPage/NavigationPage/MyTabbedPage");
            });

            return new MyTabbedPage(0) ;
        }
    }
}
