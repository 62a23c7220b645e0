/*
 * Shows one trip for marking, with the trip's ID as the page title. It binds the page to a
 * MarkAsUberTripViewModel built from the trip, and leaves the page when that view model sends
 * "MarkedAsUber".
 */
using ObreRo.ViewModels;
using ObreRo.Views;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using ObreRo.Model.Ralmenia.response;
using Xamarin.CommunityToolkit.Helpers;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarkAsUberTripPage : ContentPage
    {
        private readonly MarkAsUberTripViewModel _viewmodel;
        public MarkAsUberTripPage(INavigationService navigationService, Trip tripItem)
        {
            InitializeComponent();
            this.Title =($"Trip ID: {tripItem.TripID}");

            _viewmodel = new MarkAsUberTripViewModel(navigationService, tripItem);
            this.BindingContext = _viewmodel;
            // Dropping any earlier subscription by this page first keeps the handler registered
            // only once for it.
            MessagingCenter.Unsubscribe<MarkAsUberTripViewModel>(this, "MarkedAsUber");
            MessagingCenter.Subscribe<MarkAsUberTripViewModel>(this, "MarkedAsUber", (sender) =>
            {
                // The sender is not checked, so a message from any MarkAsUberTripViewModel closes
                // this page.
                Navigation.PopAsync();
            });
        }

        async void EditTripClicked(object sender, EventArgs e)
        {
        }

        async void Cancel_Trip_Clicked(object sender, EventArgs args)
        {
            // Each tap flips the flag, so a second tap undoes the first.
            _viewmodel.IsTripCancelledSelected = !_viewmodel.IsTripCancelledSelected;
        }

        async void Trip_Clicked(object sender, ItemTappedEventArgs e)
        {
            var tripItem = e.Item as Trip;

        }
        void OnNumericEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            decimal result;
            // Empty or whitespace text is left as typed. Other text that does not parse as a
            // decimal is reverted, so typing "12.5a" restores "12.5".
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                bool isValid = decimal.TryParse(e.NewTextValue, out result);

                if (!isValid)
                {
                    ((Entry)sender).Text = e.OldTextValue;
                }
                return;
            }
        }

    }
}
