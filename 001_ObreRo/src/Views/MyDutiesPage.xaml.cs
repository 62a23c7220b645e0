/*
 * Keeps a duties calendar and a page-level selected date in step with the DutiesViewModel taken
 * from the page's BindingContext. Appearing, picking a date and the month arrows each update that
 * date and ask the view model to load routes for it. The arrows step from the last stored date,
 * not from what the calendar shows. Tapping the survey item checks camera permission through a
 * dependency service before opening SurveyPage, and the info icon shows a toast through the view
 * model.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRo.ViewModels;
using XamForms.Controls;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.Utils;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Animations;
using Application = Xamarin.Forms.Application;
using System.Linq;
using Toasts.Forms.Plugin.Abstractions;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyDutiesPage : ContentPage
    {
        DutiesViewModel viewmodel;
        DateTime selectedDateItem;

        public MyDutiesPage()
        {
            InitializeComponent();
            // The as cast gives null when BindingContext is not a DutiesViewModel; OnAppearing
            // reads it again, so a context set after construction is picked up.
            viewmodel = BindingContext as DutiesViewModel;
            // Sets up the calendar that InitializeComponent put on the page, starting at today.
            calendar.SelectedDate = DateTime.Now.ToLocalTime();
            calendar.StartDay = System.DayOfWeek.Sunday;
        }
       
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            viewmodel = BindingContext as DutiesViewModel;
            int selectedTab = Preferences.Get("SelectedTabBar", 0);
            var _driver = DbManager.Instance.FirstOrDefault<DratabexDriver>(null);
            // The month arrows step from this date, so it is set even when no routes load here.
            selectedDateItem = calendar.SelectedDate ?? DateTime.Now;
            // Routes load only when the stored tab index is 1 or the driver's role is 1; with no
            // driver row, only the tab index counts.
            if (selectedTab == 1 || _driver?.DriverRole==1)
            {
                await viewmodel.LoadRoutesForSelectedDate(selectedDateItem);
            }
        }

        public async void CurrentDate(object sender, EventArgs args)
        {
            // This local comes from the sender and hides the calendar field; a null SelectedDate
            // falls back to the current time.
            var calendar = sender as XamForms.Controls.Calendar;
            DateTime dateSelect = calendar.SelectedDate ?? DateTime.Now;
            selectedDateItem = dateSelect;

            // The date reaches the view model before its handler runs; the calendar is set back to
            // the picked date only if the view model's selectedDateItem still equals it
            // afterwards.
            viewmodel.selectedDateItem = selectedDateItem;
            await viewmodel.Handle_DateSelectedAsync(dateSelect);
            if (dateSelect == viewmodel.selectedDateItem)
            {
                this.calendar.SelectedDate = selectedDateItem;
            }
        }

        public async void Right_Arrow_Clicked(object sender, EventArgs args)
        {
            // AddMonths clamps the day to the month's length, so 31 January becomes 28 or 29
            // February, and stepping back then gives the 28th or 29th of January, not the 31st.
            selectedDateItem = selectedDateItem.AddMonths(1);
            calendar.SelectedDate = selectedDateItem;

            await viewmodel.LoadRoutesForSelectedDate(selectedDateItem);
        }

        public async void Left_Arrow_Clicked(object sender, EventArgs args)
        {
            selectedDateItem = selectedDateItem.AddMonths(-1);
            calendar.SelectedDate = selectedDateItem;

            await viewmodel.LoadRoutesForSelectedDate(selectedDateItem);
        }

        private async void SurveyTapped(object sender, EventArgs args)
        {
            var permissionService = DependencyService.Get<IPermissionService>();
            // With no registered service this stays false, and the else branch below opens the
            // survey without any permission check.
            bool hasPermission = permissionService != null && await permissionService.CheckCameraPermissionAsync();

            if (permissionService != null)
            {
               

                if (hasPermission)
                {
                    await Navigation.PushAsync(new SurveyPage(2));
                }
                else
                {
                    // The request is made only after the check fails; a refusal shows an alert and
                    // the page stays put.
                    bool permissionGranted = await permissionService.RequestCameraPermissionAsync();
                    if (permissionGranted)
                    {
                        await Navigation.PushAsync(new SurveyPage(2));
                    }
                    else
                    {
                        await DisplayAlert("Permission Denied", "Camera permission is required to proceed.", "OK");
                    }
                }
            }
            else
            {
                await Navigation.PushAsync(new SurveyPage(2));
            }
        }

        void InfocircleTapped(object sender, EventArgs args)
        {
            viewmodel.ShowToast("Vehicle not available please contact dispatcher.");
        }
    }
}
