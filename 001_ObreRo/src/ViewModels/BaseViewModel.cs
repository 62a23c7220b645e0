using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;

namespace ObreRo.ViewModels
{
    /// <summary>
    /// Shared base for navigable pages; IsSupervisor is read once when the view model is created.
    /// </summary>
    public class BaseViewModel : BindableBase, INavigationAware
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
            // Supervisor mode when the stored ContextName is exactly "S"; a missing key defaults
            // to driver mode.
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

        public virtual void Destroy()
        {
            // Intentionally Left Empty
        }
    }
}
