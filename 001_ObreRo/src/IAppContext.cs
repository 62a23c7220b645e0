using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObreRo
{
    /// <summary>
    /// One app mode (bus: DratabexApp, taxi: RalmeniaApp): its login, logout, dashboard and menu
    /// header. Callers pass the callbacks by name, so the parameter names are part of the contract.
    /// </summary>
    public interface IAppContext
    {
        string Name { get; }

        Task<bool> IsDriverLoggedIn();

        Task LoginAsync(string username, string password, Func<string, Task> successAction, Func<string, string, Task> errorAction);

        Task LogoutAsync(Func<Task> successAction, Func<string, string, Task> errorAction);

        Page GetDashboardPage();

        void SetMenuView(MenuPage.KMenuPage.IMenuView menuView);
    }
}
