/*
 * Holds the shift page header: the date, the number of shifts and the total amount, each raising a
 * change notification when set.
 */
using ObreRo.Resources.Languages;
using Prism.Mvvm;

namespace ObreRo.ViewModels
{
    public class ShiftViewModel : BindableBase
    {
        private string _shiftDate;
        private int _noOfShifts;
        private string _totalAmount;

        public string ShiftDate
        {
            get => _shiftDate;
            set => SetProperty(ref _shiftDate, value);
        }

        public int NoOfShifts
        {
            get => _noOfShifts;
            set => SetProperty(ref _noOfShifts, value);
        }

        public string TotalAmount
        {
            // Returns the stored amount prefixed with the localized currency and a space, e.g. the
            // currency text then " 120". A null amount still yields the prefix.
            get => Language.Currency + " " + _totalAmount;
            set => SetProperty(ref _totalAmount, value);
        }
    }
}
