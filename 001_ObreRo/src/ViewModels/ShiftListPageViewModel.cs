/*
 * Lists a driver's shifts. A progress dialog opens on construction. When a shift is chosen through
 * GetShiftCommand, the view model fetches shift data from RalmeniaApi for that shift's time span,
 * rebuilds ShiftsViewModel from the result, fills the ShiftViewModel header and then disposes the
 * dialog. The session comes from the first stored DriverBean, which must exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ObreRo.Model.Database;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Network;
using ObreRo.UseCases.DriverShift;
using Prism.Commands;
using Prism.Navigation;


namespace ObreRo.ViewModels
{
    public class ShiftListPageViewModel : BaseViewModel
    {

        private readonly IProgressDialog _dialog;
        private List<Shift> shifts;
        private readonly DriverBean _driverData;
        public ObservableCollection<ShiftListViewModel> ShiftsViewModel { get; set; }
        public ShiftViewModel ShiftViewModel { get; set; }

        public ShiftListPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _dialog = DialogUtil.ShowProgress("Loading Shift...");
            ShiftsViewModel = new ObservableCollection<ShiftListViewModel>();
            ShiftViewModel = new ShiftViewModel();
            _driverData = DbManager.Instance.FirstOrDefault<DriverBean>();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }


        private async Task DriverShiftDataAsync(DateTime dtStart, DateTime? dtEnd)
        {
            // The start is sent as month/day/year with 24-hour time in the invariant culture, so
            // the device locale doesn't change the text.
            string startDate = dtStart.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            var endDate = ShiftDateUseCase.ShiftEndDate(dtEnd);
            await RalmeniaApi.GetDriverShiftDataAsync(
                _driverData.SessionID,
                startDate,
                endDate,
                driverShiftData =>
                {
                    // On success the list is replaced, with the newest start first.
                    shifts = driverShiftData.OrderByDescending(d => d.StartDateTime).ToList();
                    return Task.CompletedTask;
                },
                (title, message) =>
                {
                    DialogUtil.ShowDialog(title, message);
                    // On failure the dialog is disposed and any earlier list is emptied; shifts
                    // stays null if nothing was ever loaded.
                    shifts?.Clear();
                    _dialog.Dispose();
                    return Task.CompletedTask;
                }
            );
        }

        public DelegateCommand<Shift> GetShiftCommand => new DelegateCommand<Shift>(async (shift) =>
            {
                await SetShiftViewModel(shift);
                SetPageHeader(shift);
                _dialog.Dispose();
            }
        );

        private void SetPageHeader(Shift shift)
        {
            ShiftViewModel.ShiftDate = ShiftDateUseCase.ShiftDate(shift);
            // The total and the count cover the whole fetched list, while the date comes from the
            // chosen shift alone.
            ShiftViewModel.TotalAmount = ShiftPaymentStatusUseCase.GetTotalAmount(shifts);
            ShiftViewModel.NoOfShifts = ShiftPaymentStatusUseCase.GetNoOfShifts(shifts);
        }

        private async Task SetShiftViewModel(Shift shift)
        {
            await DriverShiftDataAsync(shift.StartDateTime, shift.EndDateTime);

            ShiftsViewModel?.Clear();
            // A null list means no fetch has succeeded yet, so the page list stays empty.
            if (shifts == null) return;
            shifts.ForEach(a =>
            {
                ShiftsViewModel.Add(
                    new ShiftListViewModel
                    {
                        Shift = a
                    }
                );
            });
        }

    }
}
