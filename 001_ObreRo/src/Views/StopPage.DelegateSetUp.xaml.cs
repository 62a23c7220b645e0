/*
 * Connects the page to its view model: when the binding context changes, it keeps the context as
 * the view model and registers itself as its delegate, and image clicks call the view model's
 * Update.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using ObreRo.ViewModels;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StopPage : ContentPage, IStopPageDelegate
    {
        void ImgUpdate_Clicked(object sender, EventArgs e)
        {
            
                viewModel.Update(sender, e);
          
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A context that is not a StopPageViewModel gives null here.
            viewModel = BindingContext as StopPageViewModel;
            viewModel.Delegate = this;
        }
    }
}
