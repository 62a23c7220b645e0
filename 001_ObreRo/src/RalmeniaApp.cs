/*
 * Implements the app context on top of a DriverBean row in the local database, which the
 * constructor loads into a field. Login state is simply whether that field is non-null: a
 * successful login sets it and a successful logout clears it. Both calls go through RalmeniaApi,
 * and the local row is changed only inside the API's success callbacks.
 */
using System;
using System.Threading.Tasks;
using ObreRo.Dashboard;
using static ObreRo.MenuPage.KMenuPage;
using ObreRo.Model.Database;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Network;
using Prism.Navigation;
using Xamarin.Forms;
namespace ObreRo
{
    public class RalmeniaApp : IAppContext
    {
        private INavigationService navigationService;
        private DriverBean _driverBean;
        public RalmeniaApp(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            if (!DbManager.Instance.TableExists<DriverBean>())
            {
                DbManager.Instance.CreateTable<DriverBean>();
            }
            _driverBean = DbManager.Instance.FirstOrDefault<DriverBean>();
        }

        public void SetMenuView(IMenuView menuView)
        {
            menuView.SetDriverId(_driverBean.DriverId.ToString());
            menuView.SetDriverName(_driverBean.Name);
            menuView.SetDriverPhone(_driverBean.PhoneNo);
            // The picture URL is this endpoint with the numeric DriverId appended.
            menuView.SetDriverPic(Config.RALMENIA_DRIVER_IMAGE_ENDPOINT + _driverBean.DriverId.ToString());

        }

        public string Name 
        {
            get { return "RalmeniaApp"; } 
        }

        public async Task<bool> IsDriverLoggedIn()
        {
            // Nothing real is awaited; this line only satisfies the async signature.
            await Task.CompletedTask;
            return _driverBean != null;
        }

        public async Task LogoutAsync(Func<Task> onSuccess, Func<string, string, Task> onFailure)
        {
            // The stored session ID tells the API which session to end.
            await RalmeniaApi.LogoutAsync(_driverBean.SessionID, async () => {
                // remove profile
                DbManager.Instance.Delete(_driverBean);
                _driverBean = null;
                await onSuccess();
            }, onFailure);
        }

        public async Task LoginAsync(string username, string password, Func<string, Task> onSuccess, Func<string, string, Task> onFailure)
        {
            await RalmeniaApi.LoginAsync(username, password, async (DriverBean driverInfo) =>
            {
                // The field is set before the insert, so IsDriverLoggedIn reports true for the
                // rest of this run.
                _driverBean = driverInfo;

                // Add DirverInfo to Sqlite database
                DbManager.Instance.Insert(driverInfo);
                


                await onSuccess("");
            }, onFailure);
        }

        public Page GetDashboardPage()
        {
            // Returns the page without starting any navigation itself.
            return new DriverDashboardPage();
        }


    }
}
