/*
 * Supplies the stops and passengers bindable layouts with per-item views from factory methods, and
 * gives the passengers layout a centered notice with bottom padding for when it holds no items.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRo.Model;
using XamForms.Controls;
using ObreRo.Model.Dratabex;
using ObreRo.Services;
using Xamarin.Essentials;
using ObreRo.ViewModels;

namespace ObreRo.Views
{
    public partial class OnDemandStartRoutePage : ContentPage, IStopPageDelegate
    {
        // The XAML lists only hold the bound items; their templates are built in code.
        private void SetItemTemplates()
        {
            BindableLayout.SetItemTemplate(stopsListView, new DataTemplate(CreateStopItemView));
            BindableLayout.SetItemTemplate(passengersListView, new DataTemplate(CreatePassengerItemView));
            // Shown only while the passengers source holds no items; the stops layout has no such
            // template and stays blank then.
            BindableLayout.SetEmptyViewTemplate(passengersListView, CreatePassengerUnavailableTemplate());
        }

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
