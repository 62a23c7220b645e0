/*
 * Connects a menu page to the current IAppContext. The constructor hands the menu view to the
 * context. LogoutClicked shows a progress dialog, asks the context to log out, then dismisses the
 * dialog and either navigates back to login on the main thread or shows the error.
 */
using System;
using Xamarin.Forms;

namespace ObreRo.MenuPage
{
    public class KMenuPageViewModel
    {
        private readonly KMenuPage.IMenuPageDelegate _menuPageDelegate;
        private readonly IAppContext _appContext;

        public KMenuPageViewModel(IAppContext appContext, KMenuPage.IMenuPageDelegate del, KMenuPage.IMenuView menuView)
        {
            _menuPageDelegate = del;
            _appContext = appContext;
            _appContext.SetMenuView(menuView);
        }

        /// <summary>
        /// Because this method is async void, callers cannot await it or observe exceptions thrown
        /// by LogoutAsync.
        /// </summary>
        public async void LogoutClicked()
        {
            _menuPageDelegate.ShowProgressDialog("Logging Out ...");
            await _appContext.LogoutAsync(successAction: () =>
            {
                _menuPageDelegate.DismissDialog();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _menuPageDelegate.NavigateToLoginAsync();
                });
               return System.Threading.Tasks.Task.CompletedTask;
            }, errorAction: (title, message) =>
            {
                _menuPageDelegate.DismissDialog();
                _menuPageDelegate.ShowErrorDialog(title,message);
                return System.Threading.Tasks.Task.CompletedTask;
            });
        }
    }
}
