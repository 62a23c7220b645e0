using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ObreRo.Tests
{
    /// <summary>Issue 5: the bus driver's home (dashboard, shift, history, side menu, QR code, push).</summary>
    public class Issue5Tests
    {
        static readonly string Now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        static readonly object StartShift = new[] { new { DriverId = 101, VehicleId = 11, StartDateTime = Now, EndDateTime = "" } };

        static string[] Login(string id, string pin, params string[] then) =>
            new[] { "tap Bus driver", "type Login ID " + id, "type Password " + pin, "tap Log in" }.Concat(then).ToArray();

        /// <summary>The screen printed after the last such command.</summary>
        static string After(string screens, string command) => screens.Substring(screens.LastIndexOf("> " + command)).Split("\n> ")[0];

        static int Count(string log, string method, string path) => Regex.Matches(log, "\"Method\":\"" + method + "\"[^}]*\"Path\":\"" + path + "\"").Count;

        /// <summary>Another device of the driver: once the server got afterPath, logs in and sends the requests.</summary>
        static Task Meanwhile(Phone phone, string afterPath, string id, string pin, params (string Method, string Path, object Body)[] requests) => Task.Run(() =>
        {
            for (var i = 0; i < 600 && !phone.ServerLog().Contains("\"" + afterPath + "\""); i++) Thread.Sleep(100);
            using var http = new HttpClient();
            var login = http.PostAsync(phone.Url + "/user/login", Json(new { login_id = id, password = pin })).Result.Content.ReadAsStringAsync().Result;
            var token = JsonDocument.Parse(login).RootElement.GetProperty("D").GetProperty("Token").GetString();
            foreach (var (method, path, body) in requests)
            {
                var request = new HttpRequestMessage(new HttpMethod(method), phone.Url + path) { Content = Json(body) };
                request.Headers.Add("Authorization", "Bearer " + token);
                Assert.Contains("SUCCESS", http.Send(request).Content.ReadAsStringAsync().Result);
            }
        });

        static StringContent Json(object o) => new StringContent(JsonSerializer.Serialize(o), Encoding.UTF8, "application/json");

        [Fact]
        public async Task HomeShowsVehicleRoutesAndTheServersShiftAndPullToRefreshReloadsThem()
        {
            using var phone = new Phone();
            var other = Meanwhile(phone, "/route/assigned", "1001", "1234", ("PUT", "/driver/shift", StartShift));
            var screens = phone.Run(Login("1001", "1234", "wait 2000", "refresh"));
            await other;
            var home = After(screens, "tap Log in");
            Assert.Contains("DashboardPageView \"Home\"", home);
            Assert.Contains("pin: BUS-101", home);
            Assert.Contains("label: Al Sadd Morning Pickup\nimage: arrow\nlabel: Start time\nimage: clock_time\nlabel: 06:30\nlabel: End time\nimage: clock_time\nlabel: 07:30", home);
            Assert.Contains("label: Al Sadd Afternoon Drop-off", home);
            Assert.Contains("button: Manage Route", home);
            Assert.Contains("button: Start Shift", home);
            var refreshed = After(screens, "refresh");
            Assert.Contains("label: Started at", refreshed);
            Assert.Contains("button: End Shift", refreshed);
            var log = phone.ServerLog();
            Assert.Equal(2, Count(log, "GET", "/organizationConfiguration/getAssigned"));
            Assert.Equal(2, Count(log, "GET", "/route/assigned"));
            Assert.True(Count(log, "GET", "/shifts/getActiveVehicleShift/11") >= 2);
        }

        [Fact]
        public void StartAndEndShiftSendTheShiftAndFlipTheButton()
        {
            using var phone = new Phone();
            var screens = phone.Run(Login("1001", "1234", "tap Start Shift", "wait 1500", "tap End Shift", "wait 1500"));
            var started = screens.Substring(screens.IndexOf("> tap Start Shift")).Split("> tap End Shift")[0];
            Assert.Contains("[loading] Starting Shifts...", started);
            Assert.Contains("label: Started at", After(started, "wait 1500"));
            Assert.Contains("button: End Shift", After(started, "wait 1500"));
            Assert.Contains("[loading] Ending Shifts...", After(screens, "tap End Shift"));
            Assert.Contains("button: Start Shift", After(screens, "wait 1500"));
            Assert.DoesNotContain("Started at", After(screens, "wait 1500"));
            var puts = JsonDocument.Parse(phone.ServerLog()).RootElement.EnumerateArray().Where(e => e.GetProperty("Path").GetString() == "/driver/shift").ToList();
            Assert.Equal(2, puts.Count);
            var start = JsonDocument.Parse(puts[0].GetProperty("Body").GetString()).RootElement[0];
            var end = JsonDocument.Parse(puts[1].GetProperty("Body").GetString()).RootElement[0];
            Assert.Equal(11, start.GetProperty("VehicleId").GetInt32());
            Assert.Equal("", start.GetProperty("EndDateTime").GetString());
            Assert.Equal(start.GetProperty("StartDateTime").GetString(), end.GetProperty("StartDateTime").GetString());
            Assert.NotEqual("", end.GetProperty("EndDateTime").GetString());
        }

        [Fact]
        public async Task AShiftTheServerRefusesShowsItsMessageAndTheButtonStays()
        {
            using var phone = new Phone();
            var other = Meanwhile(phone, "/route/assigned", "1001", "1234", ("PUT", "/driver/shift", StartShift));
            var screens = phone.Run(Login("1001", "1234", "wait 2000", "tap Start Shift", "wait 1500"));
            await other;
            Assert.Contains("[toast] A shift is already running on BUS-101.", screens.Substring(screens.IndexOf("> tap Start Shift")));
            Assert.Contains("button: Start Shift", After(screens, "wait 1500"));
        }

        [Fact]
        public async Task HistoryListsTheShiftsSaysNoDataWhenEmptyAndPullToRefreshReloads()
        {
            using var phone = new Phone();
            var other = Meanwhile(phone, "/driver/shift/history", "4004", "4567",
                ("PUT", "/driver/shift", new[] { new { DriverId = 104, VehicleId = 14, StartDateTime = Now, EndDateTime = "" } }),
                ("PUT", "/driver/shift", new[] { new { DriverId = 104, VehicleId = 14, StartDateTime = Now, EndDateTime = Now } }));
            var screens = phone.Run(Login("4004", "4567", "tap History", "wait 2000", "refresh"));
            await other;
            Assert.Contains("HistoryPage \"History\"\nlabel: No data available", After(screens, "tap History"));
            var day = DateTime.UtcNow.ToString("MM/dd/yyyy");
            Assert.Contains($"item: +97455044004 | VAN-201 | Total KM: 0 | | | Total Fuel: 0 | image Clock | Start Shift /   / {day}", After(screens, "refresh"));
            Assert.DoesNotContain("No data available", After(screens, "refresh"));
            Assert.Equal(2, Count(phone.ServerLog(), "GET", "/driver/shift/history"));
        }

        [Fact]
        public void SideMenuItemsOpenTheirPagesInTheDetail()
        {
            using var phone = new Phone();
            var screens = phone.Run(Login("1001", "1234", "tap QR Code", "tap Forms", "tap Fuel", "tap Reconciliation", "tap Messages", "tap Home"));
            Assert.Contains("page: CustomMasterDetailPage > QRCodePage", After(screens, "tap QR Code"));
            Assert.Contains("page: CustomMasterDetailPage > SurveyPage", After(screens, "tap Forms"));
            Assert.Contains("page: CustomMasterDetailPage > FuelListPage \"Fuel\"", After(screens, "tap Fuel"));
            Assert.Contains("page: CustomMasterDetailPage > AidReconciliationPage", After(screens, "tap Reconciliation"));
            Assert.Contains("page: CustomMasterDetailPage > TabbedPage1 \"Messages\"", After(screens, "tap Messages"));
            Assert.Contains("page: CustomMasterDetailPage > MyTabbedPage \" \" > DashboardPageView \"Home\"", After(screens, "tap Home"));
            Assert.Contains("pin: BUS-101", After(screens, "tap Home"));
        }

        [Fact]
        public void QrCodeShowsTheETicketImage()
        {
            using var phone = new Phone();
            var qr = After(phone.Run(Login("1001", "1234", "tap QR Code")), "tap QR Code");
            Assert.Contains("QRCodePage\nimage: stream\nlabel: E-TICKET / PASS", qr);
        }

        [Fact]
        public async Task PushWithTripAndShiftKeysReloadsTheHome()
        {
            using var phone = new Phone();
            var trip = new[] { new { VehicleGeneratedTripId = "trip-501", Start = new { RouteInstanceId = 501, Time = Now, Lat = 25.28, Lon = 51.5 } } };
            var other = Meanwhile(phone, "/route/assigned", "1001", "1234", ("PUT", "/driver/trip", trip), ("PUT", "/driver/shift", StartShift));
            var at = DateTime.UtcNow.ToString("M/d/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
            var screens = phone.Run(Login("1001", "1234", "wait 2000",
                $"push tripstarttime={at} routeinstanceid=501 vehiclegeneratedtripid=trip-501 shiftstarttime={at}", "wait 500"));
            await other;
            Assert.DoesNotContain("In progress", After(screens, "wait 2000"));
            Assert.Contains("button: Start Shift", After(screens, "wait 2000"));
            var home = After(screens, "wait 500");
            Assert.Contains("label: BUS-101\nlabel: In progress\nimage: mytrips_ico\nlabel: Al Sadd Morning Pickup", home);
            Assert.Contains("button: End Shift", home);
            Assert.Equal(2, Count(phone.ServerLog(), "GET", "/route/assigned"));
        }

        [Fact]
        public async Task DriverAssignedPushReloadsTheRoutes()
        {
            using var phone = new Phone();
            var other = Meanwhile(phone, "/route/assigned", "1001", "1234", ("POST", "/route/assignroute", new { RouteId = 5, StartTime = Now, Lat = 25.27, Lon = 51.6 }));
            var screens = phone.Run(Login("1001", "1234", "wait 2000", "push DriverAssigned=5", "wait 500"));
            await other;
            Assert.DoesNotContain("Airport Express", After(screens, "wait 2000"));
            Assert.Contains("label: Airport Express", After(screens, "wait 500"));
        }

        [Fact]
        public async Task EndingAShiftIsRefusedWhileATripRuns()
        {
            using var phone = new Phone();
            var trip = new[] { new { VehicleGeneratedTripId = "trip-501", Start = new { RouteInstanceId = 501, Time = Now, Lat = 25.28, Lon = 51.5 } } };
            var other = Meanwhile(phone, "/driver/shift", "1001", "1234", ("PUT", "/driver/trip", trip));
            var screens = phone.Run(Login("1001", "1234", "tap Start Shift", "wait 2000", "refresh", "tap End Shift", "wait 1500"));
            await other;
            Assert.Contains("[toast] Please end the on going trip first", screens.Substring(screens.IndexOf("> tap End Shift")));
            Assert.Contains("button: End Shift", After(screens, "wait 1500"));
            Assert.Equal(1, Count(phone.ServerLog(), "PUT", "/driver/shift"));
        }

        [Fact]
        public void TheMenuFollowsTheRole()
        {
            using var phone = new Phone();
            var duties = phone.Run("tap Bus driver", "type Login ID 2002", "type Password 2345", "tap Log in", "tap Forms");
            Assert.Contains("page: CustomMasterDetailPage > SurveyPage", After(duties, "tap Forms"));
            var menu = After(duties, "tap Log in").Split("menu:")[1];
            Assert.Contains("label: Home", menu);
            Assert.Contains("label: Forms", menu);
            Assert.Contains("label: Reconciliation", menu);
            Assert.DoesNotContain("QR Code", menu);
            Assert.DoesNotContain("Fuel", menu);
            Assert.DoesNotContain("SOS", menu);
            using var supervisor = new Phone();
            var screens = supervisor.Run("tap Supervisor", "type Login ID 3003", "type Password 3456", "tap Log in");
            var home = After(screens, "tap Log in");
            Assert.Contains("label: QR Code", home.Split("menu:")[1]);
            Assert.DoesNotContain("Fuel", home.Split("menu:")[1]);
            Assert.DoesNotContain("Start Shift", home.Split("menu:")[0]);
            Assert.DoesNotContain("History", home.Split("menu:")[0]);
        }
    }
}
