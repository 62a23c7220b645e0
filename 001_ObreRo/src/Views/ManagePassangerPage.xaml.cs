/*
 * Code-behind for a page that takes its view model from the XAML binding context and registers
 * itself as that view model's delegate, so the view model can call NavigateToLogin to open a modal
 * login page. Tab taps set SelectedTab to "S" or "P" and rebind the matching list. On appearing,
 * it sizes the map and places the bottom sheet according to whether the user is a supervisor.
 */
using System;
using ObreRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using ObreRo.LoginPage;
using DataStore;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManagePassangerPage : ContentPage, IManagePassangerDelegate
    {
        private readonly ManagePassangerViewModel viewmodel;
        private double yTopPosition = 100;
        private double CornerRadius;
        private string buttonTitleText;
        private double yHalfPosition;
        private double yBottomPosition;
        private double currentPostionY;
        private bool up = false;
        private bool down = false;
        private bool isTurnY;
        private double valueY;

        public ManagePassangerPage()
        {
            InitializeComponent();
            // BindingContext comes from the XAML, so InitializeComponent must run first; any other
            // type leaves viewmodel null and the next call throws.
            viewmodel = BindingContext as ManagePassangerViewModel;
            // The delegate is set before CheckUserLoggedIn so that check can already call back
            // into this page.
            viewmodel.setDelegate(this);
            viewmodel.CheckUserLoggedIn();
        }

        void StopsTapped(System.Object sender, System.EventArgs e)
        {
            viewmodel.SelectedTab = "S";
            viewmodel.BindStops();
        }
        public async Task NavigateToLogin()
        {
            ToastUtil.Show("Please Log in");
            Log.Print("Navigation.NavigationStack.Count: " + Navigation.ModalStack.Count);
          await  Navigation.PushModalAsync(new DriverLoginPage());
        }
        void PassengersTapped(System.Object sender, System.EventArgs e)
        {
            viewmodel.SelectedTab = "P";
            viewmodel.BindPassengers();
            if (viewmodel.IsSupervisor)
            {
                // A supervisor with fewer than 3 passengers gets a taller bottom view; otherwise
                // it keeps its last height.
                if (viewmodel.PassengersList.Count < 3)
                {
                    this.bottomView.HeightRequest = yHalfPosition;
                }
            }
        }

        void StopTapGesture_ItemTapped(System.Object sender, System.EventArgs e)
        {
            // Event args that are not TappedEventArgs end in the empty catch, so the tap does
            // nothing.
            try
            {
                var tappedEventArgs = e as TappedEventArgs;
                var parameter = tappedEventArgs.Parameter;
                StopViewModel stopModel = parameter as StopViewModel;
                viewmodel.HideOrShowStopDetail(stopModel);
            }
            catch (Exception ee)
            {

            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.mapView.HeightRequest = App.screenHeight - 300;
            // For example, a screen height of 800 gives 500 for both the map height and
            // yHalfPosition.
            yHalfPosition = (App.screenHeight) - 300;
            // Supervisors get a square sheet at the top with a 10-unit bottom view; others get a
            // rounded sheet moved down to yHalfPosition.
            if (viewmodel.IsSupervisor)
            {
                this.CornerRadius = 0;
                bottomSheet.TranslateTo(0, 0);
                bottomView.HeightRequest = 10;
            }
            else
            {
                this.CornerRadius = 20;
                this.currentPostionY = yHalfPosition;
                this.bottomSheet.TranslateTo(bottomSheet.X, yHalfPosition);
                bottomView.HeightRequest = (yHalfPosition);
            }
        }
        private async void Assign_Passengers_Clicked(System.Object sender, System.EventArgs args)
        {
            // The route list page receives this same view model instance.
            await Navigation.PushAsync(new RouteListPage(viewmodel));
        }
    }
}
