/*
 * Shows a popup of time slots for a route the caller supplies, and reports the tapped slot through
 * Confirmed before closing itself. The caller must set driverRoute before the page appears,
 * because OnAppearing copies it into the view model and then calls setData.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRo.Model.Dratabex;
using ObreRo.ViewModels;
using ObreRo.Model;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPopupViewPage : Rg.Plugins.Popup.Pages.PopupPage, IDisposable
    {
        PopupPageViewModel viewmodel;
        public event EventHandler<TimeSlots> Confirmed;
        public SearchRouteItem driverRoute;
        public string vehiceId;
        public SearchPopupViewPage()
        {
            InitializeComponent();
            this.BindingContext = new PopupPageViewModel();
            viewmodel = this.BindingContext as PopupPageViewModel;
        }

        protected override void OnDisappearing()
        {
            Dispose();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewmodel = this.BindingContext as PopupPageViewModel;
            viewmodel.driverRoute = driverRoute;
            viewmodel?.setData();
        }

        /// <summary>
        /// Dispose this object
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        async void TimeItemTapped(object sender, EventArgs e)
        {
            // The tap's parameter is cast with "as", so subscribers receive null if it isn't a
            // TimeSlots.
            var timeSlots = ((TappedEventArgs)e).Parameter;
            Confirmed?.Invoke(this, timeSlots as TimeSlots);
            // Subscribers run before the popup is popped.
            await PopupNavigation.Instance.PopAsync();
        }
    }

}
