using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRo.Model;
using XamForms.Controls;
using ObreRo.Model.Dratabex;
using ObreRo.Services;
using ObreRo.Model.Payment;
using Xamarin.Essentials;
using ObreRo.ViewModels;
using ObreRo.Model.Enums;
using ObreRo.Services.Invoices;
using ObreRo.Services.Invoices.APIResponseListener;

namespace ObreRo.Views
{
    public partial class OnDemandStartRoutePage : ContentPage, IStopPageDelegate
    {
        /// <summary>
        /// Builds a fixed label shown in place of passenger details when the rider cannot be
        /// reached. A new label is created each time the template is used.
        /// </summary>
        private static DataTemplate CreatePassengerUnavailableTemplate()
        {
            return new DataTemplate(() => new Xamarin.Forms.Label
            {
                Text = "Passenger is not available",
                Padding = new Thickness(0, 0, 0, 15),
                HorizontalOptions = LayoutOptions.Center
            });
        }
    }
}
