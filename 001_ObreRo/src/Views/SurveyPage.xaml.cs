/*
 * Shows a survey web page in a hybrid web view and keeps an activity indicator in step with its
 * loading. The constructor picks the survey address and subscribes to AddIndicator and
 * RemoveIndicator messages that show or hide the indicator. Starting a navigation shows the
 * indicator, and finishing one hides it. When a navigation URL contains getUserMedia, camera
 * permission is checked and, if needed, requested; the navigation is cancelled if the request is
 * refused.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRo.Utils;
using ObreRo.ViewModels;
using Xamarin.Essentials;
using ObreRo.Model;
using Xamarin.CommunityToolkit.ObjectModel;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyPage : ContentPage
    {

        public SurveyPage()
        {
            InitializeComponent();

            // Uri and Source get the same base-plus-path address, so the custom control's property
            // and the WebView source agree.
            hybridWebView.Uri = Config.DRATABEX_BASE_URL + Config.DRIVER_SURVEY;
            this.hybridWebView.Source = Config.DRATABEX_BASE_URL + Config.DRIVER_SURVEY;
            // Subscribes with this page as subscriber for messages from any sender typed as
            // object.
            MessagingCenter.Subscribe<object>(this, "AddIndicator", (s) =>
            {
                activity_indicator.IsVisible = true;
            });
            MessagingCenter.Subscribe<object>(this, "RemoveIndicator", (s) =>
            {
                activity_indicator.IsVisible = false;
            });

        }

        private MainPage RootPage { get { return Application.Current.MainPage as MainPage; } }
        public SurveyPage(int Type)
        {
            InitializeComponent();
            // Only Type 2 selects the DWAC survey. Any other value, such as 0 or 1, falls back to
            // the standard driver survey.
            if (Type==2)
            {
                hybridWebView.Uri = Config.DRATABEX_BASE_URL + Config.DRIVER_SURVEY_DWAC;
                this.hybridWebView.Source = Config.DRATABEX_BASE_URL + Config.DRIVER_SURVEY_DWAC;

            }
            else 
            {
                hybridWebView.Uri = Config.DRATABEX_BASE_URL + Config.DRIVER_SURVEY;
                this.hybridWebView.Source = Config.DRATABEX_BASE_URL + Config.DRIVER_SURVEY;
            }
            MessagingCenter.Subscribe<object>(this, "AddIndicator", (s) =>
            {
                activity_indicator.IsVisible = true;
            });
            MessagingCenter.Subscribe<object>(this, "RemoveIndicator", (s) =>
            {
                activity_indicator.IsVisible = false;
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            activity_indicator.IsVisible = true;
            // Animates the indicator toward 0.9 over 900 milliseconds with spring-in easing.
            // WebViewControl_Navigated hides it later.
            await activity_indicator.ProgressTo(0.9, 900, Easing.SpringIn);
        }


        private void MenuVisibleChanged(object sender, EventArgs e)
        {
        }

        private async void WebViewControl_Navigating(object sender, WebNavigatingEventArgs e)
        {

            activity_indicator.IsVisible = true;
           
            if (e.Url.Contains("getUserMedia"))
            {
                // The permission check happens only when a platform IPermissionService is
                // registered. Otherwise the navigation goes ahead untouched.
                var permissionService = DependencyService.Get<IPermissionService>();
                if (permissionService != null)
                {
                    // Check if permission is already granted
                    if (!await permissionService.CheckCameraPermissionAsync())
                    {
                        // Request permission if not granted
                        if (!await permissionService.RequestCameraPermissionAsync())
                        {
                            // Handle permission denial (Optional: Show alert or disable functionality)
                            await DisplayAlert("Permission Denied", "Camera permission is required to proceed.", "OK");
                            e.Cancel = true;
                        }
                    }
                }
            }
          
        }
        private void WebViewControl_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Hides the indicator that was shown when navigation began or when the page appeared.
            activity_indicator.IsVisible = false;
        }
    }
}
