/*
 * Code-behind for a page that hosts a map view. It takes its view model from the binding context
 * and, each time the page appears, sizes the map to the app's stored screen height.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views.Options;
using ObreRo.CustomControls;
using ObreRo.Model.Dratabex;
using ObreRo.Utils;
using ObreRo.ViewModels;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StopsMapPage : ContentPage
    {
        StopsMapViewModel viewmodel;
        public CustomMap Map { get; set; }
        
        public StopsMapPage()
        {
            InitializeComponent();
        }
        public StopsMapPage(List<Stop> stopsList)
        {
            InitializeComponent();
            // The cast yields null when the binding context is not a StopsMapViewModel, so
            // viewmodel can remain null.
            viewmodel = this.BindingContext as StopsMapViewModel;
           
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the map height is reapplied from App.screenHeight each
            // time.
            mapView.HeightRequest = App.screenHeight;
        }

    }
}
