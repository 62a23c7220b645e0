/*
 * The command takes a period and fetches the daily analytics between its start and end. SetGraph
 * then sorts the days, sets a label on each, groups them with ChunkBy and builds one entry per
 * group. The weekday header comes from the first group only. Both collections are replaced, not
 * edited, so the view picks them up through SetProperty. The session comes from the first stored
 * DriverBean, read once when the view model is built.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microcharts;
using ObreRo.Extensions;
using ObreRo.Model.Database;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Network;
using ObreRo.Provider;
using ObreRo.UseCases.DriverEarning;
using ObreRo.UseCases.EarningGraph;
using Prism.Commands;
using Prism.Navigation;

namespace ObreRo.ViewModels
{
    /// <summary>
    /// Loads the daily earnings of a period and shows them a week at a time: date range, total and
    /// a bar chart per week, under a header with the day initials.
    /// </summary>
    public class EarningGraphPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Null when no driver is stored; the request is then sent with a null session id.
        /// </summary>
        private readonly DriverBean _driverData;
        private ObservableCollection<WeekDayViewModel> weekDaysViewModel = new ObservableCollection<WeekDayViewModel>();
        private ObservableCollection<EarningGraphViewModel> earningGraphListViewModel = new ObservableCollection<EarningGraphViewModel>();

        public EarningGraphPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _driverData = DbManager.Instance.FirstOrDefault<DriverBean>();
        }

        public ObservableCollection<WeekDayViewModel> WeekDaysViewModel
        {
            get => weekDaysViewModel;
            set => SetProperty(ref weekDaysViewModel, value);
        }

        public ObservableCollection<EarningGraphViewModel> EarningGraphListViewModel
        {
            get => earningGraphListViewModel;
            set => SetProperty(ref earningGraphListViewModel, value);
        }

        /// <summary>
        /// The getter builds a new command on every read.
        /// </summary>
        public DelegateCommand<EarningViewModel> GetEarningGraphCommand => new DelegateCommand<EarningViewModel>(async (earning) =>
        {
            // A null period does nothing and shows no progress dialog.
            if (earning == null) return;
            var dialog = DialogUtil.ShowProgress(Constants.LoadingEarningGraph);
            List<DriverAnalyticResponse> days = null;
            // The result is kept from inside the callback. On failure a dialog is shown and days
            // stays null.
            await RalmeniaApi.GetDriverAnalyticDataAsync(
                _driverData?.SessionID,
                earning.StartDateTime.ToString(Constants.API_DATE_FORMAT),
                earning.EndDateTime.ToString(Constants.API_DATE_FORMAT),
                data =>
                {
                    days = data;
                    return Task.CompletedTask;
                },
                (title, message) =>
                {
                    DialogUtil.ShowDialog(title, message);
                    return Task.CompletedTask;
                });
            // Runs on failure too, with an empty list, so both collections are cleared before the
            // progress dialog closes.
            SetGraph(days ?? new List<DriverAnalyticResponse>());
            dialog.Dispose();
        });

        private void SetGraph(List<DriverAnalyticResponse> days)
        {
            // Sorting first makes each group hold consecutive days.
            days = days.OrderBy(d => d.StartDateTime).ToList();
            // Each bar is labelled with its day of the month.
            days.ForEach(d =>
            {
                // Always labelled with ALL_WEEK, whatever period the graph was opened for.
                d.TimeFrameValue = EarningPeriodUseCase.TimeFrameValue(d.StartDateTime, Constants.ALL_WEEK, out var dayTime);
                d.TimeDay = dayTime;
            });
            var weeks = days.ChunkBy(Constants.WEEK_DAYS);
            WeekDaysViewModel = new ObservableCollection<WeekDayViewModel>(
                weeks.Take(1).Select(week => new EarningGraphUseCase(week).SetWeekDayViewModel()));
            // Each entry gets its own use case and chart provider, built from the same group.
            EarningGraphListViewModel = new ObservableCollection<EarningGraphViewModel>(weeks.Select(week =>
            {
                var useCase = new EarningGraphUseCase(week);
                return new EarningGraphViewModel
                {
                    EarningDate = useCase.GetEarningDate(),
                    TotalPayment = useCase.GetTotalPayment(),
                    BarChartData = new ChartEntityProvider(week).EarningGraphPageBarChart()
                };
            }));
        }
    }

    /// <summary>
    /// One week of the earnings graph.
    /// </summary>
    public class EarningGraphViewModel
    {
        public string EarningDate { get; set; }
        public string TotalPayment { get; set; }
        public Chart BarChartData { get; set; }
    }
}
