/*
 * Bindable row model for one passenger at a stop: it holds the passenger record, the stop's id and
 * coordinates, an attendance value and four commands set by the owner, each taking the row itself
 * as parameter.
 */
using ObreRo.Network;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace ObreRo.ViewModels
{
    public class PassengerViewModel : BindableBase
    {
       

        Model.Dratabex.Passenger passenger;
        public Model.Dratabex.Passenger Passenger
        {
            get { return passenger; }
            // Setting Passenger also derives ImageURL by appending the passenger id to
            // Config.DRATABEX_PASSENGER_URL; e.g. id 42 gives that base followed by "42".
            set 
            {
                SetProperty(ref passenger, value);
                ImageURL = Config.DRATABEX_PASSENGER_URL + Passenger.PassengerId.ToString();
            }
        }

        int stopInstanceId;
        public int StopInstanceId
        {
            get { return stopInstanceId; }
            set { SetProperty(ref stopInstanceId, value); }
        }

        /// <summary>
        /// IsVisible, StopLat and StopLong are plain auto-properties, so changing them raises no
        /// notification to bindings.
        /// </summary>
        public bool IsVisible { get; set; }

        string imageURL;
        public string ImageURL
        {
            get { return imageURL; }
            set { SetProperty(ref imageURL, value); }
        }

        public double StopLat { get; set; }
        public double StopLong { get; set; }

        int attendanceAction;
        public int AttendanceAction
        {
            get { return attendanceAction; }
            set { SetProperty(ref attendanceAction, value); }
        }

        public DelegateCommand<PassengerViewModel> TapOnPresent { get; set; }
        public DelegateCommand<PassengerViewModel> TapOnDropOff { get; set; }
        public DelegateCommand<PassengerViewModel> TapOnDelete { get; set; }
        public DelegateCommand<PassengerViewModel> TapOnGuardians { get; set; }


        public PassengerViewModel()
        {
            
        }
    }
}
