/*
 * Base for the app's Prism page view models. It keeps the navigation service, exposes bindable
 * busy, title and supervisor flags, and provides empty navigation hooks for subclasses to
 * override.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObreRo.ViewModels
{
    public class BaseViewModel : BindableBase, INavigationAware, IDestructible
    {
        private bool isBusy;
        private string title;
        private bool isSupervisor;

        public INavigationService NavigationService { get; private set; }

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        public bool IsSupervisor
        {
            get { return isSupervisor; }
            set { SetProperty(ref isSupervisor, value); }
        }

        public BaseViewModel(INavigationService navigationService)
        {
            NavigationService = navigationService;
            // Read once at construction. IsSupervisor is true only when the stored ContextName is
            // exactly "S"; a missing preference reads as empty and gives false, and later
            // preference changes are not picked up.
            IsSupervisor = Preferences.Get("ContextName", "") == "S";
        }

        public virtual void Initialize(INavigationParameters parameters)
        {
            // Intentionally Left Empty
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Intentionally Left Empty
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            // Intentionally Left Empty
        }

        /// <summary>
        /// Called when navigation removes the page: the view model no longer hears the app's
        /// notifications and token refreshes.
        /// </summary>
        public virtual void Destroy()
        {
            // Overrides that still need these unsubscriptions must call base.Destroy.
            MessagingCenter.Unsubscribe<App, Dictionary<string, string>>(this, "NotificationReceived");
            MessagingCenter.Unsubscribe<App>(this, "TokenRefreshed");
        }
    }
}
