/*
 * Lets a driver search for assigned vehicles. One command searches on demand, and another searches
 * as text changes once at least three characters are entered. Both go through the home facade,
 * which shows a progress dialog around the fetch. On construction it subscribes to notification
 * and token-refresh messages from App and takes the route from the navigation parameters.
 * StartDateTime and StartDateLocalTime share one backing field.
 */
using Acr.UserDialogs;
using Xamarin.Essentials;
using ObreRo.Facade;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObreRo.ViewModels
{
    public class VehicleSelectionViewModel : BaseViewModel
    {
        private readonly IHomeFacade homeFacade;
        /// <summary>
        /// Set from the "route" navigation parameter each time the page is navigated to.
        /// </summary>
        public SearchRouteItem driverRoute;

        public Command CommandSearch { get; }
        public Command ChangeText { get; }

        private List<VehicleInfo> vehicleList;
        public List<VehicleInfo> VehicleList
        {
            get => vehicleList;
            set => SetProperty(ref vehicleList, value);
        }

        /// <summary>
        /// Starts as a single space, not an empty string.
        /// </summary>
        string fleetNo = " ";
        public string FleetNo
        {
            get => fleetNo;
            set => SetProperty(ref fleetNo, value);
        }

        /// <summary>
        /// Read from the "StartTime" preference when the instance is created, with the current UTC
        /// time as fallback. This class never writes it back.
        /// </summary>
        DateTime startDateTime = Preferences.Get("StartTime", DateTime.UtcNow);
        public DateTime StartDateTime
        {
            get => startDateTime;
            set => SetProperty(ref startDateTime, value);
        }
        /// <summary>
        /// Shares startDateTime with StartDateTime, so reading or setting either name affects the
        /// same value.
        /// </summary>
        public DateTime StartDateLocalTime
        {
            get => startDateTime;
            set => SetProperty(ref startDateTime, value);
        }
        public VehicleSelectionViewModel(INavigationService navigationService, IHomeFacade homeFacade) : base( navigationService)
        {
            this.homeFacade = homeFacade;
            CommandSearch = new Command(Search);
            ChangeText = new Command(TextChange);

            // The returned driver is discarded.
            DbManager.Instance.FirstOrDefault<DratabexDriver>();

            // Unsubscribing first leaves at most one handler per message for this subscriber. The
            // notification handler only queues empty work on the main thread.
            MessagingCenter.Unsubscribe<App, Dictionary<string, string>>(this, "NotificationReceived");
            MessagingCenter.Subscribe<App, Dictionary<string,string>>(this, "NotificationReceived", (sender, param) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                });

            });

            MessagingCenter.Unsubscribe<App>(this, "TokenRefreshed");
            // Whenever App sends TokenRefreshed, the notification token is pushed again through
            // the facade.
            MessagingCenter.Subscribe<App>(this, "TokenRefreshed", async (sender) =>
             {
                 await homeFacade.UpdateNotificationToken();
             });

        }

        /// <summary>
        /// Returns true when the facade reports a trip in progress, after queuing a prompt on the
        /// main thread to end it. Returns false otherwise.
        /// </summary>
        public bool CheckIfAnyProgressTrip()
        {
            if (homeFacade.LoadTripIfAnyInProgerssStatus() != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DialogUtil.ShowDialogWithOk("", "Please end the ongoing trip");
                });
                return true;
            }
            return false;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Runs OnNavigatedFrom with the same parameters before the route is read.
            OnNavigatedFrom(parameters);
            driverRoute = parameters.GetValue<SearchRouteItem>("route");
        }


        private void Search(object obj)
        {
            // The command parameter must be a string or null; any other type fails the cast.
            // Unlike TextChange, this path searches with any text, even empty.
            var searchText = (string)obj;

            LoadRoutes(searchText);
        }

        private void TextChange(object obj)
        {
            var searchText = (string)obj;

            // "ab" is ignored and "abc" triggers a search, so lookups start at three characters.
            if (searchText == null || searchText == "" || searchText.Length < 3)
            {
                return;
            }
            LoadRoutes(searchText);
        }

        /// <summary>
        /// The progress dialog is shown, VehicleList is replaced with the facade's result, and the
        /// dialog is then dismissed. As an async void method, callers cannot await it or observe
        /// its failures.
        /// </summary>
        private async void LoadRoutes(string searchText)
        {
            homeFacade.ShowProgressDialog("Loading Vehicle Data...");
            VehicleList = await homeFacade.GetAssignedVehicleBySearch(searchText);
            homeFacade.DismissDialog();
        }

        private async Task Handle_SlideCompletedAsync(object sender, EventArgs e)
        {
        }
    }
}
