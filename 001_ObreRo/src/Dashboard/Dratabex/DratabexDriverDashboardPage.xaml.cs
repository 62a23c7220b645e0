/*
 * Code-behind for the driver dashboard page. It creates a view model that takes the page as its
 * delegate. The view model later calls SetQrCode and SetDriverName to fill the qrCode image and
 * the driverName label.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace ObreRo.Dashboard.Dratabex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DratabexDriverDashboardPage : ContentPage, IDratabexDriverDashboardDelegate
    {
        private readonly DratabexDriverDashboardViewModel _model;
        
        public DratabexDriverDashboardPage()
        {
            InitializeComponent();
            Title = "Home";
            NavigationPage.SetHasBackButton(this, true);
            // The view model starts loading as soon as it is built, so InitializeComponent must
            // run first to create the controls its callbacks fill.
            _model = new DratabexDriverDashboardViewModel(this);

            BindingContext = _model;
        }
        
        public void SetQrCode(Func<System.IO.Stream> imageStreamResolver)
        {
            qrCode.Source = ImageSource.FromStream(imageStreamResolver);
        }

        public void SetDriverName(string name)
        {
            driverName.Text = name;
        }
    }
}
