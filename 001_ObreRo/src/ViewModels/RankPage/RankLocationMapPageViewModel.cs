/*
 * Loads ranks for the stored driver session, draws them as shapes on a map and shows the selected
 * rank's details through RankData. GetRankCommand loads the ranks, draws them and closes the
 * constructor's dialog. RefreshMapCommand shows that dialog again and reloads and redraws. When
 * the rank code is numeric, it also looks up that active rank, maps it into RankData and moves the
 * map to its polygon. RankEntityProvider receives this view model for drawing and camera moves.
 * RankViewModel adds a demand colour to each rank, and RankDataViewModel holds the bindable
 * details.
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
using ObreRo.Provider;
using ObreRo.UseCases.Rank;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms.Maps;
using Rank = ObreRo.Model.Ralmenia.response.Rank;

namespace ObreRo.ViewModels.RankPage
{
    public class RankLocationMapPageViewModel : BaseViewModel
    {
        private readonly IProgressDialog _dialog;
        private List<Rank> _rankList;
        private readonly DriverBean _driverData;
        /// <summary>
        /// Backing field for RankData; a refresh replaces it as a whole rather than editing its
        /// fields.
        /// </summary>
        private RankDataViewModel _rankData;

        public ObservableCollection<RankViewModel> ActiveRankList { get; set; }

        public RankDataViewModel RankData
        {
            get => _rankData;
            set => SetProperty(ref _rankData, value);
        }

        public RankLocationMapPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            
            // Shown at construction; the first GetRankCommand run disposes it, and
            // RefreshMapCommand shows it again.
            _dialog = DialogUtil.ShowProgress("Loading Ranks...");
            _rankList = new List<Rank>();
            _driverData = DbManager.Instance.FirstOrDefault<DriverBean>();
            ActiveRankList = new ObservableCollection<RankViewModel>();
            RankData = new RankDataViewModel();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }

        #region Get Rank List Data From API

        private async Task GetRankDataAsync(DateTime dtStart)
        {
            // Month/day/year with 24-hour time, independent of the device culture.
            var startDate = dtStart.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            await RalmeniaApi.GetRankDataAsync(_driverData.SessionID, startDate, OnSuccess, OnFailed);

            async Task OnSuccess(List<Rank> driverShiftData)
            {
                _rankList = driverShiftData.ToList();
                await Task.CompletedTask;
            }

            // On failure the error dialog is shown, the rank list is emptied and the loading
            // dialog is closed.
            async Task OnFailed(string title, string message)
            {
                DialogUtil.ShowDialog(title, message);
                _rankList?.Clear();
                _dialog.Dispose();
                await Task.CompletedTask;
            }
        }

        #endregion

        #region Get rank list view model & create polygon shapes

        private async Task SetRankViewModel()
        {
            await GetRankDataAsync(DateTime.Now);

            // Cleared before the null check, so a missing list leaves no stale ranks on the map.
            ActiveRankList?.Clear();

            if (_rankList == null) return;

            _rankList.ForEach(rank => ActiveRankList.Add(new RankViewModel { Rank = rank }));
        }

        private void CreateRankShapes(Map map)
        {
            // Given the whole view model; SetRankShapes calls this only after the rank list has
            // been reloaded.
            var rankPageProvider = new RankEntityProvider(this);
            rankPageProvider.CreateRankShapes(map);
        }


        #endregion

        public DelegateCommand<Map> GetRankCommand
        {
            get
            {
                return new DelegateCommand<Map>(async (Map map) =>
                {
                    await SetRankShapes(map);

                    _dialog.Dispose();
                });
            }
        }

        public DelegateCommand<RankMap> RefreshMapCommand
        {
            get
            {
                return new DelegateCommand<RankMap>(async (RankMap rankMap) =>
                {
                    // Reuses the dialog created in the constructor rather than opening a new one.
                    _dialog.Show();

                    await SetRankShapes(rankMap.Map);

                    // A code such as "12" parses and updates the details and the camera. A code
                    // such as "A1" only redraws the shapes and leaves RankData and the camera
                    // unchanged.
                    if (int.TryParse(rankMap.RankCode, out var rankCode))
                    {
                        var rankLocationService = new RankEntityProvider(this);
                        var rankManager = new RankUseCase(ActiveRankList);

                        //Get active rank by rank code
                        var activeRank = rankManager.GetActiveRank(rankCode);

                        // Assigning a new object raises a single RankData change for the bindings.
                        RankData = MappingRankLocationPageViewModel.Map(activeRank);
                        rankLocationService.MoveToRankLocation(activeRank.PolygonLatLng, rankMap.Map);
                    }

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


        /// <summary>
        /// The list must be reloaded before shapes are created, so the drawing uses the fresh
        /// ranks.
        /// </summary>
        private async Task SetRankShapes(Map map)
        {
            //create polygon and add to map
            await SetRankViewModel();
            CreateRankShapes(map);
        }
    }

    /// <summary>
    /// Wraps one API rank for binding. HighDemandColor is computed from the rank's vehicle count on
    /// every read, so Rank must be set before the view reads it.
    /// </summary>
    public class RankViewModel : Prism.Mvvm.BindableBase
    {
        public Rank Rank { get; set; }

        /// <summary>
        /// to update number color as per vehicle
        /// count
        /// </summary>
        public Xamarin.Forms.Color HighDemandColor
        {
            get
            {
                return RankDemandUseCase.GetHighDemandColor(Rank.AvailableVehicleCount);
            }
        }
    }

    /// <summary>
    /// Bindable details of the selected rank. The vehicle count is nullable, so an unknown count is
    /// kept apart from zero.
    /// </summary>
    public class RankDataViewModel : Prism.Mvvm.BindableBase {
        private string _rankName;
        private int _rankCode;
        private int? _availableVehicleCount;
        private string _totalTripPast1Hour;

        public string RankName
        {
            get => _rankName;
            set => SetProperty(ref _rankName, value);
        }
        public int RankCode
        {
            get => _rankCode;
            set => SetProperty(ref _rankCode, value);
        }

        public int? AvailableVehicleCount
        {
            get => _availableVehicleCount;
            set => SetProperty(ref _availableVehicleCount, value);
        }
        public string TotalTripPast1Hour
        {
            get => _totalTripPast1Hour;
            set => SetProperty(ref _totalTripPast1Hour, value);
        }
    }
}
