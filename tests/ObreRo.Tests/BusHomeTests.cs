/*
 * End-to-end tests of the bus driver's home screen, run against a Phone whose Run method takes a
 * script of steps and returns the transcript of screens as text. The tests check slices of that
 * transcript: the text AfterLast returns for a step marker, or a Substring that starts at a ">
 * step" line. Server state changed from a second session goes through Meanwhile, which waits until
 * the phone has made a given request and then sends its own requests. The phone's ServerLog and
 * the Requests helper are then used to count or inspect what the app sent.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static ObreRo.Tests.Screens;

namespace ObreRo.Tests
{
    /// <summary>The bus driver's home (dashboard, shift, history, side menu, QR code, push).</summary>
    public class BusHomeTests
    {
        /// <summary>
        /// Formatted once, when the class is first used, in UTC with the server's "yyyy-MM-dd
        /// HH:mm:ss" layout, so every test in a run shares the same timestamp.
        /// </summary>
        static readonly string Now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        /// <summary>
        /// One open shift for driver 101 on vehicle 11. The empty EndDateTime is what the start PUT
        /// in StartAndEndShiftSendTheShiftAndFlipTheButton sends, while the end PUT fills it in.
        /// </summary>
        static readonly object StartShift = new[] { new { DriverId = 101, VehicleId = 11, StartDateTime = Now, EndDateTime = "" } };

        /// <summary>Another device of the driver: once the server got afterPath, logs in and sends the requests.</summary>
        static Task Meanwhile(Phone phone, string afterPath, string id, string pin, params (string Method, string Path, object Body)[] requests) => Task.Run(() =>
        {
            // Polls every 100 ms, at most 600 times, so it gives up after about 60 seconds. It
            // matches the path with its quotes so that "/driver/shift" does not match
            // "/driver/shift/history". On a timeout it goes on and sends the requests anyway.
            for (var i = 0; i < 600 && !phone.ServerLog().Contains("\"" + afterPath + "\""); i++) Thread.Sleep(100);
            using var http = ApiAs(phone, id, pin);
            foreach (var (method, path, body) in requests)
            {
                var request = new HttpRequestMessage(new HttpMethod(method), phone.Url + path) { Content = Json(body) };
                // Blocks on the response inside Task.Run. Each request must answer with text
                // containing SUCCESS, and a failure surfaces when the test awaits the task.
                Assert.Contains("SUCCESS", http.Send(request).Content.ReadAsStringAsync().Result);
            }
        });

        [Fact]
        public async Task HomeShowsVehicleRoutesAndTheServersShiftAndPullToRefreshReloadsThem()
        {
            using var phone = new Phone();
            var started = DateTime.UtcNow.AddMinutes(-90);
            // The other session waits for the app's first routes request, so the shift opens after
            // the home has loaded and shows only after the refresh.
            var other = Meanwhile(phone, "/route/assigned", "1001", "1234",
                ("PUT", "/driver/shift", new[] { new { DriverId = 101, VehicleId = 11, StartDateTime = started.ToString("yyyy-MM-dd HH:mm:ss"), EndDateTime = "" } }));
            var screens = phone.Run(BusDriver("1001", "1234", "wait 2000", "refresh"));
            await other;
            var home = AfterLast(screens, "tap Log in");
            Assert.Contains("DashboardPageView \"Home\"", home);
            Assert.Contains("pin: BUS-101", home);
            Assert.Contains("label: Al Sadd Morning Pickup\nimage: arrow\nlabel: Start time\nimage: clock_time\nlabel: 06:30\nlabel: End time\nimage: clock_time\nlabel: 07:30", home);
            Assert.Contains("label: Al Sadd Afternoon Drop-off", home);
            Assert.Contains("button: Manage Route", home);
            Assert.Contains("button: Start Shift", home);
            var refreshed = AfterLast(screens, "refresh");
            // The server's UTC start time must come back as local time in 12-hour form. For
            // example, 90 minutes before 09:00 local shows "Started at 07:30 AM".
            Assert.Contains("label: Started at " + started.ToLocalTime().ToString("hh:mm tt"), refreshed);
            Assert.Contains("button: End Shift", refreshed);
            Assert.Equal(2, Requests(phone, "GET", "/organizationConfiguration/getAssigned").Length);
            Assert.Equal(2, Requests(phone, "GET", "/route/assigned").Length);
            Assert.True(Requests(phone, "GET", "/shifts/getActiveVehicleShift/11").Length >= 2);
        }

        [Fact]
        public void StartAndEndShiftSendTheShiftAndFlipTheButton()
        {
            using var phone = new Phone();
            var screens = phone.Run(BusDriver("1001", "1234", "tap Start Shift", "wait 1500", "tap End Shift", "wait 1500"));
            // Keeps the transcript from the Start Shift step up to the End Shift step, so the
            // checks below see only the screens shown while starting.
            var started = screens.Substring(screens.IndexOf("> tap Start Shift")).Split("> tap End Shift")[0];
            Assert.Contains("[loading] Starting Shifts...", started);
            Assert.Contains("label: Started at", AfterLast(started, "wait 1500"));
            Assert.Contains("button: End Shift", AfterLast(started, "wait 1500"));
            Assert.Contains("[loading] Ending Shifts...", AfterLast(screens, "tap End Shift"));
            Assert.Contains("button: Start Shift", AfterLast(screens, "wait 1500"));
            Assert.DoesNotContain("Started at", AfterLast(screens, "wait 1500"));
            // The server log is a JSON array of request entries. Only the shift PUTs are kept, in
            // the order they were sent.
            var puts = JsonDocument.Parse(phone.ServerLog()).RootElement.EnumerateArray().Where(e => e.GetProperty("Path").GetString() == "/driver/shift").ToList();
            Assert.Equal(2, puts.Count);
            // Body is stored as a JSON string, so it is parsed again and its first array element
            // is taken.
            var start = JsonDocument.Parse(puts[0].GetProperty("Body").GetString()).RootElement[0];
            var end = JsonDocument.Parse(puts[1].GetProperty("Body").GetString()).RootElement[0];
            Assert.Equal(11, start.GetProperty("VehicleId").GetInt32());
            Assert.Equal("", start.GetProperty("EndDateTime").GetString());
            // Ending a shift must resend the same StartDateTime and only add an EndDateTime.
            Assert.Equal(start.GetProperty("StartDateTime").GetString(), end.GetProperty("StartDateTime").GetString());
            Assert.NotEqual("", end.GetProperty("EndDateTime").GetString());
        }

        [Fact]
        public async Task AShiftTheServerRefusesShowsItsMessageAndTheButtonStays()
        {
            using var phone = new Phone();
            // The other session opens a shift on the same vehicle before the driver taps, so the
            // app's own start is the one the server turns down.
            var other = Meanwhile(phone, "/route/assigned", "1001", "1234", ("PUT", "/driver/shift", StartShift));
            var screens = phone.Run(BusDriver("1001", "1234", "wait 2000", "tap Start Shift", "wait 1500"));
            await other;
            Assert.Contains("[toast] A shift is already running on BUS-101.", screens.Substring(screens.IndexOf("> tap Start Shift")));
            Assert.Contains("button: Start Shift", AfterLast(screens, "wait 1500"));
        }

        [Fact]
        public async Task HistoryListsTheShiftsSaysNoDataWhenEmptyAndPullToRefreshReloads()
        {
            using var phone = new Phone();
            // Driver 4004 opens and closes a shift only after the app's first history request. The
            // first view is therefore empty and only the refresh shows the shift.
            var other = Meanwhile(phone, "/driver/shift/history", "4004", "4567",
                ("PUT", "/driver/shift", new[] { new { DriverId = 104, VehicleId = 14, StartDateTime = Now, EndDateTime = "" } }),
                ("PUT", "/driver/shift", new[] { new { DriverId = 104, VehicleId = 14, StartDateTime = Now, EndDateTime = Now } }));
            var screens = phone.Run(BusDriver("4004", "4567", "tap History", "wait 2000", "refresh"));
            await other;
            Assert.Contains("HistoryPage \"History\"\nlabel: No data available", AfterLast(screens, "tap History"));
            // The history row's date is checked in UTC month/day/year form, matching Now.
            var day = DateTime.UtcNow.ToString("MM/dd/yyyy");
            Assert.Contains($"item: +97455044004 | VAN-201 | Total KM: 0 | | | Total Fuel: 0 | image Clock | Start Shift /   / {day}", AfterLast(screens, "refresh"));
            Assert.DoesNotContain("No data available", AfterLast(screens, "refresh"));
            Assert.Equal(2, Requests(phone, "GET", "/driver/shift/history").Length);
        }

        [Fact]
        public void SideMenuItemsOpenTheirPagesInTheDetail()
        {
            using var phone = new Phone();
            var screens = phone.Run(BusDriver("1001", "1234", "tap QR Code", "tap Forms", "tap Fuel", "tap Reconciliation", "tap Messages", "tap Home"));
            Assert.Contains("page: CustomMasterDetailPage > QRCodePage", AfterLast(screens, "tap QR Code"));
            Assert.Contains("page: CustomMasterDetailPage > SurveyPage", AfterLast(screens, "tap Forms"));
            Assert.Contains("page: CustomMasterDetailPage > FuelListPage \"Fuel\"", AfterLast(screens, "tap Fuel"));
            Assert.Contains("page: CustomMasterDetailPage > AidReconciliationPage", AfterLast(screens, "tap Reconciliation"));
            Assert.Contains("page: CustomMasterDetailPage > TabbedPage1 \"Messages\"", AfterLast(screens, "tap Messages"));
            Assert.Contains("page: CustomMasterDetailPage > MyTabbedPage \" \" > DashboardPageView \"Home\"", AfterLast(screens, "tap Home"));
            Assert.Contains("pin: BUS-101", AfterLast(screens, "tap Home"));
        }

        [Fact]
        public void QrCodeShowsTheETicketImage()
        {
            using var phone = new Phone();
            var qr = AfterLast(phone.Run(BusDriver("1001", "1234", "tap QR Code")), "tap QR Code");
            Assert.Contains("QRCodePage\nimage: stream\nlabel: E-TICKET / PASS", qr);
        }

        [Fact]
        public async Task PushWithTripAndShiftKeysReloadsTheHome()
        {
            using var phone = new Phone();
            var trip = new[] { new { VehicleGeneratedTripId = "trip-501", Start = new { RouteInstanceId = 501, Time = Now, Lat = 25.28, Lon = 51.5 } } };
            var other = Meanwhile(phone, "/route/assigned", "1001", "1234", ("PUT", "/driver/trip", trip), ("PUT", "/driver/shift", StartShift));
            // Built with the invariant culture in "M/d/yyyy h:mm:ss tt" form, for example
            // "3/7/2025 2:05:09 PM". This keeps the push text independent of the machine's
            // culture.
            var at = DateTime.UtcNow.ToString("M/d/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
            var screens = phone.Run(BusDriver("1001", "1234", "wait 2000",
                $"push tripstarttime={at} routeinstanceid=501 vehiclegeneratedtripid=trip-501 shiftstarttime={at}", "wait 1500"));
            await other;
            // Before the push, the trip and shift already exist on the server, but the home still
            // shows no trip and offers Start Shift. Only the push brings them in.
            Assert.DoesNotContain("In progress", AfterLast(screens, "wait 2000"));
            Assert.Contains("button: Start Shift", AfterLast(screens, "wait 2000"));
            var home = AfterLast(screens, "wait 1500");
            Assert.Contains("label: BUS-101\nlabel: In progress\nimage: mytrips_ico\nlabel: Al Sadd Morning Pickup", home);
            Assert.Contains("button: End Shift", home);
            // One routes load at login and one caused by the push.
            Assert.Equal(2, Requests(phone, "GET", "/route/assigned").Length);
        }

        [Fact]
        public async Task DriverAssignedPushReloadsTheRoutes()
        {
            using var phone = new Phone();
            // Route 5 is assigned from the other session. Its name is checked as absent before the
            // push and present after the push reloads the routes.
            var other = Meanwhile(phone, "/route/assigned", "1001", "1234", ("POST", "/route/assignroute", new { RouteId = 5, StartTime = Now, Lat = 25.27, Lon = 51.6 }));
            var screens = phone.Run(BusDriver("1001", "1234", "wait 2000", "push DriverAssigned=5", "wait 1500"));
            await other;
            Assert.DoesNotContain("Airport Express", AfterLast(screens, "wait 2000"));
            Assert.Contains("label: Airport Express", AfterLast(screens, "wait 1500"));
        }

        [Fact]
        public async Task EndingAShiftIsRefusedWhileATripRuns()
        {
            using var phone = new Phone();
            var trip = new[] { new { VehicleGeneratedTripId = "trip-501", Start = new { RouteInstanceId = 501, Time = Now, Lat = 25.28, Lon = 51.5 } } };
            // Waits for the app's own shift PUT, then starts a trip from the other session, so the
            // refresh sees both a shift and a running trip.
            var other = Meanwhile(phone, "/driver/shift", "1001", "1234", ("PUT", "/driver/trip", trip));
            var screens = phone.Run(BusDriver("1001", "1234", "tap Start Shift", "wait 2000", "refresh", "tap End Shift", "wait 1500"));
            await other;
            Assert.Contains("[toast] Please end the on going trip first", screens.Substring(screens.IndexOf("> tap End Shift")));
            Assert.Contains("button: End Shift", AfterLast(screens, "wait 1500"));
            // The refused end sends no request, so the start is the only shift PUT.
            Assert.Equal(1, Requests(phone, "PUT", "/driver/shift").Length);
        }

        [Fact]
        public void TheMenuFollowsTheRole()
        {
            using var phone = new Phone();
            var duties = phone.Run(BusDriver("2002", "2345", "tap Forms"));
            Assert.Contains("page: CustomMasterDetailPage > SurveyPage", AfterLast(duties, "tap Forms"));
            // Driver 2002's menu is the text after the first "menu:" marker. It must offer Home,
            // Forms and Reconciliation but no QR Code, Fuel or SOS.
            var menu = AfterLast(duties, "tap Log in").Split("menu:")[1];
            Assert.Contains("label: Home", menu);
            Assert.Contains("label: Forms", menu);
            Assert.Contains("label: Reconciliation", menu);
            Assert.DoesNotContain("QR Code", menu);
            Assert.DoesNotContain("Fuel", menu);
            Assert.DoesNotContain("SOS", menu);
            using var supervisor = new Phone();
            // A supervisor logs in on a separate phone. The menu must include QR Code but not
            // Fuel, and the part before "menu:" must have no shift button and no History.
            var screens = supervisor.Run(LoginAs("Supervisor", "3003", "3456"));
            var home = AfterLast(screens, "tap Log in");
            Assert.Contains("label: QR Code", home.Split("menu:")[1]);
            Assert.DoesNotContain("Fuel", home.Split("menu:")[1]);
            Assert.DoesNotContain("Start Shift", home.Split("menu:")[0]);
            Assert.DoesNotContain("History", home.Split("menu:")[0]);
        }
    }
}
