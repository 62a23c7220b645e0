/*
 * Page code-behind that builds its own view model from the injected navigation service, binds to
 * it, and answers the list's pull-to-refresh by running the view model's refresh command.
 */
using ObreRo.ViewModels;
using Prism.Navigation;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : ContentPage
    {
        HistoryPageViewModel _viewModel;

        public HistoryPage(INavigationService navigationService)
        {
            InitializeComponent();
            _viewModel = new HistoryPageViewModel(navigationService);
            BindingContext = _viewModel;
        }


        void ListViewHistory_Refreshing(object sender, EventArgs e)
        {
            _viewModel.RefreshViewModelCommand.Execute();
            // Runs as soon as Execute returns, so the pull-to-refresh spinner is cleared right
            // after the command call.
            ListViewHistory.IsRefreshing = false;
            ListViewHistory.EndRefresh();
        }
    }
}
