/*
 * Shows one of two views, LeavesData or MyLeavesList, switched either by the segmented control or
 * by a "LeaveRequestMessage" broadcast, and each switch asks the bound BalanceLeaveViewModel to
 * load or select the matching data.
 */
using System;

using Xamarin.Forms;
using ObreRo.ViewModels;

namespace ObreRo.Views
{
    public partial class LeaveManagmentPage : ContentPage
    {
        public LeaveManagmentPage()
        {
            InitializeComponent();

            LeavesData.IsVisible = true;
            MyLeavesList.IsVisible = false;
            // This calls the base method directly, so the override below does not run here and the
            // subscription waits for the page to appear.
            base.OnAppearing();
        }

        protected override void OnAppearing()
        {
            // Unsubscribing first stops repeated appearances from stacking duplicate handlers.
            MessagingCenter.Unsubscribe<Object>(this, "LeaveRequestMessage");

            MessagingCenter.Subscribe<Object>(this, "LeaveRequestMessage", (sender) =>
            {

                // Setting segment 1 keeps the control in step with the list shown.
                SegmentSelection.SelectedSegment = 1;
                LeavesData.IsVisible = false;
                MyLeavesList.IsVisible = true;

                (this.BindingContext as BalanceLeaveViewModel)?.selectMyleavesView();

            });
        }

        void Handle_ValueChanged(object sender, SegmentedControl.FormsPlugin.Abstractions.ValueChangedEventArgs e)
        {
            // Values other than 0 or 1 leave the views unchanged.
            switch (e.NewValue)
            {
                case 0:
                    LeavesData.IsVisible = true;
                    MyLeavesList.IsVisible = false;

                    (this.BindingContext as BalanceLeaveViewModel)?.GetLeaveRecordCommand.Execute();

                    break;

                case 1:
                    LeavesData.IsVisible = false;
                    MyLeavesList.IsVisible = true;

                    (this.BindingContext as BalanceLeaveViewModel)?.GetMyLeavesCommand.Execute();

                    break;


            }

        }
    }
}
