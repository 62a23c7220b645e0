/*
 * Picks the web address the survey page shows. On navigation it reads the "AddByType" parameter
 * and sets the bindable ServerURLForSurvey to the Dratabex base address plus one of two survey
 * paths.
 */
using Prism.Navigation;
using ObreRo.Model.Dratabex;
using ObreRo.Model.Database;

namespace ObreRo.ViewModels
{
    public class SurveyPageViewModel : BaseViewModel
    {
        DratabexDriver driver;
        public string serverURLForSurvey;
        public SurveyPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            driver = DbManager.Instance.FirstOrDefault<DratabexDriver>();
        }
        public string ServerURLForSurvey
        {
            set { SetProperty(ref serverURLForSurvey, value); }
            get { return serverURLForSurvey; }
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            var addByType = parameters.GetValue<string>("AddByType");
            // The null check covers a missing parameter. Any value other than "2", including a
            // missing one, falls back to the standard driver survey path.
            if (addByType != null && addByType == "2")
            {
                ServerURLForSurvey = Config.DRATABEX_BASE_URL + Config.DRIVER_SURVEY_DWAC;
            }
            else
            {
                ServerURLForSurvey = Config.DRATABEX_BASE_URL + Config.DRIVER_SURVEY;
            }
        }
    }
}
