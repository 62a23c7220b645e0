/*
 * Shows request-type messages and inbox messages in tabs, building a fresh view model each time
 * the page appears or either list is pulled to refresh. Tapping an item pushes a detail page:
 * request items open their own page, while inbox items open a page holding every loaded message
 * from that item's sender.
 */
using System;
using System.Linq;

using ObreRo.Model.Dratabex.Messages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views.Messages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabbedPage1 : TabbedPage
    {
        private readonly Prism.Navigation.INavigationService _navigationService;
        public TabbedPage1(Prism.Navigation.INavigationService navigationService)
        {
            InitializeComponent();
            _navigationService = navigationService;
        }
        /// <summary>
        /// Rebuilding here makes the lists reload after returning from a pushed detail page.
        /// </summary>
        protected override void OnAppearing()
        {
            UpdateBindingContext();
        }

        void RequestReportList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with null, and this return
            // ignores that call.
            if (e.SelectedItem == null)
            {
                return;
            }

            var selectedItem = (RequestTypeMessageModel)e.SelectedItem;

            Navigation.PushAsync(new RequestTypeMessages(selectedItem, _navigationService));

            //Deselect Item
            ((ListView)sender).SelectedItem = null;
        }

        void InboxMesaageList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            var selectedItem = (InboxMessageModel)e.SelectedItem;

            // For example, tapping a message whose SenderId is 7 gathers every loaded message
            // whose Data.SenderId is 7.
            var senderMessages = (this.BindingContext as ViewModels.Messages.TabbedPage1ViewModel)?.InboxMessages?.Where(m => m.Data.SenderId == selectedItem.SenderId).ToList();
            if (senderMessages is null || !senderMessages.Any()) return;

            Navigation.PushAsync(new InboxMessagePage(_navigationService, senderMessages));

            //Deselect Item
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Ends the refresh indicator on both lists, then reloads by replacing the binding context.
        /// </summary>
        void RequestReportList_Refreshing(object sender, EventArgs e)
        {
            RequestReportList.IsRefreshing = false;
            RequestReportList.EndRefresh();

            InboxMesaageList.IsRefreshing = false;
            InboxMesaageList.EndRefresh();

            UpdateBindingContext();
        }
        void UpdateBindingContext()
        {
            BindingContext = new ViewModels.Messages.TabbedPage1ViewModel(_navigationService);
        }
    }
}
