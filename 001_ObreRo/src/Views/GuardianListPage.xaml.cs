/*
 * Builds a Xamarin.Forms page whose bindings read from a GuardiansViewModel created for the
 * passenger passed in.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRo.ViewModels;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuardianListPage : ContentPage
    {
        private readonly GuardiansViewModel _viewmodel;
        
        /// <summary>
        /// Leaves _viewmodel null and BindingContext unset.
        /// </summary>
        public GuardianListPage()
        {
            InitializeComponent();
        }
        public GuardianListPage(PassengerViewModel selectedPassenger)
        {
            InitializeComponent();
            _viewmodel = new GuardiansViewModel(selectedPassenger);
            BindingContext = _viewmodel;
        }
    }
}
