/*
 * Shows a popup whose payment view-model receives a link string each time the popup appears, and
 * which reports a tapped time slot to Confirmed subscribers before closing. Both constructors set
 * the view-model as binding context; only the string one stores the link, so otherwise setDataItem
 * receives null.
 */
using System;
using ObreRo.Model.Dratabex;
using ObreRo.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRCodePopupPage : Rg.Plugins.Popup.Pages.PopupPage, IDisposable
    {
        public event EventHandler<TimeSlots> Confirmed;
        public SearchRouteItem driverRoute;
        public string vehiceId;
        QRCodePaymentViewModel viewmodel;
        private string QRCodeLink;

        public QRCodePopupPage()
        {
            InitializeComponent();
            BindingContext = new QRCodePaymentViewModel();
            viewmodel = BindingContext as QRCodePaymentViewModel;
        }

        public QRCodePopupPage(string codeLink)
        {
            InitializeComponent();
            BindingContext = new QRCodePaymentViewModel();
            viewmodel = BindingContext as QRCodePaymentViewModel;
            QRCodeLink = codeLink;
        }

        protected override void OnDisappearing()
        {
            Dispose();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewmodel = BindingContext as QRCodePaymentViewModel;
            viewmodel.setDataItem(QRCodeLink);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        async void TimeItemTapped(object sender, EventArgs e)
        {
            var s = ((TappedEventArgs)e).Parameter;
            // The 'as' cast yields null for a parameter that is not a TimeSlots, so handlers may
            // receive null.
            Confirmed?.Invoke(this, s as TimeSlots);
            // Handlers run before the popup is popped from the popup navigation stack.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
