/*
 * Bindable holder for a route's stop rows and passenger rows, with a SubscribeClicked command that
 * only writes a log line.
 */
using System.Collections.ObjectModel;
using ObreRo.Model.Dratabex;
using Prism.Mvvm;
using Xamarin.Forms;

namespace ObreRo.ViewModels
{
    public class RoutesDataViewModel : BindableBase
    {
        ObservableCollection<StopViewModel> stopsList;
        /// <summary>
        /// Replacing the collection raises change notification; adding or removing items is
        /// reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<StopViewModel> StopsList
        {
            get { return stopsList; }
            set { SetProperty(ref stopsList, value); }
        }

        ObservableCollection<PassengerViewModel> passengersList;
        public ObservableCollection<PassengerViewModel> PassengersList
        {
            get { return passengersList; }
            set { SetProperty(ref passengersList, value); }
        }


        public RoutesDataViewModel()
        {
            SubscribeClicked = new Xamarin.Forms.Command(() =>
            {

                Log.Print("SubscribeClicked Command");

            });
        }
        /// <summary>
        /// Returns false in every case, so callers checking it treat the view as not yet rendered.
        /// </summary>
        public bool isAlreadyRendered()
        {
            return false;
        }
       
        // Properties
        public Command SubscribeClicked { get; }


        public void SetPassengersViewGroup(ListView layout)
        {
          
        }
        public void SetLooserListeners()
        {
          
        }

      
    }
}
