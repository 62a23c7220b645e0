/*
 * Code-behind for a rank list page that builds its own view model from the injected navigation
 * service, binds to it, and loads rank data on a thread-pool task. Taps are passed on to
 * view-model commands, and pull-to-refresh reruns the same load.
 */
using System;
using System.Threading.Tasks;
using ObreRo.ViewModels.RankPage;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views.Rank
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RankListPage : ContentPage
    {
        private readonly RankListPageViewModel _viewModel;
        private readonly INavigationService _navigationService;
        public RankListPage(INavigationService navigationService)
        {
            InitializeComponent();
            _navigationService = navigationService;
            _viewModel = new RankListPageViewModel(navigationService);
            BindingContext = _viewModel;
            // The returned task is not awaited, so the constructor finishes before the rank data
            // arrives.
            RankDataCommand();
        }

        private async Task RankDataCommand()
        {
            await Task.Run(() => { _viewModel.GetRankDataCommand.Execute(); });
        }

        private void NavigateToLocation_Clicked(object sender, EventArgs e)
        {
            var args = e as TappedEventArgs;
            // A parameter equal to the boxed integer 0 opens no map.
            if (args.Parameter.Equals(0))
            {
                return;
            }
            _viewModel.OpenMap.Execute(Convert.ToString(args.Parameter));
        }

        private void Rank_Clicked(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as RankViewModel;
            _viewModel.RefreshViewModelCommand.Execute(item.Rank.RankCode.ToString());
            // Clearing ItemsSource first makes the list rebind even when ActiveRankList is the
            // same collection instance.
            RankListView.ItemsSource = null;
            RankListView.ItemsSource = _viewModel.ActiveRankList;
        }

        private  async void NavigateToRankMap_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void RankListView_Refreshing(object sender, EventArgs e)
        {
            await RankDataCommand();
            // The refresh indicator is cleared only after the reload task completes.
            RankListView.IsRefreshing = false;
            RankListView.EndRefresh();
        }
    }
}
