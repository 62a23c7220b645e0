using Acr.UserDialogs;
using ObreRo.Helpers;
using ObreRo.Models;
using Prism.Navigation;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRo.CustomControl;
using Plugin.Connectivity;
using Xamarin.CommunityToolkit.UI.Views.Options;
using ObreRo.ViewModels;
namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LeaveManagmentPage : ContentPage
    {
    }
}
