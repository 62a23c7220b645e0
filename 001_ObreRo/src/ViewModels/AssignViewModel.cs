/*
 * Wraps one Passenger as a selectable list row. It derives the image URL and ID text from the
 * passenger, and the checkbox image from the selection flag.
 */
using ObreRo.Model.Dratabex;
using Prism.Mvvm;

namespace ObreRo.ViewModels
{
    public class AssignViewModel : BindableBase
    {

        private bool isSelected;
        public bool IsVisible { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            // The checkbox image is set before SetProperty, so it is refreshed even when the value
            // does not change.
            set
            {
                if (value == true)
                    CheckBoxImage = "CheckImage.png";
                else
                    CheckBoxImage = "UnCheckImage.png";

                SetProperty(ref isSelected, value);
            }
        }

        /// <summary>
        /// Built on every read from the current Passenger, so reading it while Passenger is unset
        /// throws.
        /// </summary>
        public string ProfileImageURL { get { return Config.DRATABEX_PASSENGER_URL + Passenger.PassengerId.ToString(); } }

        private Passenger passenger;
        public Passenger Passenger
        {
            // Setting Passenger overwrites ImageURL and PassengerID from its ID. A null value
            // throws once those are derived.
            set { SetProperty(ref passenger, value);
                ImageURL = Config.DRATABEX_PASSENGER_URL + Passenger.PassengerId.ToString();
                PassengerID = Passenger.PassengerId.ToString();
            }
            get => passenger;
        }

        private string checkBoxImage;
        public string CheckBoxImage
        {
            get { return checkBoxImage; }
            set { SetProperty(ref checkBoxImage, value); }
        }


        private string imageURL;
        public string ImageURL
        {
            get { return imageURL; }
            set { SetProperty(ref imageURL, value); }
        }

        private string passengerID;
        public string PassengerID
        {
            get { return passengerID; }
            set { SetProperty(ref passengerID, value); }
        }
    }
}
