/*
 * Backs the tabbed page and listens for the "NotificationReceived" message that App sends with a
 * string dictionary. It queues any handling of that message on the main thread. Navigation events
 * pass through to the base view model. If OnNavigatedTo throws, the exception goes no further: the
 * home facade is asked to dismiss its dialog instead.
 */
using ObreRo.Facade;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.Services;
using ObreRo.Utils;
using ObreRo.Views;
using Prism.AppModel;
using Prism.Navigation;
using System.Collections.Generic;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using ObreRo.Mapper;
using System.ComponentModel;
using ObreRo.Model.Ralmenia.response;


namespace ObreRo.ViewModels
{
    public class TabbedPageViewModel : BaseViewModel, INotifyPropertyChanged
    {
        private IHomeFacade homeFacade;
        public TabbedPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            // MessagingCenter matches registrations by sender type, argument type and message
            // name. This removal therefore targets a registration with a string argument.
            MessagingCenter.Unsubscribe<App, string>(this, "NotificationReceived");
            MessagingCenter.Subscribe<App, Dictionary<string, string>>(this, "NotificationReceived", (sender, param) =>
            {
                // Messages can arrive off the UI thread, so any handling is queued on the main
                // thread before it touches bound state.
                Device.BeginInvokeOnMainThread(async () =>
                {
                });
            });
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);
            }
            catch (Exception )
            {
                homeFacade.DismissDialog();
            }
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }
    }
}
