/*
 * Holds a copy of one passenger's guardians and a flag that is true when there are none. The
 * parameterless constructor only sets up the dial command, so it leaves the list empty and the
 * flag true. The flag is computed once, when the passenger constructor runs.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using ObreRo.Model.Dratabex;
using Prism.Mvvm;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObreRo.ViewModels
{
    /// <summary>
    /// The guardians of one passenger (GuardianListPage). With none, the page shows "No guardian
    /// data available."; tapping a guardian's phone number dials it.
    /// </summary>
    public class GuardiansViewModel : BindableBase
    {
        ObservableCollection<Guardian> guardians = new ObservableCollection<Guardian>();
        /// <summary>
        /// Starts true, so the empty message shows until a passenger with guardians is given.
        /// </summary>
        bool isPassengerNotAvailable = true;

        public ObservableCollection<Guardian> Guardians
        {
            get { return guardians; }
            set { SetProperty(ref guardians, value); }
        }

        public bool IsPassengerNotAvailable
        {
            get { return isPassengerNotAvailable; }
            set { SetProperty(ref isPassengerNotAvailable, value); }
        }

        public ICommand CallGuardianCommand { get; }

        public GuardiansViewModel()
        {
            // A null or blank number is ignored instead of opening the dialer.
            CallGuardianCommand = new Command<string>(phoneNo =>
            {
                if (!string.IsNullOrWhiteSpace(phoneNo))
                {
                    PhoneDialer.Open(phoneNo);
                }
            });
        }

        public GuardiansViewModel(PassengerViewModel passenger) : this()
        {
            // A null at any level leaves the list empty.
            var list = passenger?.Passenger?.Guardians;
            if (list != null)
            {
                // Copies the items, so later changes to the passenger's list do not show here.
                Guardians = new ObservableCollection<Guardian>(list);
            }
            // Not updated if Guardians changes later.
            IsPassengerNotAvailable = Guardians.Count == 0;
        }
    }
}
