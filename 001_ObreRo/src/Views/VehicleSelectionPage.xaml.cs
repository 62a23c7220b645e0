/*
 * Opens a selection popup when an item on this page is tapped, unless the view model reports a
 * trip in progress, then navigates to OnDemandStartRoutePage with the TimeSlots the popup
 * confirms.
 */
using System;
using ObreRo.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleSelectionPage : ContentPage
    {
        VehicleSelectionViewModel vmodel = null;
        public VehicleSelectionPage()
        {
            InitializeComponent();
            vmodel = BindingContext as VehicleSelectionViewModel;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext is read again here in case it was set or replaced after construction.
            vmodel = BindingContext as VehicleSelectionViewModel;
        }


        void ButtonPopup_Clicked(object sender, System.EventArgs e)
        {
            // The tap's parameter is passed on as a string; a non-string parameter becomes null.
            var obj = ((TappedEventArgs)e).Parameter;
            pushTimeSelectionPage(((obj as string)));
        }

        async void pushTimeSelectionPage(string time)
        {
            if (!vmodel.CheckIfAnyProgressTrip())
            {
                var popup = new SearchPopupViewPage();
                popup.driverRoute = vmodel.driverRoute;
                popup.vehiceId = time;
                // The handler is attached before the push so the popup's confirmation reaches
                // timeSelected.
                popup.Confirmed += timeSelected;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            }
        }

        void timeSelected(object sender, TimeSlots e)
        {
            System.Console.WriteLine("The link was added : " + e.TimeItem);
            // Not awaited, so the handler returns before navigation completes.
            Navigation.PushAsync(new OnDemandStartRoutePage(e));
        }

    }
}
