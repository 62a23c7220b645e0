/*
 * Shows a map that opens on a fixed point with a 3 km radius. The page builds and binds its own
 * view model, then hands the map control to the view model's rank command. Tap handlers forward to
 * view model commands.
 */
using System;
using ObreRo.Model.Ralmenia.request;
using ObreRo.ViewModels.RankPage;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ObreRo.Views.Rank
{
    public partial class RankLocationMapPage : ContentPage
    {
        private readonly RankLocationMapPageViewModel _viewModel;
        private readonly INavigationService _navigationService;

        public RankLocationMapPage(INavigationService navigationService)
        {
            InitializeComponent();
            SetDefaultCameraPosition();
            _navigationService = navigationService;
            _viewModel = new RankLocationMapPageViewModel(navigationService);
            BindingContext = _viewModel;
            // Runs after BindingContext is set and after the camera is placed, so the command
            // receives the map already showing its default region.
            RankMapCommand();
        }

        private void SetDefaultCameraPosition()
        { 
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(25.287344, 51.531932), Distance.FromKilometers(3)));
        }

        private async void NavigateToRankList_Clicked(object sender, EventArgs e)
        {
            // Pushes through the page's own Xamarin navigation stack, not Prism's service. The
            // service is only passed along to the new page.
            await Navigation.PushAsync(new RankListPage(_navigationService));
        }

        private void RankMapCommand()
        {
            _viewModel.GetRankCommand.Execute(map);
        }

        private void NavigateToLocation_Clicked(object sender, EventArgs e)
        {
            var gesture = e as TappedEventArgs;
            // A parameter equal to boxed integer 0 means no location and is ignored. A string "0"
            // would not match this check.
            if (gesture.Parameter.Equals(0))
            {
                return;
            }
            _viewModel.OpenMap.Execute(Convert.ToString(gesture.Parameter));
        }

        private void RefreshMapButton_Clicked(object sender, EventArgs e)
        {
            // Sends the rank code label's current text together with the map as one request
            // object.
            _viewModel.RefreshMapCommand.Execute(new RankMap(lblRankCode.Text,map));
        }
    }
}
