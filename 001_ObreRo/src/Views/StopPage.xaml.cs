/*
 * Code-behind for a page with a full-height map and a bottom sheet that lists either stops or
 * passengers. The view model comes from the XAML BindingContext, and the page registers itself as
 * its delegate so the view model can call back for navigation. OnAppearing derives three snap
 * offsets from App.screenHeight. For non-supervisors, the pan handler moves the sheet one snap per
 * drag. Supervisors get a fixed sheet at zero offset, and the pan handler returns early for them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using ObreRo;
using ObreRo.LoginPage;
using ObreRo.ViewModels;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
#pragma warning disable  XF0002
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StopPage : ContentPage, IStopPageDelegate
    {
        /// <summary>
        /// Taken from the BindingContext that InitializeComponent sets up; if it is not a
        /// StopPageViewModel this is null and the constructor fails at setDelegate.
        /// </summary>
        readonly StopPageViewModel viewmodel;
        /// <summary>
        /// Set in OnAppearing to 0 for supervisors and 20 otherwise.
        /// </summary>
        Double CornerRadius;

        /// <summary>
        /// Snap offsets for the sheet's Y translation: top is fixed at 100, half and bottom are
        /// computed in OnAppearing. currentPostionY holds the last settled snap and is compared
        /// with ==, so it must equal one of the three exactly.
        /// </summary>
        private double yTopPosition = 100;
        private  double yHalfPosition;
        private  double yBottomPosition;
        private  double currentPostionY;

        /// <summary>
        /// Direction of the current drag, cleared when the gesture completes. isTurnY latches once
        /// vertical movement passes 5 units, and TotalY is compared with valueY to pick the
        /// direction.
        /// </summary>
        bool up = false;
        bool down = false;
        bool isTurnY = false;
        double valueY;

        public StopPage()
        {
            InitializeComponent();

            // setDelegate runs before CheckUserLoggedIn so any callback the check makes through
            // the delegate reaches this page.
            viewmodel = BindingContext as StopPageViewModel;
            viewmodel.setDelegate(this);
            viewmodel.CheckUserLoggedIn();
        }

        /// <summary>
        /// Stops tab: shows the stops list and time label, moves the highlight style to the stops
        /// label and slides the indicator back to x = 0.
        /// </summary>
        void StopsTapped(Object sender, EventArgs e)
        {
            passengersListView.IsVisible = false;
            stopsListView.IsVisible = true;
            timeLabel.IsVisible = true;
            lblStops.Style = Application.Current.Resources["DescriptionLabelStyleRegularS"] as Style;
            lblPassengers.Style = Application.Current.Resources["DescriptionLabelStyleS"] as Style;
            slideFrame.TranslateTo(0, 0, 120);
            viewmodel.SelectedTab = "S";
            viewmodel.BindStops();
        }
        

        public async Task NavigateToLogin()
        {
            // Shows a toast, then pushes the login page modally over the current page.
            ToastUtil.Show("Please Log in");
            Log.Print("Navigation.NavigationStack.Count: " + Navigation.ModalStack.Count);
            await Navigation.PushModalAsync(new DriverLoginPage());
        }

        public async Task NavigateToGaurdianPage(PassengerViewModel passenger)
        {
            await Navigation.PushAsync(new GuardianListPage(passenger));
        }

        void PassengersTapped(Object sender, EventArgs e)
        {
            stopsListView.IsVisible = false;
            timeLabel.IsVisible = false;
            passengersListView.IsVisible = true;
            lblPassengers.Style = Application.Current.Resources["DescriptionLabelStyleRegularS"] as Style;
            lblStops.Style = Application.Current.Resources["DescriptionLabelStyleS"] as Style;
            // Moves the indicator by its own width plus 9 so it sits under the passengers label.
            slideFrame.TranslateTo(slideFrame.Width + 9, 0, 120);
            viewmodel.SelectedTab = "P";
            viewmodel.BindPassengers();

            // A supervisor's sheet is normally 10 tall; with fewer than 3 passengers it is raised
            // to the half height.
            if (viewmodel.IsSupervisor && viewmodel.PassengersList.Count < 3)
            {
                bottomView.HeightRequest = yHalfPosition;
            }

        }

        void StopTapGesture_ItemTapped(object sender, EventArgs e)
        {
            try
            {
                // A non-tap argument makes this throw, and the empty catch swallows it. A
                // parameter that is not a StopViewModel passes null on.
                StopViewModel obj = (e as TappedEventArgs).Parameter as StopViewModel;
                viewmodel.HideOrShowStopDetail(obj);

            }
            catch (Exception) { }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            mapView.HeightRequest = App.screenHeight;

            // Example: screenHeight 800 gives half = 300 and bottom = 600, with top at 100.
            yHalfPosition = (App.screenHeight / 2)-100;
            yBottomPosition = App.screenHeight - 200;
           
            // Supervisors get a fixed sheet at zero offset and never set currentPostionY. Others
            // start at the half snap, which the pan handler then steps from.
            if (viewmodel.IsSupervisor)
            {
                CornerRadius = 0;
                bottomSheet.TranslateTo(0, 0, 250);

                bottomView.HeightRequest = 10;
            }
            else
            {
                CornerRadius = 20;
                currentPostionY = yHalfPosition;
                bottomSheet.TranslateTo(bottomSheet.X, yHalfPosition, 250);

                bottomView.HeightRequest = yHalfPosition;
            }
            // Each appearance resets the visible list to stops.
            this.passengersListView.IsVisible = false;
            this.stopsListView.IsVisible = true;
            this.timeLabel.IsVisible = true;
        }

        void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (viewmodel.IsSupervisor)
            {
                return;
            }

            switch (e.StatusType)
            {
                case GestureStatus.Running:

                    // && binds tighter than ||, so this reads TotalY >= 5 || (TotalY <= -5 &&
                    // !isTurnY); either way, moving 5 units in either direction sets the latch.
                    if (e.TotalY >= 5 || e.TotalY <= -5 && !isTurnY)
                    {
                        isTurnY = true;
                    }

                    if (isTurnY)
                    {
                        if (e.TotalY < valueY)
                        {
                            up = true;
                            down = false;
                        }
                        else if (e.TotalY > valueY)
                        {
                            down = true;
                            up = false;
                        }
                    }
                    // currentPostionY only changes on Completed, so repeated Running events aim at
                    // the same target. Example: from half, dragging up animates to top (100) and
                    // sets bottomView's height to match.
                    if (up)
                    {

                        if (currentPostionY == yHalfPosition)
                        {

                            bottomSheet.TranslateTo(bottomSheet.X, yTopPosition, 250);
                            bottomView.HeightRequest = yTopPosition;
                        }
                        else if (currentPostionY == yBottomPosition)
                        {
                            bottomSheet.TranslateTo(bottomSheet.X, yHalfPosition, 250);
                            bottomView.HeightRequest = yHalfPosition;
                        }
                    }
                    else if (down)
                    {



                        if (currentPostionY == yTopPosition)
                        {

                            bottomSheet.TranslateTo(bottomSheet.X, yHalfPosition, 250);
                            bottomView.HeightRequest = yHalfPosition;
                        }
                        else if (currentPostionY == yHalfPosition)
                        {
                            bottomSheet.TranslateTo(bottomSheet.X, yBottomPosition, 250);
                            bottomView.HeightRequest = yBottomPosition;
                        }
                    }
                    break;
                // Commits one step in the drag direction. Dragging up at top, or down at bottom,
                // leaves the position unchanged.
                case GestureStatus.Completed:

                    if (up)
                    {

                        if (currentPostionY == yHalfPosition)
                        {

                            currentPostionY = yTopPosition;
                        }
                        else if (currentPostionY == yBottomPosition)
                        {
                            currentPostionY = yHalfPosition;
                        }
                    }
                    if (down)
                    {


                        if (currentPostionY == yTopPosition)
                        {

                            currentPostionY = yHalfPosition;
                        }
                        else if (currentPostionY == yHalfPosition)
                        {
                            currentPostionY = yBottomPosition;
                        }
                    }
                    // Cleared so the next gesture starts without a direction.
                    up = false;
                    down = false;

                    break;
            }
        }

        void tripToggle_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            // Only an invalid trip reverts the switch to off; the toast text depends on whether a
            // trip is in progress.
            if(!viewmodel.IsTripValid)
            {
                ToastUtil.Show(viewmodel.IsTripInProgress ? "Please end the on going trip first" : "Please start the shift");
                tripToggle.IsToggled = false;
            }
        }
    }
}
