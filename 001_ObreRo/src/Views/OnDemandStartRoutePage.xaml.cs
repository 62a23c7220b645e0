/*
 * Drives a route screen with a stops list, a passengers list and a draggable bottom sheet, and
 * passes trip start requests to StartSearchedRouteViewModel. Both constructors take the view model
 * from the XAML BindingContext, register the page as its delegate and then run its login check.
 * OnAppearing computes the sheet's snap heights from App.screenHeight. The pan handler previews a
 * one-step move while the drag runs and stores it in currentPostionY when the gesture completes;
 * supervisors cannot pan.
 */
using ObreRo.ViewModels;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnDemandStartRoutePage : ContentPage, IStopPageDelegate
    {
        double yTopPosition = 100;
        readonly StartSearchedRouteViewModel viewmodel;
        TimeSlots selectedTimeSlot;
        private double CornerRadius;
        /// <summary>
        /// Set in OnAppearing. With a screenHeight of 800, half is 300 and bottom is 600, so the
        /// sheet snaps to 100, 300 or 600.
        /// </summary>
        double yHalfPosition;
        double yBottomPosition;
        /// <summary>
        /// This is the committed snap position. Exact double equality against the three position
        /// fields works because it is only ever assigned from them.
        /// </summary>
        double currentPostionY;
        bool up, down;
        /// <summary>
        /// Becomes true once the drag reaches 5 units vertically; direction is read only after
        /// that.
        /// </summary>
        bool isTurnY;
        double valueY;
        public OnDemandStartRoutePage()
        {
            InitializeComponent();
            SetItemTemplates();
            // The XAML must supply a StartSearchedRouteViewModel as BindingContext, or viewmodel
            // is null and the next call throws.
            viewmodel = BindingContext as StartSearchedRouteViewModel;
            // The page is registered first, so calls made through the delegate by the following
            // steps reach this page.
            viewmodel.setDelegate(this);
            viewmodel.CheckUserLoggedIn();
        }

        public OnDemandStartRoutePage(TimeSlots data)
        {
            InitializeComponent();
            SetItemTemplates();
            selectedTimeSlot = data;
            viewmodel = BindingContext as StartSearchedRouteViewModel;
            viewmodel.setDelegate(this);
            // The view model gets the slot before the login check runs.
            viewmodel.setSelectedDataAsync(data);
            viewmodel.CheckUserLoggedIn();
        }

        void StopsTapped(object sender, System.EventArgs e)
        {
            stopsListView.IsVisible = true;
            viewmodel.SelectedTab = "S";
            viewmodel.BindStops();
        }

        public async Task NavigateToLogin()
        {
            ToastUtil.Show("Please Log in");
            // The count logged is the modal stack's, whatever the label says.
            Log.Print("Navigation.NavigationStack.Count: " + Navigation.ModalStack.Count);
            await Navigation.PushModalAsync(new LoginPage.DriverLoginPage());
        }

        void PassengersTapped(object sender, System.EventArgs e)
        {
            stopsListView.IsVisible = false;
            viewmodel.SelectedTab = "P";
            viewmodel.BindPassengers();
            // Supervisors never reach the pan handler, so this is the only place shown that
            // resizes their sheet.
            if (viewmodel.IsSupervisor && viewmodel.PassengersList.Count < 3)
            {
                bottomView.HeightRequest = yHalfPosition;
            }
        }

        private void StopTapGesture_ItemTapped(object sender, EventArgs e)
        {
            try
            {
                // If e is not TappedEventArgs, the NullReferenceException is caught below. If the
                // parameter is not a StopViewModel, null is passed on.
                StopViewModel stop = (e as TappedEventArgs).Parameter as StopViewModel;
                viewmodel.HideOrShowStopDetail(stop);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // These are recomputed on every appearance, and the committed position is reset to
            // bottom.
            yHalfPosition = (App.screenHeight / 2) - 100;
            yBottomPosition = App.screenHeight - 200;
            currentPostionY = yBottomPosition;
        }

        private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)

        {
            if (viewmodel.IsSupervisor)
                return;
            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    #region
                    if (e.TotalY >= 5 || e.TotalY <= -5)
                    {
                        if (!isTurnY)
                            isTurnY = true;
                    }
                    if (isTurnY)
                    {
                        //Checking the motion is bottom to top
                        if (e.TotalY <= valueY)
                            up = true;
                        //Checking the motion is top to bottom
                        if (e.TotalY >= valueY)
                            down = true;
                    }
                    // Running fires many times per drag, but currentPostionY only changes on
                    // Completed, so every event targets the same one-step move. For example, a
                    // drag up from 600 keeps animating to 300, and Completed then records 300.
                    if (up)
                    {
                        if (currentPostionY == yHalfPosition)
                        {
                            // TranslateTo is not awaited, so the height request is set while the
                            // animation is still running.
                            bottomSheet.TranslateTo(bottomSheet.X, yTopPosition);
                            bottomView.HeightRequest = yTopPosition;
                        }
                        else if (currentPostionY == yBottomPosition)
                        {
                            bottomSheet.TranslateTo(bottomSheet.X, yHalfPosition);
                            bottomView.HeightRequest = yHalfPosition;
                        }
                    }
                    else if (down)
                    {
                        if (currentPostionY == yTopPosition)
                        {
                            bottomSheet.TranslateTo(bottomSheet.X, yHalfPosition);
                            bottomView.HeightRequest = yHalfPosition;
                        }
                        else if (currentPostionY == yHalfPosition)
                        {
                            bottomSheet.TranslateTo(bottomSheet.X, yBottomPosition);
                            bottomView.HeightRequest = yBottomPosition;
                        }

                    }
                    #endregion
                    break;
                // Commits the step shown during Running. Up is checked first, so if both flags
                // were set, only the up step is committed, as in Running.
                case GestureStatus.Completed:
                    #region
                    if (up)
                    {
                        if (currentPostionY == yHalfPosition)
                            currentPostionY = yTopPosition;
                        else if (currentPostionY == yBottomPosition)
                            currentPostionY = yHalfPosition;
                    }
                    else if (down)
                    {
                        if (currentPostionY == yTopPosition)
                            currentPostionY = yHalfPosition;
                        else if (currentPostionY == yHalfPosition)
                            currentPostionY = yBottomPosition;
                    }
                    up = false;
                    down = false;
                    #endregion
                    break;
            }
        }

        void map_tapped(object sender, System.EventArgs e)
        {
        }
        void btnTripStart_Clicked(object sender, System.EventArgs e)
        {

            // The shift check comes before the ongoing-trip check, so only the first failing
            // condition shows a toast.
            if (!viewmodel.checkIfShiftIsValid())
            {
                ToastUtil.Show("Please start the shift");
                return;
            }
            if(viewmodel.isTripAlreadyStarted())
            {
                ToastUtil.Show("Please end the on going trip first");
                return;
            }
            // The flag is toggled before the command executes, and only when both checks pass.
            viewmodel.HasTripStarted = !viewmodel.HasTripStarted;
            viewmodel.StartAndEndTripCommand.Execute();

        }

        public async Task NavigateToGaurdianPage(PassengerViewModel passenger)
        {
            // Unlike the login page, this page is pushed onto the normal navigation stack rather
            // than shown modally.
            await Navigation.PushAsync(new GuardianListPage(passenger));
        }
    }
}
