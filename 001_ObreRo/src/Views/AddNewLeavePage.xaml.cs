/*
 * Passes the leave form's picker and date choices to the AddLeaveRequestViewModel held in
 * BindingContext. On send, it asks that view model to validate and submit, then closes the page
 * after a non-null reply. If BindingContext holds another type, each handler does nothing.
 */
using System;
using ObreRo.ViewModels;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewLeavePage : ContentPage
    {
        public AddNewLeavePage()
        {
            InitializeComponent();

        }
        void OnLeaveTypeSelectedIndexChanged(object sender, System.EventArgs e)
        {
            var selectedItem = LeaveType.SelectedItem as string;
            // A cleared picker has no text, so the view model keeps its earlier leave type.
            if (!string.IsNullOrEmpty(selectedItem))
            {
                (BindingContext as AddLeaveRequestViewModel)?.setVocationType(selectedItem);
            }
        }

        void OnDurationSelectedIndexChanged(object sender, System.EventArgs e)
        {
            var selectedItem = Duration.SelectedItem as string;
            if (!string.IsNullOrEmpty(selectedItem))
            {
                (BindingContext as AddLeaveRequestViewModel)?.setDurationType(selectedItem);
            }
        }

		void OnDateSelected(object sender, DateChangedEventArgs e)
		{
            var selectedDate = e.NewDate;
            (BindingContext as AddLeaveRequestViewModel)?.setStartDate(selectedDate);
		}

        async void SendLeaveRequest(object sender, System.EventArgs e)
        {
			// With no matching view model, ?? false treats the form as invalid, so nothing is
			// sent.
			if ((BindingContext as AddLeaveRequestViewModel)?.ValidateData() ?? false)
			{
                // This line runs only when the cast above succeeded, so the awaited task is not
                // null.
                var response = await (BindingContext as AddLeaveRequestViewModel)?.AddLeaveRequest();
                // A null response leaves the page open and shows no message.
                if (response != null)
                {
                    DisplayAlert("Leave request", "your request submitted successfully", "OK");
                    await Navigation.PopAsync();
                }
			}
        }
    }
}
