using System.Windows.Input;
using ObreRo.Model.Dratabex;
using Prism.Commands;

namespace ObreRo.ViewModels
{
    /// <summary>
    /// One card of the fuel list: the record, the status it was listed under ("1" approved,
    /// "2" rejected, "3" pending) and, for a pending record, the approve/reject taps.
    /// </summary>
    public class FuelItemViewModel
    {
        public FuelItemViewModel(FuelListPageViewModel owner, Fuel fuel, string status)
        {
            Fuel = fuel;
            Status = status;
            TapOnApprove = new DelegateCommand<FuelItemViewModel>(async item => await owner.DecideAsync(item ?? this, 1));
            TapOnReject = new DelegateCommand<FuelItemViewModel>(async item => await owner.DecideAsync(item ?? this, 2));
        }

        public Fuel Fuel { get; }

        // Kept as text so the XAML DataTriggers (Value="1".."3") match it directly.
        public string Status { get; }

        public bool StatusPending => Status == "3";

        public ICommand TapOnApprove { get; }

        public ICommand TapOnReject { get; }
    }
}
