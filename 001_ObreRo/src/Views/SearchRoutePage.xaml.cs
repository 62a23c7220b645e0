/*
 * Code-behind for a route search page that, each time the page appears, passes its search bar and
 * activity indicator to the view model from its binding context, and opens a popup page from a
 * button.
 */
using System;
using ObreRo.ViewModels;
using Rg.Plugins.Popup.Services;
namespace ObreRo.Views
{
    public partial class SearchRoutePage 
    {
        SearchRouteViewModel vmodel;
        public SearchRoutePage()
        {
          
            InitializeComponent();
            vmodel = this.BindingContext as SearchRouteViewModel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Read again here because the binding context may change after construction; when it
            // is not a SearchRouteViewModel, the cast yields null and setup is skipped.
            vmodel = this.BindingContext as SearchRouteViewModel;
            if(vmodel != null)
            {
                vmodel.setSearchBarItem(srcBar);
                vmodel.setActivityIndicator(activityIndicator);
            }
        }
        private void ButtonPopup_Clicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PushAsync(new SearchPopupViewPage());
        }
    }
}
