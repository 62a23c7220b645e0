/*
 * Shows the stops of the view model's selected route, in order, and lets the user open one or add
 * a new one. The view model passed to the second constructor is shared with every page opened from
 * here. On each appearance the page rebinds the list, title and add button from that view model,
 * and both handlers push pages built from it. The parameterless constructor only fills AllContacts
 * with two fixed entries and does not set the view model.
 */
using ObreRo.ViewModels;
using Prism.Commands;
using Prism.Services;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RouteListPage : ContentPage, IStopPageDelegate
    {
        public ManagePassangerViewModel viewmodel;
      public List<Contact> AllContacts { get; set; }
        public RouteListPage()
        {

            InitializeComponent();
           
              AllContacts = new List<Contact>();

              AllContacts.Add(new Contact { UserId = "John Q Sample ", FirstName = "your Bus 108 is en route. Make sure to be at Sample St.", LastName = "Doe", Company = "Bramero", Email = "123", JobTitle = "Alex", Phone = "Doe", Street = "Bramero", City = "123", PostalCode = "Alex", PhotoUrl = "Doe", State = "Bramero" });
              AllContacts.Add(new Contact { UserId = "1234 ", FirstName = "Alex", LastName = "Doe", Company = "Bramero", Email = "123", JobTitle = "Alex", Phone = "Doe", Street = "Bramero", City = "123", PostalCode = "Alex", PhotoUrl = "Doe", State = "Bramero" });
            NavigationPage.SetHasBackButton(this, true);
        }
        /// <summary>
        /// OnAppearing and both handlers read this view model, so it must be set before the page is
        /// shown.
        /// </summary>
        public RouteListPage(ManagePassangerViewModel stop)
        {
            InitializeComponent();

            Title = "Routes";
            viewmodel = stop;
        }

        /// <summary>
        /// This runs each time the page becomes visible, including after a pushed page is popped,
        /// so stop order and button visibility are refreshed.
        /// </summary>
        protected override async void OnAppearing()
        {

            base.OnAppearing();
            viewmodel.BindStopsByOrder();
            listView.ItemsSource = viewmodel.StopsList;
            titleLable.Text = viewmodel.getSelectedRoute().Name;
            addButton.IsVisible = viewmodel.getAddButtonVisibility();
        }

        async void Handle_list_itemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return; // To prevent a second execution on deselection

            StopViewModel stop = e.SelectedItem as StopViewModel;
            // Clearing the selection lets the same stop be tapped again; the null check above
            // absorbs the event this raises.
            listView.SelectedItem = null;

            await Navigation.PushAsync(new AssignPassengerPage(viewmodel, stop));
        }
        /// <summary>
        /// The IStopPageDelegate members do nothing here and return an already completed task.
        /// </summary>
        public Task NavigateToLogin()
        {
            return Task.CompletedTask;
        }

        public Task NavigateToGaurdianPage(PassengerViewModel passenger)
        {
            return Task.CompletedTask;
        }
        async void Add_Stop_Clicked(object sender, EventArgs args)
        {
           
            // AddStopPage gets only the selected route, not the shared view model.
            await Navigation.PushAsync(new AddStopPage(viewmodel.getSelectedRoute()));
        }
    }
}
