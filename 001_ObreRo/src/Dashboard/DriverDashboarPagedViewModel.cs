/*
 * Runs the driver dashboard. While the page is shown, a 15-second timer polls the server for
 * dashboard data, using the session id of the first stored driver. The result is pushed into the
 * page through the delegate. A booking or trip in the response is kept in static fields and shown
 * as an active card; otherwise the card hides and the empty label shows. The navigation methods
 * read those fields to open a map at the pickup or drop point. LoadDriver must run before any
 * fetch. DeviceUtil separately turns an address into a platform-specific map URI.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using ObreRo.Model.Database;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Network;
using ObreRo.UseCases;
using ObreRo.Utils.Timer;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ObreRo.Dashboard
{
    public class DriverDashboarPagedViewModel : BindableBase
    {

        /// <summary>
        /// Created in the constructor and disposed after a fetch finishes or fails. The field is
        /// never cleared, so later fetches call Dispose on the same instance.
        /// </summary>
        private IProgressDialog dialog;
        private readonly TimerManager timerManager = new TimerManager();

        private readonly IDriverDashboardDelegate del;
        private DriverBean _driverData;

        /// <summary>
        /// Static, so the current booking and trip are shared by every instance of this view model
        /// and outlive the page.
        /// </summary>
        private static Booking _currentBooking;
        private static CurrentTrip _currentTrip;


        private bool isBooking;
        public bool IsBooking
        {
            get { return isBooking; }
            set
            {
                // SetProperty raises a change notification only when the value actually changes.
                SetProperty(ref isBooking, value);
            }
        }
        

        public DriverDashboarPagedViewModel(IDriverDashboardDelegate del)
        {
            this.del = del;
            // The dialog is posted to the main thread, so it may still be null when a quick fetch
            // ends; the ?. in both dispose calls allows for that.
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog = DialogUtil.ShowProgress("Loading...");
            });
        }

        /// <summary>
        /// This is async void, so the timer cannot await it. Exceptions from the fetch are caught
        /// here so the progress dialog is still dismissed.
        /// </summary>
        public async void FetchDashboardDataAsync()
        {
            try
            {
                del.SetActivityLoaderVisibility(true);

                await FetchActiveJobFromServerAsync();

                Device.BeginInvokeOnMainThread(() =>
                {
                    dialog?.Dispose();
                });
            }catch(Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    dialog?.Dispose();
                });
            }
        }

        public void OnPageDisappearing()
        {
            timerManager.StopAllTimers();
        }

        public void OnPageAppearing()
        {
            // Each tick starts a fetch without waiting for it, so a slow request can overlap the
            // next tick. OnPageDisappearing stops the polling through StopAllTimers.
            timerManager.StartTimer(TimeSpan.FromSeconds(15), () =>
            {
                FetchDashboardDataAsync();

                // Return true to continue the timer
                return true;
            });
        }


        ICommand refreshCommand;
		public ICommand RefreshCommand
		{
			get
			{
				if (refreshCommand == null)
					refreshCommand = new Command(async () => await FetchActiveJobFromServerAsync());

				return refreshCommand;
			}
		}

        public void LoadDriver()
        {
            _driverData = DbManager.Instance.FirstOrDefault<DriverBean>();
        }

        private async Task FetchActiveJobFromServerAsync()
        {
            // Requires _driverData from LoadDriver. The success callback gets the dashboard data;
            // the failure callback gets a title and a message. Both move UI work to the main
            // thread and return a completed task at once.
            await RalmeniaApi.GetDashboardDataAsync(_driverData.SessionID, (dashboardData) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    del.SetActivityLoaderVisibility(false);
                    PopulateDashboardData(dashboardData);

                    // Check either booking or trip is true
                    if (dashboardData.Booking != null || dashboardData.Trip != null)
                    {
                        // When both a booking and a trip are present, PopulateActiveBooking shows
                        // the booking and uses the trip only to enable Scan and Go.
                        del.SetCardVisibility(true);

                        // Set Booking or Trip
                        _currentBooking = dashboardData.Booking;
                        _currentTrip = dashboardData.Trip;

                        // Set is there a booking
                        IsBooking = dashboardData.Booking != null ? true : false;

                        PopulateActiveBooking();
                    }
                    else
                    {
                        // Set Booking or Trip
                        _currentBooking = null;
                        _currentTrip = null;

                        // Set is there a booking
                        IsBooking = false;

                        del.SetCardVisibility(false);
                        del.SetEmptyLabelVisibility(true);
                    }
                });

                return Task.CompletedTask;
            }, (title, message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    del.SetActivityLoaderVisibility(false);
                    DialogUtil.ShowDialog(title, message);
                });

                return Task.CompletedTask;
            });
        }

        private void PopulateDashboardData(DashboardData response)
        {
            del.SetRating(response.Rating);
            del.SetComplaints(response.Complaints.ToString() ?? "");
            del.SetTrips(response.Trips.ToString() ?? "");
            del.SetTotalRevenue(response.Revenue ?? "--");
        }

        private void PopulateActiveBooking()
        {
            if (_currentBooking != null)
            {
                // do stuffs for bookings

                del.SetEmptyLabelVisibility(false);

                del.SetCustomerName(_currentBooking.CustomerName);
                del.SetAddress(_currentBooking.PickupAddress);
                del.SetEta("(" + _currentBooking.ETA / 60 + " min) away");
                // Distance is divided by 1000.0, so a distance of 2500 shows as "2.5 km".
                del.SetDistance((_currentBooking.Distance / 1000.0) + " km");
                del.SetEstimatedFare(_currentBooking.EstimatedFare ?? "--");
                del.SetCustomerPhoneNo(_currentBooking.CustomerPhoneNo);
                del.setPickDropTitle("PICK-UP");

                // Content
                if(_currentTrip != null)
                {
                    del.SetScanAndGoVisibility(true);
                }
                else
                {
                    del.SetScanAndGoVisibility(false);
                }


            }
            else if (_currentBooking == null && _currentTrip != null)
            {
                // do stuffs for trip

                del.SetEmptyLabelVisibility(false);

                del.SetCustomerName("Trip ID: " + _currentTrip.TripId);
                // The drop address wins when present. Without it, coordinates are shown only when
                // both are non-zero, so a latitude of 25.3 with a longitude of 0 shows "Drop off
                // not set".
                string location = _currentTrip.DropAddress == null ? (_currentTrip.DropLat.GetValueOrDefault() == 0 ||  _currentTrip.DropLon.GetValueOrDefault() == 0) ? "Drop off not set" : $"{_currentTrip.DropLat}, {_currentTrip.DropLon}" : _currentTrip.DropAddress;
                del.SetAddress(location);
                del.setPickDropTitle("DROP-OFF");

                // The trip card clears the booking-only fields so values from an earlier booking
                // do not linger.
                del.SetEta("");
                del.SetDistance("");
                del.SetEstimatedFare("");
                del.SetScanAndGoVisibility(true);
            }
        }

      

        public async Task NavigateToPickupAsync()
        {
            // Requires a current booking. OpenNavigation is not awaited, so this task completes
            // before the map opens.
            OpenNavigation(_currentBooking.PickupLat, _currentBooking.PickupLon, "");
        }

     

        public bool isBookingJob()
        {
            return _currentBooking != null;
        }

        public string getQRCodeDetails()
        {
            if (_currentTrip == null)
            {
                // No trip means no QR payload, and an empty string is returned.
                return "";
            }

            return _currentTrip.QrCode;
        }

        public async void OpenNavigation(double latitude, double longitude, string address)
        {
            // Waits one second, then asks the platform map service. iOS uses OpenMapOnApple and
            // every other platform uses OpenMap.
            await Task.Delay(1000);
            if (Device.RuntimePlatform == Device.iOS)
            {
                DependencyService.Get<IMapService>().OpenMapOnApple(latitude, longitude, address);
            }
            else
            {
                DependencyService.Get<IMapService>().OpenMap(latitude, longitude, address);
            }
        }

        /// <summary>
        /// With a booking, the trip's drop point, when set, is preferred over the booking's; the
        /// notice is shown only when every available drop coordinate pair is zero.
        /// </summary>
        public async Task NavigateToDropAsync()
        {
            if (_currentBooking != null)
            {
                // The notice shows when the booking drop is 0,0 and the trip is absent or also at
                // 0,0. With the booking at 0,0 and the trip at 25.3,51.5, the trip's point is
                // opened. With the booking at 25.3,51.5 and the trip at 0,0, the final branch
                // opens the booking's point.
                if (_currentBooking.DropLat.GetValueOrDefault() == 0 && _currentBooking.DropLon.GetValueOrDefault() == 0 && (_currentTrip == null || (_currentTrip.DropLat.GetValueOrDefault() == 0 && _currentTrip.DropLon.GetValueOrDefault() == 0)))
                {
                    NotificationUtil.showAsync("Drop-off Empty", "No Drop off mentioned by customer");
                }
                else if (_currentTrip != null && (_currentTrip.DropLat.GetValueOrDefault() != 0 || _currentTrip.DropLon.GetValueOrDefault() != 0))
                {
                    OpenNavigation(_currentTrip.DropLat.GetValueOrDefault(), _currentTrip.DropLon.GetValueOrDefault(), "");
                }
                else
                {
                    OpenNavigation(_currentBooking.DropLat.GetValueOrDefault(), _currentBooking.DropLon.GetValueOrDefault(), "");
                }
            }
            else
            {
                // Without a booking, a trip must be present here. A drop with only one zero
                // coordinate still opens navigation, while the card text treats either zero as not
                // set.
                if (_currentTrip.DropLat.GetValueOrDefault() == 0 && _currentTrip.DropLon.GetValueOrDefault() == 0)
                {
                    NotificationUtil.showAsync("Drop-off Empty", "No Drop off mentioned by customer");
                }
                else
                {
                    OpenNavigation(_currentTrip.DropLat.GetValueOrDefault(), _currentTrip.DropLon.GetValueOrDefault(), "");
                }
            }
        }

    }

    /// <summary>
    /// Turns an address into a map URI: a web maps query on iOS, a geo: URI on Android. Each falls
    /// back to a fixed place name when the address is empty.
    /// </summary>
    public static class DeviceUtil
    {
        public static void OpenMap(string name, string address)
        {
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    var iosMapUri = "http://maps.google.com/maps?q={0}";
                    var iosTitle = string.IsNullOrEmpty(address) ? "Doha" : address;
                    address = string.Format(iosMapUri, iosTitle);
                    break;
                case Xamarin.Forms.Device.Android:
                    var androidMapUri = "geo:0,0?q={0}";
                    var androidTitle = string.IsNullOrEmpty(address) ? "Doha" : address;
                    address = string.Format(androidMapUri, androidTitle);
                    break;
            }

            // On any other platform the address is used unchanged, so it must already be an
            // absolute URI or the Uri constructor throws. The launch is not awaited.
            Launcher.OpenAsync(new Uri(address));
        }
    }

}
