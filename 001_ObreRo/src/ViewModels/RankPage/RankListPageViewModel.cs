/*
 * Loads rank data from the API for the stored driver session and exposes it as a bindable list. It
 * also provides commands to mark one rank active and to open a map for a rank. The constructor
 * opens a "Loading Ranks..." dialog that stays up until GetRankDataCommand finishes, so the view
 * has to run that command to dismiss it. Data flows from the API success callback into _rankList,
 * then into ActiveRankList as RankViewModel wrappers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ObreRo.Model.Database;
using ObreRo.Model.Ralmenia.request;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Mapper;
using ObreRo.Network;
using ObreRo.UseCases.Rank;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms.Maps;
using ObreRo.Provider;
using Rank = ObreRo.Model.Ralmenia.response.Rank;

namespace ObreRo.ViewModels.RankPage
{
    public class RankListPageViewModel : BaseViewModel
    {
        private readonly IProgressDialog _dialog;
        /// <summary>
        /// Replaced by the success callback and cleared by the failure callback.
        /// </summary>
        private List<Rank> _rankList;
        /// <summary>
        /// Read once in the constructor; its SessionID goes with every rank request, so a driver
        /// record must already be stored.
        /// </summary>
        private readonly DriverBean _driverData;

        public ObservableCollection<RankViewModel> ActiveRankList { get; set; }

        public RankListPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            ActiveRankList = new ObservableCollection<RankViewModel>();
            _dialog = DialogUtil.ShowProgress("Loading Ranks...");
            _rankList = new List<Rank>();
            _driverData = DbManager.Instance.FirstOrDefault<DriverBean>();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }

        #region Get Rank List Data From API

        private async Task GetRankDataAsync(DateTime dtStart)
        {
            // The invariant culture fixes the slashes and the 24-hour clock, so 2:07:09 PM is
            // written as 14:07:09 after the month/day/year part.
            var startDate = dtStart.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            await RalmeniaApi.GetRankDataAsync(_driverData.SessionID, startDate, OnSuccess, OnFailed);

            // Local callbacks handed to the API. ToList stores a separate list, so later clearing
            // leaves the list passed in untouched.
            async Task OnSuccess(List<Rank> driverShiftData)
            {
                _rankList = driverShiftData.ToList();
                await Task.CompletedTask;
            }

            // On failure the error dialog is shown, the list is emptied and the loading dialog is
            // closed here.
            async Task OnFailed(string title, string message)
            {
                DialogUtil.ShowDialog(title, message);
                _rankList?.Clear();
                _dialog.Dispose();
                await Task.CompletedTask;
            }
        }

        #endregion

        private async Task SetRankListViewModel()
        {
            await GetRankDataAsync(DateTime.Now);

            // Cleared before the null check, so a null list ends with an empty display rather than
            // stale ranks.
            ActiveRankList?.Clear();

            if (_rankList == null) return;
            _rankList.ForEach(rank => ActiveRankList.Add(new RankViewModel { Rank = rank }));
        }
 
        public DelegateCommand<string> RefreshViewModelCommand
        {
            get
            {
                // A new command is built on every get. The use case wraps the current list,
                // deactivates all ranks, then activates the one matching rankCode.
                return new DelegateCommand<string>((rankCode) =>
                {
                    var rankManager = new RankUseCase(ActiveRankList);
                    rankManager.MakeAllRankInActive();
                    rankManager.MakeRankActive(rankCode);

                });
            }
        }

        public DelegateCommand GetRankDataCommand
        {
            get
            {
                return new DelegateCommand(async() =>
                {
                    await SetRankListViewModel();
                    // Reached after both success and failure; on failure OnFailed has already
                    // disposed this dialog.
                    _dialog.Dispose();
                });
            }
        }

        public DelegateCommand<string> OpenMap
        {
            get
            {
                return new DelegateCommand<string>(async (rankCode) =>
                {
                    await MapProvider.OpenMap(rankCode, ActiveRankList);
                });
            }
        }

    }
}
