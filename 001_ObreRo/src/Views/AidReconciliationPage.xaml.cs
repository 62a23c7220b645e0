/*
 * Hosts a web view on a configured reconciliation address and shows or hides a loading indicator
 * on page appearance, on navigation events and on two messaging-center messages. When the web view
 * navigates to an address containing "getUserMedia", the navigation is cancelled while camera
 * permission is checked or requested through a platform permission service. On success that
 * address is stored and loaded again, so the second pass goes through.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using ObreRo.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AidReconciliationPage : ContentPage
    {
        /// <summary>
        /// Holds the one address just approved for camera use; it is cleared when that navigation
        /// arrives, so a later visit asks for permission again.
        /// </summary>
        private string approvedCameraUrl;

        public AidReconciliationPage()
        {
            InitializeComponent();

            hybridWebView.Uri = Config.DRATABEX_BASE_URL + Config.AID_Reconcilliation;
            hybridWebView.Source = Config.DRATABEX_BASE_URL + Config.AID_Reconcilliation;

            // Other code can toggle the indicator by sending these messages to any subscriber.
            MessagingCenter.Subscribe<object>(this, "AddIndicator", (sender) =>
            {
                activity_indicator.IsVisible = true;
            });

            MessagingCenter.Subscribe<object>(this, "RemoveIndicator", (sender) =>
            {
                activity_indicator.IsVisible = false;
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            activity_indicator.IsVisible = true;
            // Animates the indicator's progress to 0.9 over 900 ms.
            await activity_indicator.ProgressTo(0.9, 900, Easing.SpringIn);
        }

        void MenuVisibleChanged(object sender, EventArgs e)
        {

        }

        private async void WebViewControl_Navigating(object sender, WebNavigatingEventArgs e)
        {
            activity_indicator.IsVisible = true;
            if (e.Url.Contains("getUserMedia"))
            {
                // This is the reload from the approved branch, so it is allowed through without a
                // second check.
                if (e.Url == approvedCameraUrl)
                {
                    approvedCameraUrl = null;
                    return;
                }

                IPermissionService permissionService = DependencyService.Get<IPermissionService>();

                // Without a registered service, nothing is cancelled and the navigation proceeds
                // unchecked.
                if (permissionService != null)
                {
                    e.Cancel = true;
                    bool hasCameraPermission = await permissionService.CheckCameraPermissionAsync();
                    if (!hasCameraPermission)
                    {
                        bool permissionGranted = await permissionService.RequestCameraPermissionAsync();
                        if (!permissionGranted)
                        {
                            activity_indicator.IsVisible = false;
                            await DisplayAlert("Permission Denied", "Camera permission is required to proceed.", "OK");
                            return;
                        }
                    }
                    approvedCameraUrl = e.Url;
                    hybridWebView.Source = e.Url;
                }
            }
        }

        /// <summary>
        /// Hides the indicator once any navigation completes.
        /// </summary>
        private void WebViewControl_Navigated(object sender, WebNavigatedEventArgs e)
        {
            activity_indicator.IsVisible = false;
        }
    }
}
