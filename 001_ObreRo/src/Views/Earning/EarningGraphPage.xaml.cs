/*
 * Builds the earnings page by creating its own graph view model, binding it, and immediately
 * asking it to load graph data from the supplied earning view model.
 */
using Prism.Navigation;
using ObreRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views.Earning
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EarningGraphPage : ContentPage
    {
        private readonly EarningGraphPageViewModel _viewmodel; 

        public EarningGraphPage(INavigationService navigationService,EarningViewModel earningViewModel)
        {
            InitializeComponent();
            Title = "Earnings";
            _viewmodel = new EarningGraphPageViewModel(navigationService);
            BindingContext=_viewmodel;
            // Runs in the constructor after BindingContext is set, passing the earning view model
            // as the command parameter.
            _viewmodel.GetEarningGraphCommand.Execute(earningViewModel);
        }
          
    }
}
