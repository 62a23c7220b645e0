/*
 * Drives a scripted phone through the taxi driver's pages after logging in and checks the printed
 * screens and the calls the server logged. Taxi and TaxiAs split the transcript so that s[0] is
 * the screen right after login and s[i] is the screen after command i. Calls and Query read the
 * log as JSON elements, which lets the tests check paths, query strings, exact bodies and the
 * Session-ID header. Each test creates its own Phone and disposes it at the end.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;
using static ObreRo.Tests.Screens;

namespace ObreRo.Tests
{
    /// <summary>The taxi driver's dashboard, shifts and trips, payment QR and Uber marking.</summary>
    public class TaxiDashboardTests
    {
        [Fact]
        public void DashboardShowsTheStatsAndBookingPullAndPollReloadWithTheSession()
        {
            using var phone = new Phone();
            // refresh pulls the dashboard once, and the 16 s wait outlasts one 15 s poll.
            var s = Taxi(phone, "refresh", "wait 16000");
            Assert.StartsWith("tap Log in", s[0]);
            Assert.Contains("page: MasterDetailPage > DriverDashboardPage \"Home\"\n", s[0]);
            // Each value is matched together with its trailing newline, so a label that only
            // starts with the value, such as 4.75 for 4.7, does not count.
            foreach (var shown in new[] { "label: 4.7", "label: 5", "label: 1", "label: QAR 187.50", "label: Sara Mahmoud", "label: Souq Waqif, Gate 3", "label: (4 min) away", "label: 1.8 km", "label: QAR 28.00" })
                Assert.Contains(shown + "\n", s[0]);
            Assert.DoesNotContain("No active job", s[0]);
            var data = Calls(phone, "GET", "/data");
            Assert.True(data.Length >= 3, "login, pull and one 15 s poll each fetch R/data; got " + data.Length);
            var session = data[0].GetProperty("Headers").GetProperty("Session-ID").GetString();
            Assert.False(string.IsNullOrEmpty(session));
            // Every /data call must carry the first call's non-empty Session-ID, so neither the
            // pull nor the poll starts a new session.
            Assert.All(data, d => Assert.Equal(session, d.GetProperty("Headers").GetProperty("Session-ID").GetString()));
        }

        [Fact]
        public void TheDashboardStopsPollingOnceAnotherPageReplacesIt()
        {
            using var phone = new Phone();
            var s = Taxi(phone, "tap Shift Details", "wait 16000");
            Assert.Contains("page: MasterDetailPage > ShiftListPage", s[2]);
            // A single /data call means only the login's load happened, and no poll ran after the
            // shift list replaced the dashboard.
            Assert.Single(Calls(phone, "GET", "/data"));
        }

        [Fact]
        public void WithNoBookingOrTripTheDashboardShowsTheEmptyLabel()
        {
            using var phone = new Phone();
            // This driver's seed has no booking or trip, and no commands follow the login.
            var s = TaxiAs(phone, "5002", "6789");
            Assert.Contains("label: No active job\n", s[0]);
            Assert.DoesNotContain("ACTIVE JOB", s[0]);
            Assert.DoesNotContain("Scan and go", s[0]);
        }

        [Fact]
        public void TheBookingCardOpensMapsDialerWhatsAppAndTheQrPopup()
        {
            using var phone = new Phone();
            // s[3] and s[6] are the screens after the 1500 ms waits that follow each navigate
            // answer, s[8] and s[10] follow the call and messaging answers, and s[11] follows the
            // scan tap.
            var s = Taxi(phone, "tap Sara Mahmoud", "answer Navigate to Pick-up", "wait 1500", "tap Sara Mahmoud", "answer Navigate to Drop-off", "wait 1500",
                "tap Sara Mahmoud", "answer Call to Customer", "tap Sara Mahmoud", "answer WhatsApp", "tap Scan and go");
            Assert.Contains("[sheet]  {Navigate to Pick-up | Navigate to Drop-off | Call to Customer | WhatsApp | Cancel}", s[1]);
            Assert.Contains("[activity] Select Map App: android.intent.action.VIEW google.navigation:q=25.287,51.533 (com.google.android.apps.maps) | android.intent.action.VIEW https://waze.com/ul?ll=25.287,51.533&navigate=yes (com.waze)", s[3]);
            Assert.Contains("google.navigation:q=25.273,51.608", s[6]); // the trip's drop
            Assert.Contains("[dialer] +97455099001", s[8]);
            Assert.Contains("[launcher] whatsapp://send?phone=+97455099001", s[10]);
            Assert.Contains("popup: QRCodePopupPage\n  image: stream", s[11]);
        }

        [Fact]
        public void DropOffNavigationGoesToTheBookingsDropWhileTheTripHasNone()
        {
            using var phone = new Phone();
            // This driver's trip has no drop, so Navigate to Drop-off must use the booking's drop
            // coordinates.
            var s = TaxiAs(phone, "5003", "7890", "tap Noura Ali", "answer Navigate to Drop-off", "wait 1500");
            Assert.Contains("google.navigation:q=25.325,51.53", s[3]);
        }

        [Fact]
        public void TheMenuReplacesTheDetailPageAndItsHeaderShowsTheDriver()
        {
            using var phone = new Phone();
            // Each menu tap replaces the detail page instead of pushing onto it, so every screen
            // shows MasterDetailPage directly above the chosen page.
            var s = Taxi(phone, "tap Shift Details", "tap Earnings", "tap Rank Demand", "tap Home");
            Assert.Contains("menu:\n  label: ID\n  label: 5001\n  label: Yousef Nasser\n  label: +97455055001\n  image: https://consumer.fleetdriver.example/apiv2/driver/image/5001\n", s[0]);
            Assert.Contains("page: MasterDetailPage > ShiftListPage \"Driver Shifts\"\n", s[1]);
            Assert.Contains("page: MasterDetailPage > EarningPage", s[2]);
            Assert.Contains("page: MasterDetailPage > RankLocationMapPage", s[3]);
            Assert.Contains("page: MasterDetailPage > DriverDashboardPage \"Home\"\n", s[4]);
        }

        [Fact]
        public void ShiftsOfTheWeekThenTheMonthThenACustomRangeAskTheServerForTheirDates()
        {
            using var phone = new Phone();
            var s = Taxi(phone, "tap Shift Details", "tap This Week :", "answer This Month", "tap This Month :", "answer Custom Range",
                "pick startDateTime 2020-01-01", "pick endDateTime 2020-01-31", "tap Confirm");
            // The seed's shifts 1201-1203, by start and amount; the week starts on Sunday.
            var shifts = new[] { (No: 1201, Start: DateTime.Today.AddDays(-3).AddHours(6), Amount: 385.0),
                (No: 1202, Start: DateTime.Today.AddDays(-1).AddHours(6), Amount: 402.75), (No: 1203, Start: DateTime.Now.AddHours(-5), Amount: 187.5) };
            // DayOfWeek counts Sunday as 0, so subtracting it gives the latest Sunday at midnight;
            // on a Wednesday (3), for example, the week starts three days back.
            var week = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
            var inWeek = shifts.Where(x => x.Start >= week).ToArray();
            // Only the month is compared, so near the start of a month the shift from three days
            // back falls outside this month's set.
            var inMonth = shifts.Where(x => x.Start.Month == DateTime.Today.Month).ToArray();
            Assert.Contains("label: No. of Shifts\nlabel: " + inWeek.Length + "\n", s[1]);
            // Each shift must be listed exactly when it falls in the week, so both missing rows
            // and extra rows fail.
            Assert.All(shifts, x => Assert.Equal(inWeek.Contains(x), s[1].Contains("Shift No | " + x.No + " |")));
            Assert.Contains("label: No. of Shifts\nlabel: " + inMonth.Length + "\n", s[3]);
            // The month's total uses the N format in the invariant culture; if all three shifts
            // fall in the month, 385 + 402.75 + 187.5 = 975.25 and the label reads QAR 975.25.
            Assert.Contains("label: QAR " + inMonth.Sum(x => x.Amount).ToString("N", CultureInfo.InvariantCulture) + "\n", s[3]);
            // The paid marker is expected only when shift 1201 falls in this month.
            if (inMonth.Any(x => x.No == 1201)) Assert.Contains("Paid | Payment Date |", s[3]);
            Assert.Contains("label: No. of Shifts\nlabel: 0\n", s[8]);
            Assert.Contains("label: 01 Jan 2020 - 31 Jan 2020\n", s[8]);
            var asked = Calls(phone, "GET", "/shifts").Select(Query).ToArray();
            // There are three shift queries, for the week, the month and the custom range, and the
            // first two must differ.
            Assert.Equal(3, asked.Length);
            Assert.NotEqual(asked[0], asked[1]);
            // The custom range is sent as month/day/year, with the start at midnight.
            Assert.StartsWith("?startDate=01/01/2020 00:00:00&endDate=01/31/2020", asked[2]);
        }

        [Fact]
        public void TheShiftsTripsAndOnlyTheFirstTripEndedWithinTenMinutesShowsThePaymentQr()
        {
            using var phone = new Phone();
            // s[3] follows the tap on the 35.50 trip and s[4] the tap on the 52.00 trip, which is
            // Trip No 5 and first in the list.
            var s = Taxi(phone, "tap Shift Details", "tap 1203", "tap QAR 35.50", "tap QAR 52.00");
            Assert.Contains("TripListPage \"Driver Trips\"", s[2]);
            Assert.Contains("label: No. of Trips\nlabel: 5\nlabel: Vehicle No\nlabel: TX-4521\n", s[2]);
            Assert.Contains("item: Trip No | 5 | Payable Amount | QAR 52.00", s[2]);
            Assert.DoesNotContain("popup:", s[3]); // not the first trip
            Assert.Contains("popup: QRCodePopupPage\n  image: stream", s[4]);
            // Every trip fetch must carry exactly the query shiftId=9003.
            Assert.All(Calls(phone, "GET", "/trips"), c => Assert.Equal("?shiftId=9003", Query(c)));
        }

        [Fact]
        public void MarkingATripAsUberNeedsAPaymentTypeAndShowsTheTripMarked()
        {
            using var phone = new Phone();
            // Confirm with no payment type only shows a message, which Ok dismisses; after
            // Non-cash, the second Confirm posts the mark and returns to the trip list.
            var s = Taxi(phone, "tap Shift Details", "tap 1203", "tap Edit trip", "tap Uber", "tap Confirm", "answer Ok", "tap Non-cash", "tap Confirm");
            Assert.Contains("MarkAsUberTripPage \"Trip ID: T-90035\"", s[3]);
            Assert.Contains("Please select payment type", s[5]);
            Assert.Contains("page: MasterDetailPage > ShiftListPage \"Driver Shifts\" > TripListPage \"Driver Trips\"\n", s[8]);
            Assert.Contains("item: Trip No | 5 | Payable Amount | QAR 52.00 | Trip Start Time", s[8]);
            Assert.Contains("| Paid By | Non Cash | image markUber | Marked as Uber\nitem: Trip No | 4", s[8]);
            var marked = Assert.Single(Calls(phone, "POST", "/MarkAsUberTrip"));
            // The body is compared as the exact serialized string, so property order, casing and
            // spacing all matter; here AmountType is 2 and the cancel flag is false.
            Assert.Equal("{\"TripId\":\"T-90035\",\"AmountType\":2,\"IsCancelledRelatedReason\":false}", marked.GetProperty("Body").GetString());
        }

        [Fact]
        public void ACancelledMarkSendsAmountTypeTwoWithTheCancelledReason()
        {
            using var phone = new Phone();
            // Cash is chosen, yet with Mark as canceled trip ticked the expected body still
            // carries AmountType 2 and the cancel flag set to true.
            Taxi(phone, "tap Shift Details", "tap 1203", "tap Edit trip", "tap Uber", "tap Cash", "tap Mark as canceled trip", "tap Confirm");
            var marked = Assert.Single(Calls(phone, "POST", "/MarkAsUberTrip"));
            Assert.Equal("{\"TripId\":\"T-90035\",\"AmountType\":2,\"IsCancelledRelatedReason\":true}", marked.GetProperty("Body").GetString());
        }

        [Fact]
        public void UnmarkingAMarkedTripNeedsUnMarkUberFirstAndShowsItUnmarked()
        {
            using var phone = new Phone();
            // Confirming before choosing Un Mark Uber only shows the prompt; Ok dismisses it, and
            // the second Confirm posts the unmark.
            var s = Taxi(phone, "tap Shift Details", "tap 1203", "tap Marked as Uber", "tap Confirm", "answer Ok", "tap Un Mark Uber", "tap Confirm");
            Assert.Contains("MarkAsUberTripPage \"Trip ID: T-90034\"", s[3]);
            Assert.Contains("Please select un mark uber type", s[4]);
            Assert.Contains("item: Trip No | 4 | Payable Amount | QAR 52.00", s[7]);
            Assert.DoesNotContain("Marked as Uber", s[7]);
            var unmarked = Assert.Single(Calls(phone, "POST", "/UnmarkExternalTrip"));
            // The unmark body carries only the trip id.
            Assert.Equal("{\"TripId\":\"T-90034\"}", unmarked.GetProperty("Body").GetString());
            // The unmark call must also carry a non-empty Session-ID header.
            Assert.False(string.IsNullOrEmpty(unmarked.GetProperty("Headers").GetProperty("Session-ID").GetString()));
        }
    }
}
