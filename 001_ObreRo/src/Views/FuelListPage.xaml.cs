/*
 * Shows a three-tab fuel list (approved, unapproved, pending) in which a sliding frame and a
 * highlighted label style mark the selected tab. Tapping a label or arriving by navigation moves
 * the frame and swaps the label styles. On arrival the page also runs the view model's fuel
 * command with the "fuelType" parameter.
 */
using ObreRo.Resources;
using ObreRo.ViewModels;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace ObreRo.Views
{
    public partial class FuelListPage : ContentPage, INavigationAware
    {
        FuelListPageViewModel viewmodel;
        public FuelListPage()
        {
            InitializeComponent();
            // The binding context is set by the XAML, so this must follow InitializeComponent.
            viewmodel = BindingContext as FuelListPageViewModel;
            // Starts on the approved tab so the frame and the label styles agree before any
            // navigation.
            navigateBack();
        }
        void ApprovedTapped(object sender, EventArgs e)
        {
            navigateBack();
        }
        void navigateBack()
        {
            // An x of 0 puts the frame over the first tab; the 120 ms animation is not awaited.
            slideFrame.TranslateTo(0, 0, 120);
            // Each handler restyles all three labels, so exactly one keeps the highlighted style.
            lblApproved.Style = Application.Current.Resources["DescriptionLabelStyleRegularS"] as Style;
            lblUnApproved.Style = Application.Current.Resources["DescriptionLabelStyleS"] as Style;
            lblPending.Style = Application.Current.Resources["DescriptionLabelStyleS"] as Style;
        }
        void UnApprovedTapped(object sender, EventArgs e)
        {
            // One frame width plus a 9-unit gap lands on the middle tab; a frame width of 100
            // gives x=109.
            slideFrame.TranslateTo(slideFrame.Width + 9, 0, 120);
            lblUnApproved.Style = Application.Current.Resources["DescriptionLabelStyleRegularS"] as Style;
            lblApproved.Style = Application.Current.Resources["DescriptionLabelStyleS"] as Style;
            lblPending.Style = Application.Current.Resources["DescriptionLabelStyleS"] as Style;
        }
        void PendingTapped(object sender, EventArgs e)
        {
            // Right-aligns the frame in slideGrid; a grid of 320 and a frame of 100 give x=220.
            slideFrame.TranslateTo(slideGrid.Width - slideFrame.Width, 0, 120);
            lblPending.Style = Application.Current.Resources["DescriptionLabelStyleRegularS"] as Style;
            lblApproved.Style = Application.Current.Resources["DescriptionLabelStyleS"] as Style;
            lblUnApproved.Style = Application.Current.Resources["DescriptionLabelStyleS"] as Style;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            var value = parameters.GetValue<string>("fuelType");
            // A "2" parameter selects the Rejected tab, "3" the Pending tab; anything else (also the
            // way back from the add page) shows the Approved visuals, as the approved list is loaded.
            if (value != null && value == "2")
            {
                UnApprovedTapped(null, null);
            }
            else if (value == "3")
            {
                PendingTapped(null, null);
            }
            else
            {
                navigateBack();
            }
            // A missing parameter loads list "1", which matches the approved visuals chosen above.
            viewmodel.GetFuelCommand.Execute(value ?? "1");
        }
    }
}
