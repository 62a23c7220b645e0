using System.Threading.Tasks;

namespace ObreRo
{
    /// <summary>
    /// Callbacks MainPageViewModel uses once it knows whether a driver is logged in.
    /// </summary>
    public interface IMainPageDelegate
    {
        Task NavigateToDashboardAsync(IAppContext appContext);

        Task NavigateToLogin();
    }
}
