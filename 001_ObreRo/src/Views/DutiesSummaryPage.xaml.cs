/*
 * Shows a summary of today's duties. Each time the page appears, it takes its DutiesViewModel from
 * the BindingContext and loads that day's routes. Tapping an item broadcasts a tab-selection
 * message. The survey tap makes sure camera permission is granted before it opens SurveyPage. The
 * info icon shows a vehicle-unavailable toast.
 */
using ObreRo.Utils;
using ObreRo.ViewModels;
using Prism.Navigation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DutiesSummaryPage : ContentPage
    {
        DutiesViewModel viewmodel;
        DateTime selectedDateItem;

        public DutiesSummaryPage()
        {
            InitializeComponent();

            viewmodel = BindingContext as DutiesViewModel;
            selectedDateItem = DateTime.Now;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Read again here because the BindingContext can be assigned after construction; the
            // as-cast gives null if it is not a DutiesViewModel.
            viewmodel = BindingContext as DutiesViewModel;
            // Reset on every appearance, so returning to the page on a later day loads that day's
            // routes.
            selectedDateItem = DateTime.Now;
            await viewmodel.LoadRoutesForToday(selectedDateItem);
        }

        private void TappedOnItem(object sender, EventArgs e)
        {
            // The message carries only the sender; subscribers match on the "TabSelectionMessage"
            // key.
            MessagingCenter.Send<DutiesSummaryPage>(this,"TabSelectionMessage");
        }

        private async void SurveyTapped(object sender, EventArgs args)
        {
            var permissionService = DependencyService.Get<IPermissionService>();
            // If no permission service is registered, navigation goes ahead without any camera
            // check.
            if (permissionService != null)
            {
                bool hasCameraPermission = await permissionService.CheckCameraPermissionAsync();
                if (hasCameraPermission)
                {
                    await Navigation.PushAsync(new SurveyPage(2));
                }
                else
                {
                    bool isPermissionGranted = await permissionService.RequestCameraPermissionAsync();
                    if (isPermissionGranted)
                    {
                        await Navigation.PushAsync(new SurveyPage(2));
                    }
                    else
                    {
                        // When the request is refused, the user stays on this page.
                        await DisplayAlert("Permission Denied", "Camera permission is required to proceed.", "OK");
                    }
                }
            }
            else
            {
                await Navigation.PushAsync(new SurveyPage(2));
            }
        }

        private void InfocircleTapped(object sender, EventArgs args)
        {
            viewmodel.ShowToast("Vehicle not available please contact dispatcher.");
        }
    }
}
