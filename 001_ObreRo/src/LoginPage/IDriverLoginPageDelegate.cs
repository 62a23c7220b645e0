using System.Threading.Tasks;
using Prism.Navigation;

namespace ObreRo.LoginPage
{
    /// <summary>
    /// Callbacks the login view models use to show progress and errors and to open the dashboard.
    /// </summary>
    public interface IDriverLoginPageDelegate
    {
        void ShowError(string errorMsg);
        void ShowError(string title, string errorMsg);
        void ShowSuccess(string successMsg);
        void ShowProgressDialog(string message);
        void DismissDialog();
        void SetAppContext(IAppContext appContext);
        Task NavigateToDashboardAsync(IAppContext appContext, INavigationService navigationService);
    }
}
