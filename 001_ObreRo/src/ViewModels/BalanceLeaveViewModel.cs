/*
 * Loads leave plans and leave records from the API for display, newest first. Each load runs
 * through a command that opens a progress dialog, stores it in _dialog, and awaits the API call.
 * The success and error callbacks marshal to the main thread to fill the collection or show the
 * error, and then dispose that dialog. The leave-plan load starts as soon as the view model is
 * constructed, while the records load waits for selectMyleavesView.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Navigation;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using Acr.UserDialogs;
using ObreRo.UIUtils;
using Prism.Commands;
using Rg.Plugins.Popup.Services;

namespace ObreRo.ViewModels
{
    public class BalanceLeaveViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared by both loads, so whichever callback runs disposes the dialog stored here most
        /// recently.
        /// </summary>
        private IProgressDialog _dialog;

        private ObservableCollection<LeaveRecord> myLeaves;
        public ObservableCollection<LeaveRecord> MyLeaves
        {
            get { return myLeaves; }
            set { SetProperty(ref myLeaves, value); }
        }

        private int selectedIndex;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { SetProperty(ref selectedIndex, value); }
        }

        private ObservableCollection<LeavesPlan> leaveRecords;
        public ObservableCollection<LeavesPlan> LeaveRecords
        {
            get { return leaveRecords; }
            set { SetProperty(ref leaveRecords, value); }
        }

        /// <summary>
        /// Starts the leave-plan load during construction, before any navigation parameters arrive.
        /// </summary>
        public BalanceLeaveViewModel(INavigationService navigationService) : base(navigationService)
        {
            GetLeaveRecordCommand.Execute();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }

        public void selectMyleavesView()
        {
            GetMyLeavesCommand.Execute();
        }

        private async Task GetMyLeavesDataAsync()
        {
            // Every error here, including the login error, is shown as a dialog; only the
            // leave-plan load broadcasts the login error through MessagingCenter.
            await DratabexApi.GetMyLeavesData(async (driverShiftData) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Sorted by StartTime descending before replacing the collection.
                    MyLeaves = new ObservableCollection<LeaveRecord>(driverShiftData.OrderByDescending(d => d.StartTime).ToList());
                    _dialog.Dispose();
                });
            }, async (title, message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DialogUtil.ShowDialog(title, message);
                    _dialog.Dispose();
                });
            });
        }

        private async Task BalanceLeavesDataAsync()
        {
            await DratabexApi.GeLeaveRecordData(async (driverShiftData) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Sorted by PeriodStartTime descending, so the latest period comes first.
                    LeaveRecords = new ObservableCollection<LeavesPlan>(driverShiftData.OrderByDescending(d => d.PeriodStartTime).ToList());
                    _dialog.Dispose();
                });
            }, async (title, message) =>
            {
                // On this login error the MessagingCenter signal is sent and the progress dialog
                // is closed.
                if (message == "Invalid Login Id or Password.")
                {
                    MessagingCenter.Send<BalanceLeaveViewModel>(this, "Invalid Login Id or Password.");
                    Device.BeginInvokeOnMainThread(() => _dialog.Dispose());
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DialogUtil.ShowDialog(title, message);
                        _dialog.Dispose();
                    });
                }
            });
        }

        /// <summary>
        /// Expression-bodied property, so each read builds a new command and no state is kept
        /// between executions.
        /// </summary>
        public DelegateCommand GetLeaveRecordCommand => new DelegateCommand(async () => 
        {
            _dialog = DialogUtil.ShowProgress("Loading Leaves...");
            await BalanceLeavesDataAsync();
        });


        public DelegateCommand GetMyLeavesCommand => new DelegateCommand(async () =>
        {
            _dialog = DialogUtil.ShowProgress("Loading Leaves...");
            await GetMyLeavesDataAsync(); 
        });
    }
}
