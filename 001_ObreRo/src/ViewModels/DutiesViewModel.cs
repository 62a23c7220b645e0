/*
 * Shows a driver's scheduled trips for one chosen day, the time span they cover, and the driver's
 * vehicle on a map. Schedules are read first from the local database; when none are stored there,
 * they come from the home facade and are then written back. LoadRoutesForToday stores one day and
 * LoadRoutesForDates a whole month. Each loader picks the ScheduleItem whose date matches
 * selectedDateItem, turns its trips into DutiesModel entries in DriverRoutes sorted by start time,
 * and fills the start and end display strings. GroupConsecutiveItems splits DriverRoutes into runs
 * that share a fleet number, and Handle_DateSelectedAsync switches days from the schedule already
 * in memory.
 */
using ObreRo.CustomControls;
using ObreRo.Facade;
using ObreRo.Model;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.Services;
using ObreRo.Utils;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ObreRo.ViewModels
{
    /// <summary>
    /// Display properties raise change notifications through SetProperty. Today, selectedDateItem
    /// and Map are plain properties that notify nothing.
    /// </summary>
    public class DutiesViewModel : BaseViewModel
    {
        /// <summary>
        /// Created once in the constructor. ShowOnMap replaces its pins each time a vehicle
        /// position arrives.
        /// </summary>
        public CustomMap Map { get; private set; }
        /// <summary>
        /// Supplies schedule and vehicle data, progress-dialog control, route deletion and
        /// notification-token updates.
        /// </summary>
        private readonly IHomeFacade homeFacade;
        public DelegateCommand<object> RouteTapCommand { get { return new DelegateCommand<object>(async (route) => { try { return; } catch (Exception) { } }); } }

        /// <summary>
        /// Each read of these command properties builds a new DelegateCommand. This one loads the
        /// vehicle through FindVehicle and then dismisses the progress dialog. If FindVehicle
        /// throws, the catch dismisses the dialog and the next block dismisses it again, so the
        /// dialog is closed either way.
        /// </summary>
        public DelegateCommand LoadRoutesCommand { get { return new DelegateCommand(async () => { try { await FindVehicle(); } catch (Exception) { homeFacade.DismissDialog(); } try { homeFacade.DismissDialog(); } catch (Exception) { homeFacade.DismissDialog(); } }); } }
        /// <summary>
        /// A fuelType of "4" opens AddFuelPage. Any other value, including null, opens FuelListPage
        /// and passes the value as the fuelType query parameter. Navigation errors are swallowed.
        /// </summary>
        public DelegateCommand<string> NavigateToFuelCommand { get { return new DelegateCommand<string>(async (fuelType) => { try { if (fuelType == "4") { await NavigationService.NavigateAsync("AddFuelPage"); } else { await NavigationService.NavigateAsync("FuelListPage?fuelType=" + fuelType); } } catch (Exception) { } }); } }
        /// <summary>
        /// Set once from DateTime.Now in the constructor and never refreshed.
        /// </summary>
        public DateTime Today { get; set; }
        /// <summary>
        /// The day whose trips are shown. Every loader and GetTripStatus read its date parts.
        /// Setting it raises no notification, so the loaders also set DisplaySelectedDataItem,
        /// which does.
        /// </summary>
        public DateTime selectedDateItem { get; set; }
        private DateTime displaySelectedDataItem;

        public DateTime DisplaySelectedDataItem
        {
            get { return displaySelectedDataItem; }
            set { SetProperty(ref displaySelectedDataItem, value); }
        }

        private string displaySelectedData;

        /// <summary>
        /// Only LoadRoutesForToday(DateTime) fills this, in "dd, MMM yyyy" form.
        /// </summary>
        public string DisplaySelectedData
        {
            get { return displaySelectedData; }
            set { SetProperty(ref displaySelectedData, value); }
        }
        private string routeStartTimeItem;

        /// <summary>
        /// Start of the earliest-starting trip, formatted "hh:mm tt dd, MMM yyyy", e.g. "08:30 AM
        /// 05, Mar" followed by the year. It is an empty string when the day has no trips.
        /// </summary>
        public string RouteStartTimeItem
        {
            get { return routeStartTimeItem; }
            set { SetProperty(ref routeStartTimeItem, value); }
        }
        private string routeEndTimeItem;

        /// <summary>
        /// End time of the last trip in start-time order, in the same format. That trip's end is
        /// used even if an earlier-starting trip ends later. It is empty when the day has no trips.
        /// </summary>
        public string RouteEndTimeItem
        {
            get { return routeEndTimeItem; }
            set { SetProperty(ref routeEndTimeItem, value); }
        }
        private List<ScheduleItem> allMonthSchedualRoutes;

        /// <summary>
        /// The ScheduleItems returned for the last requested range, one per date with its trips.
        /// Handle_DateSelectedAsync searches this list again without reloading. It is null when the
        /// fetch returned null.
        /// </summary>
        public List<ScheduleItem> AllMonthSchedualRoutes
        {
            get { return allMonthSchedualRoutes; }
            set { SetProperty(ref allMonthSchedualRoutes, value); }
        }
        private ObservableCollection<DutiesModel> driverRoutes;

        /// <summary>
        /// The selected day's trips. Every loader leaves this sorted by RouteStartTime, and
        /// GroupConsecutiveItems depends on that order.
        /// </summary>
        public ObservableCollection<DutiesModel> DriverRoutes
        {
            get { return driverRoutes; }
            set { SetProperty(ref driverRoutes, value); }
        }

        private ObservableCollection<DutiesGroupModel> groupedRoutes;

        /// <summary>
        /// Runs of adjacent DriverRoutes entries that share a fleet number, rebuilt by
        /// GroupConsecutiveItems.
        /// </summary>
        public ObservableCollection<DutiesGroupModel> GroupedRoutes
        {
            get { return groupedRoutes; }
            set { SetProperty(ref groupedRoutes, value); }
        }

        String driverPic;
        public String DriverPic
        {
            get { return driverPic; }
            set { SetProperty(ref driverPic, value); }
        }

        String driverId;
        public String DriverId
        {
            get { return driverId; }
            set { SetProperty(ref driverId, value); }
        }
        String message;
        /// <summary>
        /// The selected day's sync message with the words "Last synced at" removed.
        /// </summary>
        public String Message
        {
            get { return message; }
            set { SetProperty(ref message, value); }
        }
        String welcomMessage;
        public string WelcomMessage
        {
            get { return welcomMessage; }
            set { SetProperty(ref welcomMessage, value); }
        }
        String messageTitle;
        /// <summary>
        /// "Last synced at:" unless the message contains "failed" or "not synced", in which case it
        /// is empty.
        /// </summary>
        public string MessageTitle
        {
            get { return messageTitle; }
            set { SetProperty(ref messageTitle, value); }
        }

        String driverName;
        public String DriverName
        {
            get { return driverName; }
            set { SetProperty(ref driverName, value); }
        }

        VehicleTrackPoint vehicleTrackPoint;
        /// <summary>
        /// The first track point returned by the last FindVehicle call.
        /// </summary>
        public VehicleTrackPoint VehicleTrackPoint
        {
            get { return vehicleTrackPoint; }
            set { SetProperty(ref vehicleTrackPoint, value); }
        }

        String fleetNo;

        public String FleetNo
        {
            get { return fleetNo; }
            set { SetProperty(ref fleetNo, value); }
        }
        bool hasShiftStarted;

        public bool HasShiftStarted
        {
            get { return hasShiftStarted; }
            set { SetProperty(ref hasShiftStarted, value); }
        }

        DateTime startDateTime;

        public DateTime StartDateTime
        {
            get { return startDateTime; }
            set { SetProperty(ref startDateTime, value); }
        }

        /// <summary>
        /// Shares the startDateTime field with StartDateTime, so both always read the same value.
        /// SetProperty raises the change only under the name of the property that was set.
        /// </summary>
        public DateTime StartDateLocalTime
        {
            get { return startDateTime; }
            set { SetProperty(ref startDateTime, value); }
        }

        /// <summary>
        /// The driver record is read from the local database. With no record, the null-conditional
        /// reads leave DriverName and WelcomMessage null, DriverId as just "ID: ", and DriverPic as
        /// the bare base URL. IsSupervisor picks which picture URL base is used.
        /// </summary>
        public DutiesViewModel(INavigationService navigationService, IHomeFacade homeFacade) : base(navigationService)
        {
            this.homeFacade = homeFacade;
            InitMap();
            Today = DateTime.Now;
            selectedDateItem = Today;
            DriverRoutes = new ObservableCollection<DutiesModel>();
            GroupedRoutes = new ObservableCollection<DutiesGroupModel>();
            var dratabexDriver = DbManager.Instance.FirstOrDefault<DratabexDriver>();
            DriverName = dratabexDriver?.Name;
            WelcomMessage = dratabexDriver?.Name;
            DriverId = "ID: " + dratabexDriver?.EmployeeId;
            DriverPic = IsSupervisor ? Config.DRATABEX_SUPERVISOR_URL + dratabexDriver?.Id : Config.DRATABEX_DRIVER_URL + dratabexDriver?.Id;
            // Removes any TokenRefreshed subscription this instance holds before adding one, so
            // the handler is registered at most once for it.
            MessagingCenter.Unsubscribe<App>(this, "TokenRefreshed");
            MessagingCenter.Subscribe<App>(this, "TokenRefreshed", HandleTokenRefresh);
        }

        /// <summary>
        /// Re-sorts and regroups whatever DriverRoutes already holds each time the page is shown;
        /// nothing is fetched here. Any exception only dismisses the progress dialog.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);
                BindData();
            }
            catch (Exception)
            {
                homeFacade.DismissDialog();
            }
        }
        private void BindData()
        {
            // Sorting must come before GroupConsecutiveItems, which only groups adjacent entries.
            DriverRoutes = new ObservableCollection<DutiesModel>(DriverRoutes.OrderBy(x => x.DriverRoute.RouteStartTime));
            GroupConsecutiveItems();
            if (DriverRoutes.Count > 0)
            {
                var FirstData = DriverRoutes[0];
                RouteStartTimeItem = FirstData.DriverRoute.RouteStartTime.ToString("hh:mm tt dd, MMM yyyy");
                var LastData = DriverRoutes[DriverRoutes.Count - 1];
                RouteEndTimeItem = LastData.DriverRoute.RouteEndTime.ToString("hh:mm tt dd, MMM yyyy");
            }
            else
            {
                RouteStartTimeItem = "";
                RouteEndTimeItem = "";
            }
        }
        /// <summary>
        /// Filters DriverRoutes on the first route's fleet number, whatever the entries' positions.
        /// addedItem records that fleet so its group is added once, however many routes the loop
        /// visits. The group's start and end come from the first and last entries of DriverRoutes
        /// as a whole.
        /// </summary>
        private void setGroupeRouteData()
        {
            GroupedRoutes = new ObservableCollection<DutiesGroupModel>();
            if (DriverRoutes.Count > 0)
            {
                var fleetNumber = DriverRoutes.First().FleetNo;
                List<string> addedItem = new List<string>();
                foreach (var item in DriverRoutes)
                {
                    if (!addedItem.Contains(fleetNumber))
                    {
                        var result = new ObservableCollection<DutiesModel>((new ObservableCollection<DutiesModel>(DriverRoutes.Where(x => x.FleetNo == fleetNumber))).OrderBy(x => x.DriverRoute.RouteStartTime));
                        DateTime? routeStartTime = null;
                        DateTime? routeEndTime = null;
                        if (result.Count > 0)
                        {
                            var FirstData = DriverRoutes[0];
                            routeStartTime = FirstData.DriverRoute.RouteStartTime;
                            var LastData = DriverRoutes[DriverRoutes.Count - 1];
                            routeEndTime = LastData.DriverRoute.RouteEndTime;
                        }
                        var data = new DutiesGroupModel { FleetNumber = fleetNumber, DriverRoutes = result, RouteStartTime = routeStartTime, RouteEndTime = routeEndTime };
                        GroupedRoutes.Add(data);
                        addedItem.Add(fleetNumber);
                    }
                }
            }
        }
        /// <summary>
        /// Walks DriverRoutes once, collecting entries until the fleet number changes. It then
        /// hands the finished run to addRouteInGroup and starts a new run. Fleets A, A, B, A in
        /// that order give three groups: A with two trips, B with one and A with one, so one fleet
        /// can appear in several groups. An empty DriverRoutes leaves GroupedRoutes empty. Callers
        /// here ignore the return value and read GroupedRoutes.
        /// </summary>
        private ObservableCollection<DutiesGroupModel> GroupConsecutiveItems()
        {
            GroupedRoutes = new System.Collections.ObjectModel.ObservableCollection<DutiesGroupModel>();
            if (DriverRoutes.Count > 0)
            {
                var fleetNumber = DriverRoutes.First().FleetNo;
                var result = new System.Collections.ObjectModel.ObservableCollection<DutiesModel>();
                foreach (var item in DriverRoutes)
                {
                    if (item.FleetNo == fleetNumber)
                    {
                        result.Add(item);
                    }
                    else
                    {
                        addRouteInGroup(result, fleetNumber);
                        fleetNumber = item.FleetNo;
                        result = new System.Collections.ObjectModel.ObservableCollection<DutiesModel>();
                        result.Add(item);
                    }
                }
                // The last run is never closed by a fleet change inside the loop, so it is added
                // here.
                if (result.Count > 0)
                {
                    addRouteInGroup(result, fleetNumber);
                }
            }
            return GroupedRoutes;
        }

        /// <summary>
        /// Sorts the run by start time. The group's RouteStartTime comes from the first trip and
        /// its RouteEndTime from the last trip's end; both stay null for an empty run. It appends
        /// to the current GroupedRoutes, so GroupConsecutiveItems resets that collection before its
        /// first call.
        /// </summary>
        public void addRouteInGroup(ObservableCollection<DutiesModel> routeData, string fleet)
        {
            var result = new ObservableCollection<DutiesModel>(routeData.OrderBy(x => x.DriverRoute.RouteStartTime));
            DateTime? routeStartTime = null;
            DateTime? routeEndTime = null;
            if (result.Count > 0)
            {
                var FirstData = result[0];
                routeStartTime = FirstData.DriverRoute.RouteStartTime;
                var LastData = result[result.Count - 1];
                routeEndTime = LastData.DriverRoute.RouteEndTime;
            }
            GroupedRoutes.Add(new DutiesGroupModel { FleetNumber = fleet, DriverRoutes = result, RouteStartTime = routeStartTime, RouteEndTime = routeEndTime });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Street map showing the user's location, with zooming disabled and scrolling enabled. The
        /// pin list here only sets the initial focus through MapUtil; it is not added to Map.Pins
        /// or CustomPins.
        /// </summary>
        private void InitMap()
        {
            Map = new CustomMap
            {
                IsShowingUser = true,
                MapType = MapType.Street,
                HasZoomEnabled = false,
                HasScrollEnabled = true,
                CustomPins = new List<CustomPin>()
            };

            List<CustomPin> pinList = new List<CustomPin>
            {
                new CustomPin
                {
                    Name="Doha",
                    Label = "Doha",
                    Type = PinType.Place,
                    PinType = CustomPin.PinTypes.BUS,
                    IsSelected=false,
                    Position = new Position(25.2854,51.531)
                }
            };

            MapUtil.FocusWithRespectToPins(Map, pinList, 1);
        }

        /// <summary>
        /// Requests the whole month that contains selectedDate. monthStart is day 1 of that month.
        /// monthEnd adds one month and subtracts one day, giving the month's last day, e.g. 30 for
        /// a 30-day month or 28 for February in a non-leap year. Both keep the selected time of
        /// day, which the string form drops.
        /// </summary>
        public async Task LoadRoutesForSelectedDate(DateTime selectedDate)
        {
            selectedDateItem = selectedDate;
            DisplaySelectedDataItem = selectedDate;
            DateTime monthStart = new DateTime(selectedDateItem.Year, selectedDateItem.Month, 1, selectedDateItem.Hour, selectedDateItem.Minute, selectedDateItem.Second, selectedDateItem.Kind);
            DateTime monthEnd = new DateTime(selectedDateItem.Year, selectedDateItem.Month, 1, selectedDateItem.Hour, selectedDateItem.Minute, selectedDateItem.Second, selectedDateItem.Kind).AddMonths(1).AddDays(-1);
            // Builds "yyyy-MM-dd" by hand: months and days under 10 get a leading "0", so month 3
            // and day 1 become "03" and "01".
            var startDate = monthStart.Year + "-" + (monthStart.Month >= 10 ? monthStart.Month : "0" + monthStart.Month.ToString()) + "-" + (monthStart.Day >= 10 ? monthStart.Day : "0" + monthStart.Day) + "";
            var endDate = monthEnd.Year + "-" + (monthEnd.Month >= 10 ? monthEnd.Month : "0" + monthEnd.Month.ToString()) + "-" + (monthEnd.Day >= 10 ? monthEnd.Day : "0" + monthEnd.Day) + "";
            await LoadRoutesForDates(startDate, endDate);
        }
        /// <summary>
        /// Sets the visible date text, then builds startDate and endDate both as the selected day
        /// in "yyyy-MM-dd" form. The string overload uses startDate as its storage key and passes
        /// both dates to the fetch.
        /// </summary>
        public async Task LoadRoutesForToday(DateTime selectedDate)
        {
            selectedDateItem = selectedDate;
            DisplaySelectedDataItem = selectedDate;
            DisplaySelectedData = selectedDateItem.ToString("dd, MMM yyyy");
            DateTime date = new DateTime(selectedDateItem.Year, selectedDateItem.Month, selectedDateItem.Day, selectedDateItem.Hour, selectedDateItem.Minute, selectedDateItem.Second, selectedDateItem.Kind);
            var startDate = date.Year + "-" + (date.Month >= 10 ? date.Month : "0" + date.Month.ToString()) + "-" + (date.Day >= 10 ? date.Day : "0" + date.Day) + "";
            DateTime dateIn = new DateTime(selectedDateItem.Year, selectedDateItem.Month, selectedDateItem.Day, selectedDateItem.Hour, selectedDateItem.Minute, selectedDateItem.Second, selectedDateItem.Kind);
            var endDate = date.Year + "-" + (date.Month >= 10 ? dateIn.Month : "0" + dateIn.Month.ToString()) + "-" + (dateIn.Day >= 10 ? dateIn.Day : "0" + dateIn.Day) + "";
            await LoadRoutesForToday(startDate, endDate);

        }
        /// <summary>
        /// Loads one day, preferring the locally stored daily duties for startDate. When none are
        /// stored, it shows a progress dialog whose text depends on DriverRole (1 gives "Loading
        /// Duties..."), fetches the range, creates the table if it is missing and stores the result
        /// under startDate. The DismissDialog call at the end runs whether or not the dialog was
        /// shown.
        /// </summary>
        public async Task LoadRoutesForToday(string startDate, string endDate)
        {
            var userData = DbManager.Instance.FirstOrDefault<DratabexDriver>();
            DriverRoutes = new ObservableCollection<DutiesModel>();
            var data = DbManager.Instance.GetPTDriverDailyDuty(startDate);
            if (data == null || data.Count == 0)
            {
                // The stored daily data is deleted before the fetch, so the new day replaces it.
                DbManager.Instance.DeletePTDriverDailyDutyData();
                ((IBasePageDelegate)homeFacade).ShowProgressDialog(userData?.DriverRole == 1 ? "Loading Duties..." : "Loading Routes...");

                AllMonthSchedualRoutes = await homeFacade.GetDriverSchedualeRoute(startDate, endDate);
                if (!DbManager.Instance.TableExists<PTDriverDailyDutiesViewModel>())
                {
                    DbManager.Instance.CreateTable<PTDriverDailyDutiesViewModel>();
                }
                DbManager.Instance.UpdatePTDriverDailyDutyData(AllMonthSchedualRoutes, startDate);
            }
            else
            {
                AllMonthSchedualRoutes = data;
            }
            // A null fetch result empties DriverRoutes and returns early. RouteStartTimeItem,
            // RouteEndTimeItem and GroupedRoutes keep their previous values.
            if (AllMonthSchedualRoutes == null)
            {
                homeFacade.DismissDialog();
                DriverRoutes = new ObservableCollection<DutiesModel>();
                return;
            }
            // Compares day, month and year only, so the time of day on either side is ignored.
            // With no matching date, DriverRoutes stays empty and Message and MessageTitle keep
            // their previous values.
            ScheduleItem selectedDayRoutes = AllMonthSchedualRoutes.FirstOrDefault(x => x.RouteScheduleDate.Day == selectedDateItem.Day
            && x.RouteScheduleDate.Month == selectedDateItem.Month
            && x.RouteScheduleDate.Year == selectedDateItem.Year);
            if (selectedDayRoutes != null)
            {
                Message = selectedDayRoutes.Message.Replace("Last synced at", "");
                MessageTitle = "Last synced at:";
                if (selectedDayRoutes.Message.Contains("failed") || selectedDayRoutes.Message.Contains("not synced"))
                {
                    MessageTitle = "";
                }
                foreach (ScheduledTrip route in selectedDayRoutes.ScheduledTrips)
                {
                    // A fleet number of "N/A" sets IsFleetAvailable to false. TripStatus is worked
                    // out against the selected date, not the trip's own date.
                    DriverRoutes.Add(new DutiesModel
                    {
                        DriverRoute = route,
                        FleetNo = route.FleetNumber,
                        IsFleetAvailable = route.FleetNumber == "N/A" ? false : true,
                        TripStatus = GetTripStatus(route.RouteStartTime, route.RouteEndTime)
                    });
                }
            }
            // This start-time order supplies the first and last entries read below, and it is the
            // order GroupConsecutiveItems needs.
            DriverRoutes = new ObservableCollection<DutiesModel>(DriverRoutes.OrderBy(x => x.DriverRoute.RouteStartTime));
            if (DriverRoutes.Count > 0)
            {
                var FirstData = DriverRoutes[0];
                RouteStartTimeItem = FirstData.DriverRoute.RouteStartTime.ToString("hh:mm tt dd, MMM yyyy");
                var LastData = DriverRoutes[DriverRoutes.Count - 1];
                RouteEndTimeItem = LastData.DriverRoute.RouteEndTime.ToString("hh:mm tt dd, MMM yyyy");
            }
            else
            {
                RouteStartTimeItem = "";
                RouteEndTimeItem = "";
            }
            GroupConsecutiveItems();
            homeFacade.DismissDialog();
        }

        /// <summary>
        /// Month version of the loader, reading stored monthly duties keyed by both start and end
        /// date. Unlike the daily loader, it deletes no stored rows before saving the fetched
        /// result. It does not rebuild GroupedRoutes; BindData and Handle_DateSelectedAsync do
        /// that.
        /// </summary>
        public async Task LoadRoutesForDates(string startDate, string endDate)
        {
            var userData = DbManager.Instance.FirstOrDefault<DratabexDriver>();
            DriverRoutes = new ObservableCollection<DutiesModel>();
            var data = DbManager.Instance.GetPTDriverMonthlyDuty(startDate, endDate);
            if (data == null || data.Count == 0)
            {
                ((IBasePageDelegate)homeFacade).ShowProgressDialog(userData?.DriverRole == 1 ? "Loading Duties..." : "Loading Routes...");
                AllMonthSchedualRoutes = await homeFacade.GetDriverSchedualeRoute(startDate, endDate);
                if (!DbManager.Instance.TableExists<PTDriverMonthlyDutiesViewModel>())
                {
                    DbManager.Instance.CreateTable<PTDriverMonthlyDutiesViewModel>();
                }
                DbManager.Instance.UpdatePTDriverMonthlyDutyData(AllMonthSchedualRoutes, startDate, endDate);
            }
            else
            {
                AllMonthSchedualRoutes = data;
            }
            if (AllMonthSchedualRoutes == null)
            {
                homeFacade.DismissDialog();
                DriverRoutes = new ObservableCollection<DutiesModel>();
                return;
            }
            ScheduleItem selectedDayRoutes = AllMonthSchedualRoutes.FirstOrDefault(x => x.RouteScheduleDate.Day == selectedDateItem.Day
            && x.RouteScheduleDate.Month == selectedDateItem.Month
            && x.RouteScheduleDate.Year == selectedDateItem.Year);
            if (selectedDayRoutes != null)
            {
                Message = selectedDayRoutes.Message.Replace("Last synced at", "");
                MessageTitle = "Last synced at:";
                if (selectedDayRoutes.Message.Contains("failed") || selectedDayRoutes.Message.Contains("not synced"))
                {
                    MessageTitle = "";
                }
                foreach (var route in selectedDayRoutes.ScheduledTrips)
                {
                    DriverRoutes.Add(new DutiesModel
                    {
                        DriverRoute = route,
                        FleetNo = route.FleetNumber,
                        IsFleetAvailable = route.FleetNumber == "N/A" ? false : true,
                        TripStatus = GetTripStatus(route.RouteStartTime, route.RouteEndTime)
                    });
                }
            }
            DriverRoutes = new ObservableCollection<DutiesModel>(DriverRoutes.OrderBy(x => x.DriverRoute.RouteStartTime));
            if (DriverRoutes.Count > 0)
            {
                var FirstData = DriverRoutes[0];
                RouteStartTimeItem = FirstData.DriverRoute.RouteStartTime.ToString("hh:mm tt dd, MMM yyyy");
                var LastData = DriverRoutes[DriverRoutes.Count - 1];
                RouteEndTimeItem = LastData.DriverRoute.RouteEndTime.ToString("hh:mm tt dd, MMM yyyy");
            }
            else
            {
                RouteStartTimeItem = "";
                RouteEndTimeItem = "";
            }
            homeFacade.DismissDialog();
        }

        /// <summary>
        /// Places only the time-of-day parts of the route times onto selectedDateItem's date and
        /// compares them with the current clock; milliseconds are dropped. Example: a route from
        /// 08:30 to 10:00 returns 1 at 07:00, 2 at 09:00 and 3 at 10:01 on that day. A selected day
        /// before today gives 3 for every trip, and a later day gives 1. A trip from 23:00 to 01:00
        /// gets an end before its start, so it reads 3 once 01:00 passes on the selected date.
        /// </summary>
        public int GetTripStatus(DateTime routeStartTime, DateTime routeEndTime)
        {
            var currentDateTime = DateTime.Now;
            var startDate = selectedDateItem.Date;
            var endDate = selectedDateItem.Date;
            startDate = startDate.AddHours(routeStartTime.Hour);
            startDate = startDate.AddMinutes(routeStartTime.Minute);
            startDate = startDate.AddSeconds(routeStartTime.Second);
            endDate = endDate.AddHours(routeEndTime.Hour);
            endDate = endDate.AddMinutes(routeEndTime.Minute);
            endDate = endDate.AddSeconds(routeEndTime.Second);
            if (currentDateTime > endDate)
                return 3; // Finished
            else if (currentDateTime >= startDate && currentDateTime <= endDate)
                return 2; // InProgress
            else
                return 1; // Upcoming
        }

        /// <summary>
        /// Takes the first track point from the facade and shows it on the map. When the facade
        /// returns no points, it asks for assigned routes to be deleted and leaves the map as it
        /// was.
        /// </summary>
        private async Task FindVehicle()
        {
            List<VehicleTrackPoint> vehicleTrackPoints = await homeFacade.FindVehicle();
            if (vehicleTrackPoints == null || vehicleTrackPoints.Count() <= 0)
            {
                DeleteAssignedRouts();
                return;
            }

            VehicleTrackPoint = vehicleTrackPoints?.FirstOrDefault();
            FleetNo = VehicleTrackPoint?.TrackedVehicle.FleetNo;
            ShowOnMap(VehicleTrackPoint);
        }

        private void DeleteAssignedRouts()
        {
            // The default of "" means a missing ContextName key counts as not "S", so the routes
            // are deleted.
            if (Preferences.Get("ContextName", "") != "S")
            {
                homeFacade.DeleteRoutes();
            }
        }

        /// <summary>
        /// Clears both pin collections first so that only one vehicle pin remains. The same pin
        /// goes into Map.Pins and Map.CustomPins and is then focused. With a null track point, the
        /// pin falls back to the label and coordinates used in InitMap.
        /// </summary>
        private void ShowOnMap(VehicleTrackPoint vehicleTrackPoint)
        {
            List<CustomPin> pinList = new List<CustomPin>();
            Map.Pins.Clear();
            Map.CustomPins.Clear();
            CustomPin carPin = new CustomPin
            {
                Name = vehicleTrackPoint?.TrackedVehicle?.FleetNo ?? "Doha",
                Label = vehicleTrackPoint?.TrackedVehicle?.FleetNo ?? "Doha",
                Type = PinType.Place,
                PinType = CustomPin.PinTypes.BUS,
                IsSelected = false,
                Position = new Position(vehicleTrackPoint?.VehiclePoint.Lat ?? 25.2854,
                vehicleTrackPoint?.VehiclePoint.Lon ?? 51.531)
            };
            Map.Pins.Add(carPin);
            Map.CustomPins.Add(carPin);
            pinList.Add(carPin);
            MapUtil.FocusWithRespectToPins(Map, pinList, 1);
        }

        private void ClearAllPreferences()
        {
            Preferences.Remove("StartDate");
            Preferences.Remove("StartTime");
            Preferences.Remove("DisplayStartDateTime");
            Preferences.Remove("HasShiftStarted");
            Preferences.Remove("IsShiftInProgress");
            Preferences.Remove("TripAlreadyInProgress");
        }

        private async Task Handle_SlideCompletedAsync(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// ToastUtil runs on the main thread, so this method can be called from background
        /// continuations.
        /// </summary>
        public void ShowToast(String message)
        {
            Device.BeginInvokeOnMainThread(() => { ToastUtil.Show(message); });

        }

        /// <summary>
        /// Switches the shown day using AllMonthSchedualRoutes already in memory, without any
        /// database or facade call. A day outside the loaded range finds no ScheduleItem, so the
        /// list comes out empty. Trips are built in a local collection, and DriverRoutes is
        /// replaced once, already sorted. Nothing is awaited, so the returned task is already
        /// complete.
        /// </summary>
        public async Task Handle_DateSelectedAsync(DateTime selectedDate)
        {
            selectedDateItem = selectedDate;
            DisplaySelectedDataItem = selectedDate;
            ObservableCollection<DutiesModel> dutiesModels = new ObservableCollection<DutiesModel>();
            if (AllMonthSchedualRoutes != null)
            {
                ScheduleItem selectedDayRoutes = AllMonthSchedualRoutes.FirstOrDefault(x => x.RouteScheduleDate.Day == selectedDateItem.Day
                                                                                            && x.RouteScheduleDate.Month == selectedDateItem.Month
                                                                                            && x.RouteScheduleDate.Year == selectedDateItem.Year);
                if (selectedDayRoutes != null)
                {

                    Message = selectedDayRoutes.Message.Replace("Last synced at", "");
                    MessageTitle = "Last synced at:";
                    if (selectedDayRoutes.Message.Contains("failed") || selectedDayRoutes.Message.Contains("not synced"))
                    {
                        MessageTitle = "";
                    }
                    foreach (ScheduledTrip route in selectedDayRoutes.ScheduledTrips)
                    {
                        dutiesModels.Add(new DutiesModel
                        {
                            DriverRoute = route,
                            FleetNo = route.FleetNumber,
                            IsFleetAvailable = route.FleetNumber == "N/A" ? false : true,
                            TripStatus = GetTripStatus(route.RouteStartTime, route.RouteEndTime)
                        });
                    }
                }
                DriverRoutes = new ObservableCollection<DutiesModel>(dutiesModels.OrderBy(x => x.DriverRoute.RouteStartTime));

                GroupConsecutiveItems();
                if (DriverRoutes.Count > 0)
                {
                    var FirstData = DriverRoutes[0];
                    RouteStartTimeItem = FirstData.DriverRoute.RouteStartTime.ToString("hh:mm tt dd, MMM yyyy");
                    var LastData = DriverRoutes[DriverRoutes.Count - 1];
                    RouteEndTimeItem = LastData.DriverRoute.RouteEndTime.ToString("hh:mm tt dd, MMM yyyy");
                }
                else
                {
                    RouteStartTimeItem = "";
                    RouteEndTimeItem = "";
                }
                GroupConsecutiveItems();
            }
            else
            {
                // With no schedule loaded, only DriverRoutes is emptied; GroupedRoutes and the
                // time strings keep their previous values.
                DriverRoutes = new ObservableCollection<DutiesModel>();
            }
        }

        /// <summary>
        /// async void because the MessagingCenter callback returns void. Exceptions from
        /// UpdateNotificationToken are not caught here.
        /// </summary>
        private async void HandleTokenRefresh(App sender)
        {
            await homeFacade.UpdateNotificationToken();
        }
    }
}
