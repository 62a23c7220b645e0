/*
 * Code-behind for the driver's home page. The constructor creates the view model with the page as
 * its delegate and binding context, turns on the refresh spinner, loads the driver on a background
 * task and then requests dashboard data. The view model writes its results back through the Set*
 * methods, which update named XAML controls directly. Tapping the card opens an action sheet whose
 * options depend on whether the current job is a booking. Each choice goes to model navigation,
 * the phone dialer or WhatsApp, using the number stored by SetCustomerPhoneNo.
 */
using System;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DriverDashboardPage : ContentPage, IDriverDashboardDelegate
    {
        /// <summary>
        /// Assigned once in the constructor and also used as the BindingContext, so bindings and
        /// delegate callbacks share one instance.
        /// </summary>
        private readonly DriverDashboarPagedViewModel model = null;
        public string CustomerPhoneNo { get; set; }

        public DriverDashboardPage()
        {
            InitializeComponent();

            Title = "Home";
            NavigationPage.SetHasBackButton(this, true);

            // Passing the page as the delegate lets the view model call back into the Set* methods
            // below.
            model = new DriverDashboarPagedViewModel(this);

            BindingContext = model;

              SetActivityLoaderVisibility(true);
            // LoadDriver runs on a thread-pool thread, and FetchDashboardData runs in its
            // continuation whether or not loading threw, because ContinueWith is given no options.
            Task.Run(() => model.LoadDriver()).ContinueWith((_) => { FetchDashboardData(); });
        }
          void RefreshClicked(object sender, EventArgs e) { 
            FetchDashboardData(); 
          }

          void FetchDashboardData() { 
            // This method can run from the background continuation as well as from the refresh
            // handler, so the spinner is switched off on the main thread.
            if (!CrossConnectivity.Current.IsConnected) { 
              ToastUtil.Show("No Internet Connection Available"); 
              Device.BeginInvokeOnMainThread(() => SetActivityLoaderVisibility(false));
              return;
            }

            // On this path the spinner is left on and the returned task is not awaited.
            model.FetchDashboardDataAsync(); // Fetch the dashboard data
          }


        void CardTapped(object sender, EventArgs e)
        {
            ShowNavigationSheetAsync();

        }

        public void SetCardVisibility(bool isVisible)
        {
            back.IsVisible = isVisible;
        }
        /// <summary>
        /// Stored rather than displayed, and read later by the call and WhatsApp options of the
        /// action sheet.
        /// </summary>
        public void SetCustomerPhoneNo(string phoneNo)
        {
           CustomerPhoneNo = phoneNo;
        }
        public void SetCustomerName(string name)
        {
            title.Text = name;
        }
        public void SetScanAndGoVisibility(bool isVisible)
        {
            ScanAndGoButton.IsVisible = isVisible;
        }
        public void SetTotalRevenue(string revenue)
        {
            totalRevenue.Text = revenue;
        }
        public void setPickDropTitle(string pickDropTitle)
        {
            txt1.Text = pickDropTitle;
        }
        /// <summary>
        /// For example, 4.3 shows as "4.3" in the label, while 4.3 * 2 = 8.6 is truncated to 8 for
        /// the rating view.
        /// </summary>
        public void SetRating(float rating)
        {
            ratingValue.Text = rating.ToString() ?? "";
            ratingView.Rating = (int)(rating * 2);
        }
        public void SetComplaints(string complaintsVal)
        {
             totalComplaints.Text = complaintsVal;
        }
        public void SetTrips(string tripsVal)
        {
            totalTrips.Text = tripsVal;
        }
        public void SetAddress(string address)
        {
            txt2.Text = address;
        }
        public void SetDistance(string distance)
        {
            txt3.Text = distance;
        }
        public void SetEta(string eta)
        {
            txt4.Text = eta;
        }
        public void SetEstimatedFare(string estimatedFare)
        {
            rtxt2.Text = estimatedFare;
        }
        public void SetEmptyLabelVisibility(bool isVisible)
        {
            emptyLabel.IsVisible = isVisible;
        }
        /// <summary>
        /// The pull-to-refresh indicator also serves as the page's activity loader.
        /// </summary>
        public void SetActivityLoaderVisibility(bool isVisible){
            pullToRefresh.IsRefreshing = isVisible;
        }

        /// <summary>
        /// Event-handler overload that forwards to the Task-returning method of the same name.
        /// </summary>
        void ShowQRCodeAsync(System.Object sender, System.EventArgs e)
        {
            ShowQRCodeAsync();
        }

        public async Task ShowQRCodeAsync()
        {
           await PopupNavigation.Instance.PushAsync(new Views.QRCodePopupPage(model.getQRCodeDetails()));
        }

        /// <summary>
        /// Each option string in the switch must match its button label exactly. An answer that
        /// matches no case does nothing.
        /// </summary>
        public async Task ShowNavigationSheetAsync()
        {
            if (model.isBookingJob())
            {
                var answer = await DisplayActionSheet("", "Cancel", null, "Navigate to Pick-up","Navigate to Drop-off","Call to Customer","WhatsApp");
                switch (answer)
                {
                    case "Cancel":
                        break;
                    case "Navigate to Pick-up":
                        await model.NavigateToPickupAsync();
                        break;
                    case "Navigate to Drop-off":
                        await model.NavigateToDropAsync();
                        break;
                    case "Call to Customer":
                    // Holds whatever SetCustomerPhoneNo last stored, or null if it was never
                    // called.
                    PhoneDialer.Open(CustomerPhoneNo);
                        break ;
                      case "WhatsApp":
                      OpenWhatsAppWithContact(CustomerPhoneNo);
                    break ;
                }
            }
            else
            {
                var answer = await DisplayActionSheet("", "Cancel", null, "Navigate to Drop-off");
                switch (answer)
                {
                    case "Cancel":
                        break;
                    case "Navigate to Drop-off":
                        await model.NavigateToDropAsync();
                        break;
                }
            }
        }

      /// <summary>
      /// Returns early on a blank number. Any exception from launching the URI is caught, so a
      /// failed launch does not escape into the page.
      /// </summary>
      async void OpenWhatsAppWithContact(string phoneNumber)
      {
        try
        {
          if (string.IsNullOrWhiteSpace(phoneNumber))
          {
            return;
          }

          // Open WhatsApp with contact
          await Launcher.OpenAsync(new Uri($"whatsapp://send?phone={phoneNumber}"));
        }
        catch (Exception)
        {
          // Handle the exception if WhatsApp is not installed or accessible
        }
      }
      /// <summary>
      /// Forwards the lifecycle event to the view model.
      /// </summary>
      protected override void OnDisappearing()
        {
            model.OnPageDisappearing();
        }

        /// <summary>
        /// Runs each time the page is shown, not only on first creation.
        /// </summary>
        protected override void OnAppearing()
        {
            model.OnPageAppearing();
        }
    }
}
