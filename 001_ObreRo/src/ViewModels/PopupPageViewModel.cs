/*
 * Supplies a popup with five selectable start times, Now and then 10, 20, 30 and 40 minutes ahead,
 * each paired with a driver route.
 */
using System;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.Views;
using Prism.Commands;
using Prism.Mvvm;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ObreRo.ViewModels
{
    public class TimeSlots
    {
        public string TimeItem { get; set; }

        public SearchRouteItem DriverRoute { get; set; }
    }
    public class PopupPageViewModel : BindableBase
    {
        public ObservableCollection<TimeSlots> TimeSlotsdata
        {
            get { return timeSlotsdata; }
            set { SetProperty(ref timeSlotsdata, value); }
        }

        private ObservableCollection<TimeSlots> timeSlotsdata;
        /// <summary>
        /// Copied into each TimeSlots when setData runs; the constructor runs setData before this
        /// field can be assigned, so slots built there carry null until setData is called again.
        /// </summary>
        public SearchRouteItem driverRoute;
        public DelegateCommand<string> TimeItemTappedCommand => new DelegateCommand<string>(async (selectedTime) =>
        {
        });

        public PopupPageViewModel()
        {
            setData();
        }

        public void setData() {
            var date = System.DateTime.Now.ToLocalTime();
            // Times use a 12-hour clock with AM/PM; e.g. at 9:05 AM the slots read 09:15 AM, 09:25
            // AM, 09:35 AM and 09:45 AM, and no date is shown if they pass midnight.
            TimeSlotsdata = new ObservableCollection<TimeSlots>
            {
                new TimeSlots{TimeItem = "Now",DriverRoute=driverRoute},
                new TimeSlots{TimeItem = String.Format("{0:hh:mm tt}", date.AddMinutes(10)),DriverRoute=driverRoute},
                new TimeSlots{TimeItem = String.Format("{0:hh:mm tt}", date.AddMinutes(20)),DriverRoute=driverRoute},
                new TimeSlots{TimeItem = String.Format("{0:hh:mm tt}", date.AddMinutes(30)),DriverRoute=driverRoute},
                new TimeSlots{TimeItem = String.Format("{0:hh:mm tt}", date.AddMinutes(40)),DriverRoute=driverRoute}
            };
        }
    }
}
