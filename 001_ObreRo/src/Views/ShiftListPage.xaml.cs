/*
 * Shows a list of driver shifts bound to its own view model and lets the user filter them by
 * period. On construction it loads this week's shifts unless the view model already holds some. An
 * action sheet picks a preset period or opens a date popup for a custom range, and each choice
 * ends in GetShiftCommand with a Shift carrying the range. Tapping a shift pushes its trip list.
 */
using System;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Resources.Languages;
using ObreRo.Utils;
using ObreRo.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using ObreRo.UseCases.DriverShift;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShiftListPage : ContentPage
    {
        private readonly ShiftListPageViewModel _viewmodel;
        private readonly INavigationService _navigationService;

        public ShiftListPage(INavigationService navigationService)
        {
            InitializeComponent();
            Title = "Driver Shifts";
            _navigationService = navigationService;
            _viewmodel = new ShiftListPageViewModel(navigationService);
            BindingContext = _viewmodel;
            // Runs after BindingContext is set, since ExecuteCommand reads the view model.
            ExecuteCommand();
        }

        private void ExecuteCommand()
        {
            if (_viewmodel.ShiftsViewModel.Any())
                return;
            // The use case fills the out Shift for the "ThisWeek" key; the constructed object
            // itself is discarded.
            new ShiftDateUseCase("ThisWeek", out Shift shiftByDateTime);
            _viewmodel.GetShiftCommand.Execute(shiftByDateTime);
        }

        private async void Shift_Clicked(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;
            ShiftListViewModel shiftListViewModel = e.Item as ShiftListViewModel;
            await Navigation.PushAsync(new TripListPage(_navigationService, shiftListViewModel.Shift));
        }

        private void CancelDialog_Clicked(object sender, EventArgs e)
        {
            popupDateTimePicker.IsVisible = false;
        }

        private void ConfirmDateTimePicker(object sender, EventArgs e)
        {
            var Shift = new Shift()
            {
                StartDateTime = startDateTime.Date,
                EndDateTime = endDateTime.Date
            };

            _viewmodel.GetShiftCommand.Execute(Shift);
            // Reuses the cancel handler to hide the popup once the query is sent.
            CancelDialog_Clicked(sender, e);
        }

        private async void FilterShiftData_Clicked(object sender, EventArgs e)
        {
            string action = await DisplayActionSheet(Language.ShowEarningFor, Language.Cancel, null, Language.ThisWeek, Language.ThisMonth, Language.ThisYear, Language.CustomRange);
            // Maps the localized button text back to its resource key, so the key rather than the
            // display text drives the use case.
            var filterValueInResx = ResourceUtil.GetResxNameByValue(action);
            if (string.IsNullOrEmpty(filterValueInResx) || filterValueInResx.Equals("Cancel"))
            {
                return;
            }
            FilterActionExecution(action, filterValueInResx);
        }

        private void FilterActionExecution(string filterAction, string filterActionValue)
        {
            lblShiftDate.Text = filterAction + " :";
            // A custom range needs dates from the user, so this branch only shows the popup and
            // ConfirmDateTimePicker sends the query later.
            if (filterAction == Language.CustomRange)
            {
                popupDateTimePicker.IsVisible = true;
                return;
            }
            new ShiftDateUseCase(filterActionValue, out Shift shiftByDateTime);
            _viewmodel.GetShiftCommand.Execute(shiftByDateTime);
        }
    }
}
