using System.Threading.Tasks;

namespace ObreRo.ViewModels
{
    /// <summary>
    /// What a route page does for its view model (StopPageViewModel, StartSearchedRouteViewModel):
    /// send the driver to login, or open a passenger's guardians.
    /// </summary>
    public interface IStopPageDelegate
    {
        Task NavigateToLogin();
        Task NavigateToGaurdianPage(PassengerViewModel passenger);
    }
}
