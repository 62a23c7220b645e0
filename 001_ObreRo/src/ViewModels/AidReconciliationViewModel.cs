/*
 * View model for the aid reconciliation page, exposing a bindable survey server URL and reading an
 * "AddByType" value when the page is navigated to.
 */
using Acr.UserDialogs;
using ObreRo.Facade;
using ObreRo.Model.Dratabex;
using Prism;
using Prism.AppModel;
using Prism.Common;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System.Net.Mail;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ObreRo.ViewModels
{
    public class AidReconciliationViewModel : BaseViewModel
    {
        DratabexDriver driver;

        /// <summary>
        /// Public backing field of ServerURLForSurvey. Assigning through the property raises change
        /// notification, while writing the field directly does not.
        /// </summary>
        public string serverURLForSurvey;
        public string ServerURLForSurvey
        {
            get
            {
                return serverURLForSurvey;
            }
            set
            {
                SetProperty(ref serverURLForSurvey, value);
            }
        }
        public AidReconciliationViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            var value = parameters.GetValue<string>("AddByType");
        }
    }
}
