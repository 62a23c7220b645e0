/*
 * Drives a screen where a driver marks a trip as an Uber trip, picks cash, non-cash or cancelled
 * and confirms, or removes an existing mark. The constructor seeds the flags from the trip's
 * isMarkedAsUber and loads the stored driver whose SessionID goes with each API call. The toggle
 * commands only flip bindable flags. ConfirmButtonCommand branches on the trip's own mark to
 * MarkTripAsUber or UnMarkTripAsUber, which check the flags, show a progress dialog kept in
 * _dialog, call RalmeniaApi and close the dialog in whichever callback runs. Success of either
 * call is announced through MessagingCenter with the same "MarkedAsUber" message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ObreRo;
using ObreRo.Model.Database;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Network;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;
using XamForms.Controls;

namespace ObreRo.ViewModels
{
    public  class MarkAsUberTripViewModel : BaseViewModel
    {
        /// <summary>
        /// Read once in the constructor from the first stored DriverBean; its SessionID is passed
        /// to both RalmeniaApi calls.
        /// </summary>
        private DriverBean _driverData;

        private bool _isUberMarked;
        public bool IsUberMarked
        {
            get => _isUberMarked;
            set => SetProperty(ref _isUberMarked, value);
        }
        /// <summary>
        /// Starts equal to the trip's mark; while it is true an unmark confirmation is refused, so
        /// UnMarkUberButtonCommand must clear it first.
        /// </summary>
        private bool _isAlreadyMarkedAsUberMarked;
        public bool IsAlreadyMarkedAsUberMarked
        {
            get => _isAlreadyMarkedAsUberMarked;
            set => SetProperty(ref _isAlreadyMarkedAsUberMarked, value);
        }
        private bool showConfirmButton;
        public bool ShowConfirmButton
        {

            get => showConfirmButton;
            set => SetProperty(ref showConfirmButton, value);
        }

        private bool alreadyUberMarked;
        public bool AlreadyUberMarked
        {
            get => alreadyUberMarked;
            set => SetProperty(ref alreadyUberMarked, value);
        }

        private bool _isUnMarkedAsUberMarked;
        public bool IsUnMarkedAsUberMarked
        {
            get => _isUnMarkedAsUberMarked;
            set => SetProperty(ref _isUnMarkedAsUberMarked, value);           
        }

        private bool _isCashSelected;
        public bool IsCashSelected
        {
            get => _isCashSelected;
            set => SetProperty(ref _isCashSelected, value);
        }

        private bool _isNonCashSelected;
        public bool IsNonCashSelected
        {
            get => _isNonCashSelected;
            set => SetProperty(ref _isNonCashSelected, value);
        }

       

        /// <summary>
        /// Progress dialog shared by both API calls; each success and error callback disposes it.
        /// </summary>
        private IProgressDialog _dialog;
       
        private Trip _tripItem;
        public Trip TripItem
        {
            get => _tripItem;
            set => SetProperty(ref _tripItem, value);
        }
        public bool IsTripCancelledSelected
        {
            get => isTripCancelledSelected;
            // The check-box image is chosen before the value is stored, so it is reassigned even
            // when the value does not change.
            set
            {
                if (value == true)
                {
                    CheckBoxImage = "CheckImage.png";
                }
                else
                {
                    CheckBoxImage = "UnCheckImage.png";
                }
                SetProperty(ref isTripCancelledSelected, value);
            }
        }

        private bool isTripCancelledSelected;
        public string CheckBoxImage
        {
            get => checkBoxImage;
            set => SetProperty(ref checkBoxImage, value);
        }
        private string checkBoxImage;

        public MarkAsUberTripViewModel(INavigationService navigationService, Trip item)
            : base(navigationService)
        {
            TripItem = item;
            IsUberMarked = !item.isMarkedAsUber && item.isMarkedAsUber ? true : false;

            IsAlreadyMarkedAsUberMarked = item.isMarkedAsUber;
            AlreadyUberMarked = item.isMarkedAsUber;
            // An already marked trip shows the confirm button at once, for unmarking; an unmarked
            // trip shows it only after UberButtonCommand selects it.
            ShowConfirmButton = item.isMarkedAsUber;
            IsCashSelected = false;
            IsNonCashSelected = false;
            IsTripCancelledSelected = false;

            _driverData = DbManager.Instance.FirstOrDefault<DriverBean>();

        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

        }

        List<Trip> trips;

        /// <summary>
        /// Clearing this flag is what lets UnMarkTripAsUber call the API instead of showing its
        /// prompt.
        /// </summary>
        public DelegateCommand UnMarkUberButtonCommand => new DelegateCommand(async () =>
        {
            IsAlreadyMarkedAsUberMarked = false;
        });

        public DelegateCommand UberButtonCommand => new DelegateCommand(async () =>
        {

            // For an unmarked trip each tap toggles the selection and resets the payment choice;
            // for a marked trip it restores the flags, which undoes an earlier
            // UnMarkUberButtonCommand tap.
            if (!TripItem.isMarkedAsUber)
            {
                IsUberMarked = !IsUberMarked;
                IsCashSelected = false;
                IsNonCashSelected = false;
                IsAlreadyMarkedAsUberMarked = !IsAlreadyMarkedAsUberMarked;
                ShowConfirmButton = IsUberMarked;

            }
            else {
                IsUberMarked = false;
                IsAlreadyMarkedAsUberMarked = true;
            }

           


        });

        public DelegateCommand IsCancelledCommand => new DelegateCommand(async () =>
        {
            IsTripCancelledSelected = !IsTripCancelledSelected;
        });

      

        /// <summary>
        /// Cash and non-cash clear each other, so at most one is selected; tapping the selected one
        /// again clears it.
        /// </summary>
        public DelegateCommand CashButtonCommand => new DelegateCommand(async () =>
        {
            IsNonCashSelected = false;           
            IsCashSelected = !IsCashSelected;
        });

        public DelegateCommand ConfirmButtonCommand => new DelegateCommand(async () =>
        {

            // The branch follows the trip's stored mark, not the on-screen flags, so a marked trip
            // can only be unmarked here.
            if (!TripItem.isMarkedAsUber)
            {
                await MarkTripAsUber();
            }
            else
            {
                await UnMarkTripAsUber();

            }

            
        });
        public DelegateCommand NonCashButtonCommand => new DelegateCommand(async () =>
        {
            IsCashSelected = false;
            IsNonCashSelected = !IsNonCashSelected;
          
        });
       
        private async Task MarkTripAsUber()
        {
            // At least one of cash, non-cash or cancelled must be chosen; cancelled alone is
            // enough and sends payment method 0.
            if (IsCashSelected == false && IsNonCashSelected==false && IsTripCancelledSelected==false)
            {
                DialogUtil.ShowDialog("", "Please select payment type");
            }
            else {
                // Payment method code: 0 none, 1 cash, 2 non-cash. The payment commands exclude
                // each other, so only one later assignment applies; e.g. non-cash plus cancelled
                // sends PM 2 with the cancelled flag true.
                int PM =0;
                if (IsCashSelected) {
                    PM = 1;
                }
                if (IsNonCashSelected) {
                    PM = 2;
                }
                _dialog = DialogUtil.ShowProgress("Editing Trip...");
                await RalmeniaApi.MarkTripAsUber(_driverData.SessionID, TripItem.TripID,IsTripCancelledSelected,PM,async driverTripData =>
                {

                    _dialog.Dispose();
                    // A response without a TripID counts as failure and asks the user to retry; no
                    // message is sent.
                    if (driverTripData.TripID != null)
                    {
                        MessagingCenter.Send(this, "MarkedAsUber");

                    }
                    else
                    {
                        DialogUtil.ShowDialog("", "Please try again");
                    }
                }, async (title, message) =>
                {
                    DialogUtil.ShowDialog(title, message);
                    _dialog.Dispose();
                });
            }
        } 
        private async Task UnMarkTripAsUber()
        {
            // True means the unmark tap has not been made, or was undone by UberButtonCommand, so
            // the user is prompted instead.
            if (IsAlreadyMarkedAsUberMarked)
            {
                DialogUtil.ShowDialog("", "Please select un mark uber type");
            }
            else {               
                _dialog = DialogUtil.ShowProgress("Editing Trip...");
                await RalmeniaApi.UnMarkTripAsUber(_driverData.SessionID, TripItem.TripID, async driverTripData =>
                {

                    _dialog.Dispose();
                    MessagingCenter.Send(this, "MarkedAsUber");

                }, async (title, message) =>
                {
                    DialogUtil.ShowDialog(title, message);
                    _dialog.Dispose();
                });
            }
        }

        /// <summary>
        /// Returns true when endTime lies less than 10 minutes before the current local time, and
        /// for any future endTime since the difference is then negative; null gives false. E.g.
        /// ended 9 minutes ago gives 9 &lt; 10, true; 10 minutes ago gives false.
        /// </summary>
        public bool checkForPaymentValitTime(DateTime? endTime)
        {
            if (endTime.HasValue)
            {
                var newDateTime = DateTime.Now;
                DateTime _EndTime = endTime ?? DateTime.Now;
                var diff = newDateTime - _EndTime;
                if (diff.TotalMinutes < 10)
                {
                    //return true if time below 10 minutes
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else {
                return false;
            
            }
        }
    }
}
