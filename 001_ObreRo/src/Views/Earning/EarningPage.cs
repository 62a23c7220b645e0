/*
 * Builds its layout in code: a header with the period label and Filter button, rows bound by path
 * to whatever BindingContext holds, the chart and the graph button. The constructor loads this
 * week, and the filter sheet reloads another period. LoadEarning fetches the analytics, labels
 * each entry for the chosen period, stores the range in _period, and replaces BindingContext with
 * a mapped EarningViewModel and the chart with a new one. The graph button opens EarningGraphPage
 * for the stored range. LoadEarning is async void, so callers do not wait for it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microcharts.Forms;
using ObreRo.Mapper;
using ObreRo.Model.Database;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Network;
using ObreRo.Provider;
using ObreRo.Resources.Languages;
using ObreRo.UseCases.DriverEarning;
using ObreRo.Utils;
using ObreRo.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;

namespace ObreRo.Views.Earning
{
    /// <summary>
    /// The "Earnings" menu page: totals and a bar chart for this week, month or year (picked from
    /// the filter sheet), and a link to the weekly earnings graph of the same period.
    /// </summary>
    public class EarningPage : ContentPage
    {
        /// <summary>
        /// Only passed on to EarningGraphPage; this page pushes through its own Navigation.
        /// </summary>
        private readonly INavigationService _navigationService;
        private readonly Label _periodLabel = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        private readonly ChartView _chartView = new ChartView { HeightRequest = Constants.EARNING_GRAPH_HEIGHT };
        // The period shown (start and end only), which the earnings graph is loaded for.
        private EarningViewModel _period;

        public EarningPage(INavigationService navigationService)
        {
            _navigationService = navigationService;
            Title = Constants.EARNING;

            var filterButton = new Button { Text = "Filter", HorizontalOptions = LayoutOptions.EndAndExpand };
            filterButton.Clicked += FilterEarning_Clicked;
            var graphButton = new Button { Text = "Week's Earning" };
            graphButton.Clicked += async (s, e) =>
            {
                // _period is null until the first load finishes, so an early tap does nothing.
                if (_period != null) await Navigation.PushAsync(new EarningGraphPage(_navigationService, _period));
            };

            var totals = new StackLayout { Padding = new Thickness(15, 5) };
            // These paths resolve against the BindingContext set in LoadEarning, so the values
            // stay empty until then.
            totals.Children.Add(Row("Period", nameof(EarningViewModel.EarningDate)));
            totals.Children.Add(Row("Total (" + Constants.QAR_CURRENCY + ")", nameof(EarningViewModel.TotalPayment)));
            totals.Children.Add(Row(Constants.CASH, nameof(EarningViewModel.CashPayment)));
            totals.Children.Add(Row(Constants.NON_CASH, nameof(EarningViewModel.NonCashPayment)));
            totals.Children.Add(Row("Tip", nameof(EarningViewModel.TotalTip)));
            totals.Children.Add(Row("Trips", nameof(EarningViewModel.NoOfTrips)));
            totals.Children.Add(Row("Online", nameof(EarningViewModel.OnlineTimeValue)));

            var header = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15, 10, 15, 0) };
            header.Children.Add(_periodLabel);
            header.Children.Add(filterButton);

            var page = new StackLayout();
            page.Children.Add(header);
            page.Children.Add(totals);
            page.Children.Add(_chartView);
            page.Children.Add(graphButton);
            Content = new ScrollView { Content = page };

            // The label is set by hand to match the first load, which the constructor does not
            // wait for.
            _periodLabel.Text = Language.ThisWeek + " :";
            LoadEarning(Constants.THIS_WEEK);
        }

        private static View Row(string caption, string path)
        {
            var value = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
            // The value label takes the page's BindingContext, so each new context rebinds the
            // row.
            value.SetBinding(Label.TextProperty, path);
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(new Label { Text = caption });
            row.Children.Add(value);
            return row;
        }

        private async void FilterEarning_Clicked(object sender, EventArgs e)
        {
            // Gives the tapped text, the Cancel text, or null when the sheet is dismissed.
            string action = await DisplayActionSheet(Language.ShowEarningFor, Language.Cancel, null, Language.ThisWeek, Language.ThisMonth, Language.ThisYear);
            // Turns the localized text back into its resource name, which LoadEarning takes as the
            // period.
            var filterValueInResx = ResourceUtil.GetResxNameByValue(action);
            // A dismissed sheet or Cancel keeps the current period and data.
            if (string.IsNullOrEmpty(filterValueInResx) || filterValueInResx.Equals("Cancel"))
            {
                return;
            }
            _periodLabel.Text = action + " :";
            LoadEarning(filterValueInResx);
        }

        /// <summary>
        /// Loads the analytics of the period ("ThisWeek", "ThisMonth" or "ThisYear") and shows its
        /// totals and one bar per time frame the server returns.
        /// </summary>
        private async void LoadEarning(string period)
        {
            // Start and end dates of the chosen period.
            var range = EarningPeriodUseCase.GetFilterDate(period);
            var dialog = DialogUtil.ShowProgress(Constants.LoadingEarning);
            // The first stored driver; with none, the session id sent is null.
            var driver = DbManager.Instance.FirstOrDefault<DriverBean>();
            var data = new List<DriverAnalyticResponse>();
            await RalmeniaApi.GetDriverAnalyticDataAsync(
                driver?.SessionID,
                range.StartDateTime.ToString(Constants.API_DATE_FORMAT),
                range.EndDateTime.ToString(Constants.API_DATE_FORMAT),
                analytics =>
                {
                    // A null answer keeps the empty list.
                    data = analytics ?? data;
                    return Task.CompletedTask;
                },
                (title, message) =>
                {
                    // After a failure the load goes on with no data, so the totals and chart are
                    // reset.
                    DialogUtil.ShowDialog(title, message);
                    return Task.CompletedTask;
                });
            data.ForEach(d =>
            {
                // Labels each entry for the period chosen here, unlike the graph page, which
                // always uses ALL_WEEK.
                d.TimeFrameValue = EarningPeriodUseCase.TimeFrameValue(d.StartDateTime, period, out var dayTime);
                d.TimeDay = dayTime;
            });
            // Stored even when the call failed, so the graph button still opens this range.
            _period = range;
            // A new context on each load refreshes every bound row at once.
            BindingContext = MappingEarningPageViewModel.Map(data, range.StartDateTime, range.EndDateTime);
            _chartView.Chart = new ChartEntityProvider(data).EarningPageBarChart();
            // Closed only after the totals and chart are replaced.
            dialog.Dispose();
        }
    }
}
