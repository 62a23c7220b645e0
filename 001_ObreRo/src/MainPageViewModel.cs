/*
 * Decides the startup page. It gets an app context for the navigation service and asks that
 * context whether a driver is logged in. It then tells the page delegate to show either the
 * dashboard or the login screen.
 */
using System;
using Prism.Navigation;
namespace ObreRo
{
    public class MainPageViewModel
    {
        private INavigationService navigationService;
        private readonly IMainPageDelegate del;
        private readonly IAppContext _appContext;

        public MainPageViewModel(INavigationService navigationService, IMainPageDelegate mainPageDelegate)
        {
            this.navigationService = navigationService;
            del = mainPageDelegate;
            _appContext = AppContextRouter.LoadAppContext(this.navigationService);

            // Check if driver is logged in already then navigate to dashboard else nevigate to Login
            CheckUserLoggedIn();
        }

        /// <summary>
        /// This method is async void, so the constructor returns before the check finishes and the
        /// navigation happens later.
        /// </summary>
        public async void CheckUserLoggedIn()
        {
            bool loggedIn = await _appContext.IsDriverLoggedIn();
            if (loggedIn)
            {
                await del.NavigateToDashboardAsync(_appContext);
            }
            else
            {
                // Not logged in
                await del.NavigateToLogin();
            }
        }
    }
}
