/*
 * Navigating to the page and pulling to refresh both run the same command. It fetches the history,
 * replaces the collection and sets ShowNoData. IsBusy is the guard: a trigger that arrives while a
 * load runs is dropped, not queued. A failed load leaves an empty list, so the no-data state shows
 * beside the error.
 */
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
    /// The driver's shift history; loaded when the page is navigated to and on pull to refresh.
    /// </summary>
    public class HistoryPageViewModel : BaseViewModel
    {
        private ObservableCollection<History> histories = new ObservableCollection<History>();
        private bool showNoData;

        public HistoryPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            Title = "History";
        }

        public ObservableCollection<History> Histories
        {
            get => histories;
            set => SetProperty(ref histories, value);
        }

        public bool ShowNoData
        {
            get => showNoData;
            set => SetProperty(ref showNoData, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The property builds a new command each time, but all of them share the IsBusy guard.
            RefreshViewModelCommand.Execute();
        }

        public DelegateCommand RefreshViewModelCommand => new DelegateCommand(async () =>
        {
            // A refresh during a load is lost.
            if (IsBusy) return;
            IsBusy = true;
            ShowNoData = false;
            // Stays empty if the call fails.
            var list = new List<History>();
            await DratabexApi.GetHistory((items) =>
            {
                list = items ?? new List<History>();
                return Task.CompletedTask;
            }, (title, message) =>
            {
                // This exact text is treated as an ended login. It is broadcast through
                // MessagingCenter with this view model as sender, and no dialog is shown.
                if (message == "Invalid Login Id or Password.")
                {
                    MessagingCenter.Send(this, message);
                }
                else
                {
                    DialogUtil.ShowDialog(title, message);
                }
                return Task.CompletedTask;
            });
            // Replaced after the await whether the call succeeded or failed.
            Histories = new ObservableCollection<History>(list);
            ShowNoData = !Histories.Any();
            IsBusy = false;
        });
    }
}
