/*
 * A Xamarin.Forms page for choosing the passengers of one stop on a route. The two-argument
 * constructor takes a shared ManagePassangerViewModel and the chosen StopViewModel, then builds an
 * AssignPassengerViewModel tied to the list view. A three-segment control switches between tabs
 * "A", "S" and "P". The tab is held in the shared model's SelectedTab, which the search filter and
 * the empty-view text read. Tapping a row or its button toggles the passenger. Save hands the
 * result back to the shared model and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignPassengerPage : ContentPage
    {
        /// <summary>
        /// Static and computed once: the pixel width divided by the density gives
        /// device-independent units, so 1080 px at density 3 gives 360.
        /// </summary>
        public static double ScreenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

        readonly ManagePassangerViewModel viewmodel;
        public List<Contact> AllContacts { get; set; }
        ViewModels.AssignPassengerViewModel vModel;
        ViewModels.StopViewModel selectedStop;
        string titleLableText;
        string textField;
        /// <summary>
        /// Sets neither viewmodel nor selectedStop, so the handlers below that read them depend on
        /// the two-argument constructor.
        /// </summary>
        public AssignPassengerPage()
        {
            InitializeComponent();
            vModel = new ViewModels.AssignPassengerViewModel();
            NavigationPage.SetHasBackButton(this, true);
        }

        protected override async void OnAppearing()
        {

            base.OnAppearing();

        }


        void Handle_ValueChanged(object sender, SegmentedControl.FormsPlugin.Abstractions.ValueChangedEventArgs e)
        {
            // Segment indexes 0, 1 and 2 map to tabs "A", "S" and "P". The search text is cleared
            // so a query typed on the previous tab does not carry over.
            switch (e.NewValue)
            {
                case 0:
                    searchBar.Text = "";
                    HandleAssignedTapped();
                    break;
                case 1:
                    searchBar.Text = "";
                    HandleByBusLable();
                    break;
                case 2:
                    searchBar.Text = "";
                    HandleOrgPessagners();
                    break;
            }
        }
        public AssignPassengerPage(ManagePassangerViewModel viewModel, ViewModels.StopViewModel selectedStopVm)
        {
            InitializeComponent();
            vModel = new ViewModels.AssignPassengerViewModel();
            vModel.setPassengerList(listView);
            vModel.SetAllPassengersAsync(viewModel, selectedStopVm);
            viewmodel = viewModel;
            selectedStop = selectedStopVm;
            // The page opens on tab "A", matching segment 0, before the empty-view check reads the
            // tab.
            viewmodel.SelectedTab = "A";
            setUIForPassengers();
            mainStack.WidthRequest = ScreenWidth;
            titleLable.Text = selectedStop.Stop.Name;
        }

        public async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = (sender as Xamarin.Forms.SearchBar)?.Text;
            // Text is null when the sender is not a SearchBar. The filter is scoped by the current
            // tab.
            await vModel.filterPassengerByPhoneNumber(text, viewmodel.SelectedTab);
        }

        public void setUIForPassengers()
        {
            // With no rows, the empty view replaces the list and its message follows SelectedTab.
            // Any tab other than "A" or "S" gets the generic text.
            if (vModel.PassengersList.Count > 0)
            {
                empityView.IsVisible = false;
                listView.IsVisible = true;
            }
            else
            {
                empityView.IsVisible = true;
                listView.IsVisible = false;
                if (viewmodel.SelectedTab == "A")
                    empityView.Text = "No assigned passenger data available";
                else if (viewmodel.SelectedTab == "S")
                    empityView.Text = "No passenger related to vehicle available";
                else
                    empityView.Text = "No passenger data available";

            }
        }

        async void Handle_list_itemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The reset of SelectedItem at the end of this handler raises the event again with
            // null, which returns here.
            if (e.SelectedItem == null)
                return;
            AssignViewModel routeItem = e.SelectedItem as AssignViewModel;

            if (routeItem.IsSelected)
            {

                await vModel.addDeassignedPessanger(routeItem);
                routeItem.IsSelected = false;
            }
            else
            {
                // The lookup is keyed by the passenger's PassengerId.
                var passengers = viewmodel.getPassenderByRouteID(routeItem.Passenger.PassengerId);
                // Routes whose pick stop differs from this stop count as assignments elsewhere.
                // For example, routes picking at stops 5 and 7 with this stop 7 leave one route,
                // so the alert is shown.
                var assignedStop = passengers?.FirstOrDefault()?.Routes?.Where(x => x.PickStopInstanceId != selectedStop.Stop.StopInstanceId)?.ToList();

                if (assignedStop != null && assignedStop.Count > 0)
                {
                    var result = await DisplayAlert("",
                        "This passenger is already assigned another stop. Do you want to assign it on " + selectedStop.Stop.Name,
                        "Yes", "No");
                    // On "No" the passenger stays unselected and nothing is changed.
                    if (result)
                    {
                        await vModel.removeFromDeassignedPessanger(routeItem);
                        routeItem.IsSelected = true;
                    }
                }
                else
                {
                    await vModel.removeFromDeassignedPessanger(routeItem);
                    routeItem.IsSelected = true;

                }
            }
            // On tab "A" the assigned list is rebuilt after each toggle.
            if (viewmodel.SelectedTab == "A")
            {

                await vModel.showAllAssigned();
            }
            // Clearing the selection lets the same row be tapped again to toggle it back.
            listView.SelectedItem = null;

        }

        async void Select_Passengers_Clicked(object sender, System.EventArgs args)
        {
            var btn = (Button)sender;
            // The row is found through the button's BindingContext. The toggle and confirmation
            // follow the same steps as a list tap, without touching the list selection.
            AssignViewModel routeItem = (AssignViewModel)btn.BindingContext;
            if (routeItem.IsSelected)
            {

                await vModel.addDeassignedPessanger(routeItem);
                routeItem.IsSelected = false;
            }
            else
            {
                var passengers = viewmodel.getPassenderByRouteID(routeItem.Passenger.PassengerId);
                var assignedStop = passengers?.FirstOrDefault()?.Routes?.Where(x => x.PickStopInstanceId != selectedStop.Stop.StopInstanceId)?.ToList();

                if (assignedStop != null && assignedStop.Count > 0)
                {
                    var result = await DisplayAlert("",
                        "This passenger is already assigned another stop. Do you want to assign it on " + selectedStop.Stop.Name,
                        "Yes", "No");
                    if (result)
                    {
                        await vModel.removeFromDeassignedPessanger(routeItem);
                        routeItem.IsSelected = true;
                    }
                }
                else
                {
                    await vModel.removeFromDeassignedPessanger(routeItem);
                    routeItem.IsSelected = true;
                }
            }
            if (viewmodel.SelectedTab == "A")
            {

                await vModel.showAllAssigned();
            }
        }


        async void HandleByBusLable()
        {
            // Each tab handler sets SelectedTab before loading, so setUIForPassengers shows the
            // matching empty text.
            viewmodel.SelectedTab = "S";
            await vModel.filterPassengerByBusLableAsync();
            setUIForPassengers();
        }

        async void HandleOrgPessagners()
        {
            viewmodel.SelectedTab = "P";
            await vModel.showAllPassenger();
            setUIForPassengers();
        }

        async void HandleAssignedTapped()
        {
            viewmodel.SelectedTab = "A";
            await vModel.showAllAssigned();
            setUIForPassengers();
        }


        public async void Handle_SaveClicked(object sender, System.EventArgs e)
        {

            // The page closes only when a non-empty list comes back. A null or empty result leaves
            // the page open with no message.
            var data = await vModel.addPassengerToStop(viewmodel.getSelectedRoute(), selectedStop);

            if (data != null && data.Count > 0)
            {
                await viewmodel.setPassengersList(data);
                await Navigation.PopAsync();
            }
        }

    }
}
