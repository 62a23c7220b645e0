/*
 * Modal page asking the user to confirm an SOS: OK records consent, runs the view model's SOS
 * request command, then closes the modal, while Cancel records refusal and closes it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObreRo.ViewModels.ConfirmationPages;
namespace ObreRo.Views.ConfirmationPages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SOSConfirmationPage : ContentPage
    {
        readonly SOSConfirmationPageViewModel _viewmodel;
        /// <summary>
        /// Defaults to false, so the page reads as unconfirmed unless OK was tapped.
        /// </summary>
        public bool UserConfirmed { get; private set; }
        public SOSConfirmationPage()
        {
            InitializeComponent();
            _viewmodel = new SOSConfirmationPageViewModel();
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            UserConfirmed = false;
            await Navigation.PopModalAsync();
        }

        private async void OKButton_Clicked(object sender, EventArgs e)
        {
            UserConfirmed = true;
            // Runs before the modal is popped.
            _viewmodel.CommandSOSRequestType.Execute();
            await Navigation.PopModalAsync();
        }


    }
}
