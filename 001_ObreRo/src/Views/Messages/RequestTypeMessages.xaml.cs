/*
 * Page showing messages for one request type; it passes the given model and navigation service to
 * a new view model used as its binding context.
 */
using ObreRo.Model.Dratabex.Messages;
using ObreRo.ViewModels.Messages;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views.Messages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestTypeMessages : ContentPage
    {
        public RequestTypeMessages(RequestTypeMessageModel requestType, INavigationService navigationService)
        {
            InitializeComponent();
            // Each page instance builds its own view model from the request type its caller
            // supplies.
            BindingContext = new RequestTypeMessagesPageViewModel(navigationService, requestType);
        }
    }
}
