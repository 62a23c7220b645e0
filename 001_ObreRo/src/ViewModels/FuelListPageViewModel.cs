using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;

namespace ObreRo.ViewModels
{
    /// <summary>
    /// Lists the fuel records of one status ("1" approved, "2" rejected, "3" pending); a pending
    /// record can be approved or rejected, after which the list is loaded again.
    /// </summary>
    public class FuelListPageViewModel : BaseViewModel
    {
        private ObservableCollection<FuelItemViewModel> fuels = new ObservableCollection<FuelItemViewModel>();
        private bool showNoData;
        private string status = "1";

        public FuelListPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            Title = "Fuel";
        }

        public ObservableCollection<FuelItemViewModel> Fuels
        {
            get => fuels;
            set => SetProperty(ref fuels, value);
        }

        public bool ShowNoData
        {
            get => showNoData;
            set => SetProperty(ref showNoData, value);
        }

        public DelegateCommand<string> GetFuelCommand => new DelegateCommand<string>(async (param) =>
        {
            status = param ?? "1";
            IsBusy = true;
            ShowNoData = false;
            var requested = status;
            var list = new List<Fuel>();
            await DratabexApi.GetFuel(int.TryParse(requested, out var code) ? code : 1, (records) =>
            {
                list = records ?? new List<Fuel>();
                return Task.CompletedTask;
            }, OnFailure);
            // A newer tab tap may have replaced the status meanwhile; only its answer is shown.
            if (requested != status) return;
            Fuels = new ObservableCollection<FuelItemViewModel>(list.Select(fuel => new FuelItemViewModel(this, fuel, requested)));
            ShowNoData = !Fuels.Any();
            IsBusy = false;
        });

        /// <summary>
        /// decision 1 approves and 2 rejects the record; the current tab is reloaded afterwards.
        /// </summary>
        internal async Task DecideAsync(FuelItemViewModel item, int decision)
        {
            if (item?.Fuel == null) return;
            IsBusy = true;
            await DratabexApi.FuelApproval(item.Fuel.Id, decision, (s) =>
            {
                ToastUtil.Show(decision == 1 ? "Fuel record approved" : "Fuel record rejected");
                return Task.CompletedTask;
            }, OnFailure);
            IsBusy = false;
            GetFuelCommand.Execute(status);
        }

        private Task OnFailure(string title, string message)
        {
            if (message == "Invalid Login Id or Password.")
            {
                MessagingCenter.Send(this, message);
            }
            else
            {
                DialogUtil.ShowDialog(title, message);
            }
            return Task.CompletedTask;
        }
    }
}
