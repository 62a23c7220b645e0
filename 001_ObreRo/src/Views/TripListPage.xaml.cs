/*
 * Displays one shift's trips and lets a driver edit a trip or show a payment QR code. The
 * constructor records the shift's ID and paid status and starts an initial load. Each appearance
 * then passes the paid flag to the view model and refetches the trips.
 */
using ObreRo.Model.Ralmenia.response;
using ObreRo.ViewModels;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripListPage : ContentPage
    {
        private readonly TripListPageViewModel _viewmodel;
        /// <summary>
        /// Holds -1 only until the constructor copies the shift's ID.
        /// </summary>
        int selectedShiftID = -1;
        bool IsShiftPaid;
        public TripListPage(INavigationService navigationService,Shift shift)
        {
            InitializeComponent();
            this.Title = "Driver Trips";
            _viewmodel = new TripListPageViewModel(navigationService);
            this.BindingContext = _viewmodel;
            selectedShiftID = shift.ID;
            this.IsShiftPaid = shift.PaymentStatusPaid;
            _viewmodel.GetTripCommand.Execute(shift);
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            _viewmodel?.setIsShiftPaid(IsShiftPaid);
            // Runs on every appearance, so the list is refetched after returning from the edit
            // page.
            await _viewmodel.getTripsForShidtID(selectedShiftID,IsShiftPaid);
        }
        async void EditTripClicked(object sender, EventArgs e)
        {
            try
            {
                // The tap gesture's parameter carries the trip; a non-Trip parameter becomes null.
                Trip trip = (((TappedEventArgs)e).Parameter) as Trip;
                await Navigation.PushAsync(new MarkAsUberTripPage(_viewmodel.NavigationService, trip));
            }
            catch(Exception)
            {

            }
        }
        async void Trip_Clicked(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;
            ObservableCollection<TripListViewModel> trips = this.MyListView.ItemsSource as ObservableCollection<TripListViewModel>;
            // Only the list's first row, compared by reference, can open the payment popup.
            if (trips != null && trips.Count > 0 && (e.Item as TripListViewModel) == trips[0])
            {
                var selectedTrip = e.Item as TripListViewModel;
                // The view model uses the trip's end time to decide whether payment is still
                // allowed.
                var isValid = _viewmodel.checkForPaymentValitTime(selectedTrip.Trip.TripEndTime);

                if (isValid)
                {
                    await PopupNavigation.Instance.PushAsync(new QRCodePopupPage(_viewmodel.paymentLink(selectedTrip.Trip))); 
                }
            }
        }
    }

}
