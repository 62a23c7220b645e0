/*
 * Connects the page to the StopPageViewModel found in its BindingContext, registers itself as that
 * view model's IStopPageDelegate for login and guardian navigation, and passes tab taps, stop taps
 * and the trip button on to the view model. It also tracks a bottom-sheet position that snaps
 * between three levels (top, half and bottom) and moves one level per completed vertical pan.
 * OnAppearing computes those levels from App.screenHeight, so it has to run before any pan can
 * move the sheet.
 */
using System;
using System.Threading.Tasks;
using ObreRo.ViewModels;
using ObreRo.Views;
using Prism.Navigation;
using Xamarin.Forms;

namespace ObreRo.Views
{
    public partial class RouteDetailsPage : ContentPage, IStopPageDelegate
    {
        private readonly StopPageViewModel viewmodel;

        public RouteDetailsPage()
        {
            InitializeComponent();
            // The `as` cast relies on InitializeComponent having set a StopPageViewModel as
            // BindingContext, because every later call goes through this field.
            viewmodel = (BindingContext as StopPageViewModel);
            // The delegate is registered before the login check, so any callback through
            // IStopPageDelegate during CheckUserLoggedIn reaches this page.
            viewmodel.setDelegate(this);
            viewmodel.CheckUserLoggedIn();
            viewmodel.setStartEndButton(btnTripStart);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
       
        private void StopsTapped(object sender, EventArgs e)
        {
            // The tab code is set before rebinding, so BindStops runs with the stops tab already
            // selected; PassengersTapped does the same with "P".
            viewmodel.SelectedTab = "S";
            viewmodel.BindStops();
        }
        public async Task NavigateToLogin()
        {
            ToastUtil.Show("Please Log in");
            Log.Print("Navigation.NavigationStack.Count: " + Navigation.ModalStack.Count);
            await Navigation.PushModalAsync(new ObreRo.LoginPage.DriverLoginPage());
        }
        public async Task NavigateToGaurdianPage(PassengerViewModel passenger)
        {
            await Navigation.PushAsync(new GuardianListPage(passenger));
        }

        private void PassengersTapped(object sender, EventArgs e)
        {
            viewmodel.SelectedTab = "P";
            viewmodel.BindPassengers();
        }
        private void StopTapGesture_ItemTapped(object sender, EventArgs e)
        {
            try
            {
                // If the parameter is not a StopViewModel, a null stop is passed on; if e is not
                // TappedEventArgs, the exception is caught and the tap is ignored.
                var stop = (e as TappedEventArgs).Parameter as StopViewModel;
                viewmodel.HideOrShowStopDetail(stop);
            }
            catch (Exception)
            {
               
            }
        }
        double CornerRadius;
        double yHalfPosition;
        double yBottomPosition;

        double currentPostionY;
        double yTopPosition = 100;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // For example, with screenHeight 800 the half level is 300 and the bottom level is
            // 600, top stays at 100, and the sheet starts at the bottom.
            yHalfPosition = (App.screenHeight / 2) - 100;
            yBottomPosition = App.screenHeight - 200;
            currentPostionY = yBottomPosition;
        }

        bool up, down;
        bool isTurnY;
        double valueY;
        private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Supervisors cannot move the sheet, so their pans are ignored.
            if (viewmodel.IsSupervisor)
            {
                return;
            }
           
             switch (e.StatusType)
             {
                 case GestureStatus.Running:
                // A drag has to move at least 5 units up or down before its direction is recorded.
                if (e.TotalY >= 5 || e.TotalY <= -5)
                {
                    if (!isTurnY)
                    {
                        isTurnY = true;
                    }
                }
                if (isTurnY)
                {
                    // Both flags are set when TotalY equals valueY; Completed then applies only
                    // the up step.
                    if (e.TotalY <= valueY)
                    {
                        up = true;
                    }
                    if (e.TotalY >= valueY)
                    {
                        down = true;
                    }
                }
                break;

                 case GestureStatus.Canceled:
                     break;

                 case GestureStatus.Completed:
                     // Each completed pan moves one level. Going up, 600 becomes 300 and 300
                     // becomes 100; going down reverses this. The levels are compared by exact
                     // equality, so any other position stays where it is.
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
                     else if (down)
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
                     // Clearing both flags means the next gesture decides its direction on its
                     // own.
                     up = false;
                     down = false;
                     break;
             }
        }


        private void map_tapped(object sender, EventArgs e)
        {

        }

        public async void Expander_Tapped(object sender, EventArgs e)
        {
            var expander = sender as Xamarin.CommunityToolkit.UI.Views.Expander;
            // Scrolling happens only when the expander opens. On iOS the scroll is queued on the
            // main thread after a 100 ms delay instead of being awaited directly.
            if (expander.IsExpanded)

            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        await Task.Delay(100);
                        await scrollView.ScrollToAsync(expander, ScrollToPosition.Start, true);
                    });
                }
                else
                {
                    await scrollView.ScrollToAsync(expander, ScrollToPosition.Start, true);
                }
            }

        }

        #region Private Fields
        private int expandedIndex;
        #endregion
        private void btnTripStart_Clicked(object sender, EventArgs e)
        {
            // Both checks must pass, a valid shift and no other trip in progress, or a toast is
            // shown and nothing changes.
            if (!viewmodel.checkIfShiftIsValid())
            {
                ToastUtil.Show("Please start the shift");
                return;
            }
            if (viewmodel.isTripAlreadyStarted())
            {
                ToastUtil.Show("Please end the on going trip first");
                return;
            }
            // The flag is flipped before the command runs, so the command sees the new trip state.
            viewmodel.HasTripStarted = !viewmodel.HasTripStarted;
            viewmodel.StartAndEndTripCommand.Execute();
        }
    }
}
