/*
 * Creates the inbox page from compiled XAML and binds it to a view model built from the supplied
 * navigation service and message list.
 */
using ObreRo.Model.Dratabex.Messages;
using ObreRo.ViewModels.Messages;
using Prism.Navigation;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views.Messages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InboxMessagePage : ContentPage
    {
        public InboxMessagePage(INavigationService navigationService, List<InboxMessage> inboxMessages)
        {
            InitializeComponent();
            // Set after InitializeComponent so the XAML-created child elements exist and inherit
            // this context for their bindings.
            BindingContext = new InboxMessagePageViewModel(navigationService, inboxMessages);
        }
    }
}
