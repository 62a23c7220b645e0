/*
 * Code-behind that reads its view model from the XAML binding context, gives three lists their
 * item templates, and hides all three lists whenever a borderless entry loses focus.
 */
using ObreRo.ViewModels;
using Xamarin.Forms;

namespace ObreRo.Views
{
    public partial class AddFuelPage : ContentPage
    {
        AddFuelPageViewModel viewmodel;
        public AddFuelPage()
        {
            InitializeComponent();
            // The cast gives null unless the XAML has already set an AddFuelPageViewModel as
            // BindingContext by this point.
            viewmodel = BindingContext as AddFuelPageViewModel;
            fleetList.ItemTemplate = VehicleItemTemplate;
            driverList.ItemTemplate = DriverItemTemplate;
            userList.ItemTemplate = UserItemTemplate;
        }
        private void BorderLessEntry_Unfocused(object sender, FocusEventArgs e)
        {
            viewmodel.ShowEmployees = false;
            viewmodel.ShowFleets = false;
            viewmodel.ShowUsers = false;
        }
    }
}
