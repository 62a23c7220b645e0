/*
 * Drives a scripted phone through a bus driver's route screens and checks both what the device
 * printed and what the test server logged. Every scenario goes through Run, which puts the shared
 * login and starting location in front of its own steps. TripStarted supplies the steps that start
 * the shift and the trip. Screen text is cut out with After and AfterLast and checked in sequence
 * with InOrder, while requests are read back from the server log with Requests, Body and BodyItem.
 * Tests that need a second device on the vehicle start OtherDevice on a background task first.
 * That task waits for the app's first trip PUT, then acts on that same trip id through its own
 * logged-in client.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;
using static ObreRo.Tests.Screens;

namespace ObreRo.Tests
{
    /// <summary>Route work: a home route card opens RouteDetailsPage (Al Sadd Morning Pickup, run 501 of BUS-101).</summary>
    public class RouteWorkTests
    {
        // 200 m north of the first stop (Al Sadd Street, 25.2842 51.4981): within the organisation's 500 m, beyond auto-arrival's 30 m.
        static readonly string[] LoggedIn = BusDriver("1001", "1234", "location 25.2860 51.4981");
        /// <summary>
        /// The shift is started before Start Trip because without a shift the app only shows a
        /// toast, and the two waits give the device time to act before the next tap.
        /// </summary>
        static readonly string[] TripStarted = { "tap Start Shift", "wait 3000", "tap Al Sadd Morning Pickup", "tap Start Trip", "wait 2000" };

        /// <summary>
        /// The returned string is the whole transcript of commands and the screens printed after
        /// them, login steps included.
        /// </summary>
        static string Run(Phone phone, params string[] steps) => phone.Run(LoggedIn.Concat(steps).ToArray());

        /// <summary>The first item of a logged request's body (an array).</summary>
        static JsonObject BodyItem(JsonObject entry) => Body(entry).AsArray()[0].AsObject();

        [Fact]
        public void ARouteCardOpensTheRouteWithItsDateTimesStopsInOrderAndTheirPassengers()
        {
            using var phone = new Phone();
            var screens = Run(phone, "tap Al Sadd Morning Pickup", "tap Al Sadd Street", "tap Bin Mahmoud");
            var route = AfterLast(screens, "tap Al Sadd Morning Pickup");
            Assert.Contains("> RouteDetailsPage \"Al Sadd Morning Pickup\"", route);
            // The page shows today's date, so the expected text is computed at run time, and the
            // invariant culture keeps the month abbreviation independent of the test machine's
            // culture.
            Assert.Contains(DateTime.Today.ToString("dd, MMM yyyy", System.Globalization.CultureInfo.InvariantCulture), route);
            InOrder(route, "label: Start time", "label: 06:30", "label: End time", "label: 07:30", "button: Start Trip",
                "label: Al Sadd Street", "label: Bin Mahmoud", "label: 06:42", "label: Msheireb Downtown", "label: Doha Academy School", "label: 07:10");
            // After the two stop taps, each passenger must appear between their own stop and the
            // next one, which ties each passenger to a stop.
            InOrder(AfterLast(screens, "tap Bin Mahmoud"), "label: Al Sadd Street", "label: Omar Farouk", "label: Bin Mahmoud", "label: Layla Ahmed", "label: Msheireb Downtown");
            // Requests matches the path exactly, so the api-version query is checked separately on
            // the logged entry.
            Assert.Contains(Requests(phone, "GET", "/passenger/assigned"), e => (string)e["Query"] == "?api-version=2");
        }

        [Fact]
        public void ADutyCardOpensTheSameRouteWithItsStopsFetchedByRunId()
        {
            using var phone = new Phone();
            // The route is reached through the Duties tab instead of the home card, yet it must
            // show the same page title, times and stop order.
            var route = AfterLast(Run(phone, "tap Duties", "tap Al Sadd Morning Pickup"), "tap Al Sadd Morning Pickup");
            InOrder(route, "> RouteDetailsPage \"Al Sadd Morning Pickup\"", "label: 06:30", "label: 07:30", "button: Start Trip",
                "label: Al Sadd Street", "label: Bin Mahmoud", "label: Msheireb Downtown", "label: Doha Academy School");
            // A non-empty result shows that the stops were loaded by the run id 501 in the path.
            Assert.NotEmpty(Requests(phone, "GET", "/api/stop/getstopbyrouteinstanceid/501"));
        }

        /// <summary>Once the app starts its trip, another device of the vehicle sends these stop statuses (StopInstanceId, ActionType).</summary>
        static System.Threading.Tasks.Task OtherDevice(Phone phone, params (int stop, int action)[] statuses) => OtherDevice(phone, (http, trip) =>
        {
            // The statuses are posted in the given order, and EnsureSuccessStatusCode throws on a
            // failed post, which faults the task and makes the caller's IsCompletedSuccessfully
            // check fail.
            foreach (var (stop, action) in statuses)
                http.PostAsync(phone.Url + "/stop/updateStatus/", Json($"{{\"VehicleGeneratedTripId\":\"{trip}\",\"StopInstanceId\":{stop},\"ActionType\":{action}}}")).Result.EnsureSuccessStatusCode();
        });

        /// <summary>Once the app starts its trip, another device of the vehicle, logged in as the driver, acts on that trip.</summary>
        static System.Threading.Tasks.Task OtherDevice(Phone phone, Action<HttpClient, string> act) => System.Threading.Tasks.Task.Run(() =>
        {
            while (Requests(phone, "PUT", "/driver/trip").Length == 0) System.Threading.Thread.Sleep(100);
            // This client has its own bearer token but is logged in as the same driver as the app,
            // so it acts as a second device of that driver.
            using var http = ApiAs(phone, "1001", "1234");
            // The trip id comes from the body of the app's first trip PUT, so every later call
            // targets the trip the app has just started, and the polling loop above makes sure
            // that entry exists.
            act(http, (string)BodyItem(Requests(phone, "PUT", "/driver/trip")[0])["VehicleGeneratedTripId"]);
        });

        /// <summary>The route reopened (a new page) after the trip started and the other device sent its statuses.</summary>
        static string Reopened(Phone phone, params (int stop, int action)[] statuses)
        {
            // The task starts before the script runs, so it is already polling when the app sends
            // its trip PUT.
            var other = OtherDevice(phone, statuses);
            // After the trip starts, the extra second gives the other device time to post, then
            // back and a fresh tap open a new route page that has to load its stop states again.
            var screens = Run(phone, TripStarted.Concat(new[] { "wait 1000", "back", "tap Al Sadd Morning Pickup" }).ToArray());
            // By this point the script has finished, so the other device must have completed
            // without throwing.
            Assert.True(other.IsCompletedSuccessfully);
            // The reopened page must have queried the active-trip endpoint with 11 in its path,
            // which is where the statuses reach the page.
            Assert.NotEmpty(Requests(phone, "GET", "/trips/getActiveVehicleTrip/11"));
            return AfterLast(screens, "tap Al Sadd Morning Pickup");
        }

        [Fact]
        public void WithATripRunningOnTheVehicleTheStopStatesComeFromTheServer()
        {
            using var phone = new Phone();
            // A server-side Depart (action 2) at the first stop makes that stop read Departed and
            // moves the Arrived button to the next stop, which matches what a local departure
            // does.
            InOrder(Reopened(phone, (50101, 2)), "button: End Trip", "label: Al Sadd Street", "label: Status: Departed", "label: Bin Mahmoud", "button: Arrived", "label: Msheireb Downtown");
        }

        [Fact]
        public void AnArrivalAtTheLastStopFromTheServerReadsArrivedAtDestination()
        {
            using var phone = new Phone();
            // The first three stops are skipped (action 3) and the last one is reached (action 1),
            // so the last stop reads Arrived at destination and offers no Depart button.
            var route = Reopened(phone, (50101, 3), (50102, 3), (50103, 3), (50104, 1));
            InOrder(route, "label: Msheireb Downtown", "label: Status: Skipped", "label: Doha Academy School", "label: Status: Arrived at destination");
            Assert.DoesNotContain("button: Depart", route);
        }

        [Fact]
        public void StartTripNeedsAShiftThenStartsAndEndsTheTrip()
        {
            using var phone = new Phone();
            // The first Start Trip runs before any shift and only shows a toast, then back returns
            // home; TripStarted then starts the shift and the trip, and End Trip followed by a
            // wait of 2100 ms ends it.
            var screens = Run(phone, new[] { "tap Al Sadd Morning Pickup", "tap Start Trip", "back" }.Concat(TripStarted).Concat(new[] { "tap End Trip", "wait 2100" }).ToArray());
            Assert.Contains("[toast] Please start the shift", After(screens, "tap Start Trip"));
            InOrder(AfterLast(screens, "wait 2000"), "button: End Trip", "label: Al Sadd Street", "button: Arrived", "button: Skip", "label: Bin Mahmoud");
            var ended = AfterLast(screens, "wait 2100");
            Assert.Contains("button: Start Trip", ended);
            Assert.DoesNotContain("button: Arrived", ended);
            // Nothing is sent before the shift starts.
            var log = JsonNode.Parse(phone.ServerLog()).AsArray().Select(e => (string)e["Method"] + " " + (string)e["Path"]).ToList();
            // A missing trip PUT gives an index of -1 and fails this check, and the trip must also
            // come later in the log than the shift.
            Assert.True(log.IndexOf("PUT /driver/trip") > log.IndexOf("PUT /driver/shift"));
            var trips = Requests(phone, "PUT", "/driver/trip");
            // Exactly two trip PUTs are expected: the first starts run 501 with no End, the second
            // carries End, and the shared generated trip id ties the end to its start.
            Assert.Equal(2, trips.Length);
            Assert.Equal(501, (int)BodyItem(trips[0])["Start"]["RouteInstanceId"]);
            Assert.Null(BodyItem(trips[0])["End"]);
            Assert.NotNull(BodyItem(trips[1])["End"]);
            Assert.Equal((string)BodyItem(trips[0])["VehicleGeneratedTripId"], (string)BodyItem(trips[1])["VehicleGeneratedTripId"]);
        }

        [Fact]
        public void ArrivedThenDepartUnlocksTheNextStopAndFromTooFarNothingIsSent()
        {
            using var phone = new Phone();
            // The first stop is 200 m away, so Arrived and Depart there succeed, while the later
            // Arrived is aimed at the next stop, which is too far.
            var screens = Run(phone, TripStarted.Concat(new[] { "tap Arrived", "tap Depart", "tap Arrived" }).ToArray());
            InOrder(AfterLast(screens, "tap Depart"), "label: Al Sadd Street", "label: Status: Departed", "label: Bin Mahmoud", "button: Arrived", "button: Skip");
            var stops = Requests(phone, "POST", "/stop/updateStatus/").Select(e => Body(e)).ToArray();
            // Only Arrived (1) and Depart (2) for the first stop are posted, because the refused
            // arrival at the next stop sends nothing.
            Assert.Equal(new[] { "50101:1", "50101:2" }, stops.Select(s => (int)s["StopInstanceId"] + ":" + (int)s["ActionType"]));
            // Bin Mahmoud is about 2 km away.
            Assert.Contains("[toast] You are not within the stop's vicinity. Please proceed to stop before confirming your arrival.", AfterLast(screens, "tap Arrived"));
        }

        [Fact]
        public void ArrivedFromTooFarAtTheFirstStopSendsNothing()
        {
            using var phone = new Phone();
            // This location replaces the one from the login: 25.2960 is 0.0118 degrees north of
            // the first stop, about 1.3 km away and well beyond the 500 m radius.
            var screens = Run(phone, new[] { "location 25.2960 51.4981" }.Concat(TripStarted).Concat(new[] { "tap Arrived" }).ToArray());
            Assert.Contains("[toast] You are not within the stop's vicinity.", AfterLast(screens, "tap Arrived"));
            // The Arrived button is still shown, so the stop's state did not change.
            Assert.Contains("button: Arrived", AfterLast(screens, "tap Arrived"));
            Assert.Empty(Requests(phone, "POST", "/stop/updateStatus/"));
        }

        [Fact]
        public void SkippedStopsUnlockTheNextAndTheLastStopReadsArrivedAtDestination()
        {
            using var phone = new Phone();
            // 100 m from the last stop (Doha Academy School, 25.2990 51.5200).
            var screens = Run(phone, new[] { "location 25.2999 51.5200" }.Concat(TripStarted).Concat(new[] { "tap Skip", "tap Skip", "tap Skip", "tap Arrived" }).ToArray());
            // After the third skip, each skipped stop reads Skipped and Arrived moves to the last
            // stop, which the 100 m location allows.
            InOrder(AfterLast(screens, "tap Skip"), "label: Al Sadd Street", "label: Status: Skipped", "label: Bin Mahmoud", "label: Status: Skipped",
                "label: Msheireb Downtown", "label: Status: Skipped", "label: Doha Academy School", "button: Arrived");
            InOrder(AfterLast(screens, "tap Arrived"), "label: Doha Academy School", "label: Status: Arrived at destination");
            var stops = Requests(phone, "POST", "/stop/updateStatus/").Select(e => Body(e)).ToArray();
            // Three skips (3) and one arrival (1) are each posted once, in stop order.
            Assert.Equal(new[] { "50101:3", "50102:3", "50103:3", "50104:1" }, stops.Select(s => (int)s["StopInstanceId"] + ":" + (int)s["ActionType"]));
        }

        [Fact]
        public void AttendanceNeedsATripThenPresentDropOffAndAbsentAreSentAndShown()
        {
            using var phone = new Phone();
            // Present is first tapped before any trip and then left with back. After the trip
            // starts, the script records a pickup at the first stop, a drop-off through the last
            // stop's map pin, and an absence at the second stop.
            var screens = Run(phone, new[] { "tap Al Sadd Morning Pickup", "tap Al Sadd Street", "tap Present", "back" }.Concat(TripStarted)
                .Concat(new[] { "tap Al Sadd Street", "tap Present", "tap Doha Academy School", "tap map_pin", "tap Bin Mahmoud", "tap Absent" }).ToArray());
            // Only the part of the transcript before the first back is searched, so the toast must
            // come from the attempt made before the trip started.
            Assert.Contains("[toast] Trip is not started", screens.Substring(0, screens.IndexOf("> back", StringComparison.Ordinal)));
            // Picked up, Omar is listed at his drop stop, where he can be dropped off.
            InOrder(AfterLast(screens, "tap Doha Academy School"), "label: Doha Academy School", "label: Omar Farouk", "image: markPresentIcon", "button: [map_pin]");
            var dropped = AfterLast(screens, "tap map_pin");
            InOrder(dropped, "label: Doha Academy School", "label: Omar Farouk", "image: location_pin");
            // Once the drop-off is recorded, the location_pin image replaces the map pin button.
            Assert.DoesNotContain("button: [map_pin]", dropped);
            var absent = AfterLast(screens, "tap Absent");
            InOrder(absent, "label: Layla Ahmed", "image: markAbsentIcon", "label: Msheireb Downtown");
            Assert.DoesNotContain("label: Absent", absent);
            var sent = Requests(phone, "POST", "/passenger/attendance/").Select(e => BodyItem(e)["Attendance"][0]).ToArray();
            // Each POST carries one attendance entry of passenger id, stop instance and action,
            // with 1 for Present, 2 for the drop-off and 3 for Absent, in the order they were
            // tapped.
            Assert.Equal(new[] { "401:50101:1", "401:50104:2", "402:50102:3" }, sent.Select(a => (int)a["Id"] + ":" + (int)a["StopInstanceId"] + ":" + (int)a["Action"]));
        }

        [Fact]
        public void AttendanceTheServerRefusesIsNotShownAsMarked()
        {
            using var phone = new Phone();
            // The other device ends the app's trip on the server as soon as it starts, so the
            // app's later attendance POST is refused.
            var ended = OtherDevice(phone, (http, trip) => http.PutAsync(phone.Url + "/driver/trip", Json($"[{{\"VehicleGeneratedTripId\":\"{trip}\",\"End\":{{}}}}]")).Result.EnsureSuccessStatusCode());
            var screens = Run(phone, TripStarted.Concat(new[] { "tap Al Sadd Street", "tap Present", "tap Doha Academy School", "tap Al Sadd Street" }).ToArray());
            Assert.True(ended.IsCompletedSuccessfully);
            Assert.Contains("[toast] Oops.. Some thing went wrong", AfterLast(screens, "tap Present"));
            // After the refusal and reopening the stop, the passenger still has the unmarked
            // present button.
            InOrder(AfterLast(screens, "tap Al Sadd Street"), "label: Al Sadd Street", "label: Omar Farouk", "button: [presentIcon]", "label: Bin Mahmoud");
            // The one attendance POST is logged with status 400.
            Assert.Equal(400, (int)Requests(phone, "POST", "/passenger/attendance/").Single()["Status"]);
        }

        [Fact]
        public void ARouteLeftNoLongerReloadsOnAPushWhileTheOpenOneDoes()
        {
            using var phone = new Phone();
            // Each tap opens a new route page and back leaves it, so when the push arrives only
            // the third page is open.
            Run(phone, "wait 2000", "tap Al Sadd Morning Pickup", "back", "tap Al Sadd Morning Pickup", "back", "tap Al Sadd Morning Pickup", "push DriverAssigned=5", "wait 2000");
            // One load for each of the three openings, and one reload of the route still open.
            Assert.Equal(4, Requests(phone, "GET", "/passenger/assigned").Length);
        }

        [Fact]
        public void GuardiansListTheirNameIdAndPhoneWhichDialsOrSayNoneAreAvailable()
        {
            using var phone = new Phone();
            // Guardians are opened at the morning route's second stop and one of their numbers is
            // dialed, then two backs return home to the afternoon route, whose third stop has no
            // guardians.
            var screens = Run(phone, "tap Al Sadd Morning Pickup", "tap Bin Mahmoud", "tap user_ico", "tap +97455140112", "back", "back",
                "tap Al Sadd Afternoon Drop-off", "tap Msheireb Downtown", "tap user_ico");
            var guardians = AfterLast(screens, "tap +97455140112");
            Assert.Contains("> GuardianListPage \"Guardian\"", guardians);
            Assert.Contains("item: Ahmed Yusuf | QID: | 27763400402 | image telephone | +97455140102", guardians);
            Assert.Contains("item: Fatima Noor | QID: | 27763400412 | image telephone | +97455140112", guardians);
            Assert.DoesNotContain("No guardian data available.", guardians);
            Assert.Contains("[dialer] +97455140112", guardians);
            // LastIndexOf picks the second guardian page, so the empty message is checked only for
            // the afternoon stop.
            var none = screens.Substring(screens.LastIndexOf("> tap user_ico", StringComparison.Ordinal));
            Assert.Contains("> GuardianListPage \"Guardian\"", none);
            Assert.Contains("label: No guardian data available.", none);
        }

        [Fact]
        public void ViewOnMapShowsTheStopsAsPinsAndLines()
        {
            using var phone = new Phone();
            // Location permission is denied while the map is open, so the later pin tap cannot get
            // a position.
            var screens = Run(phone, "tap Al Sadd Morning Pickup", "tap View on Map", "deny LocationWhenInUse", "tap Bin Mahmoud");
            var map = AfterLast(screens, "tap View on Map");
            Assert.Contains("> StopsMapPage", map);
            InOrder(map, "pin: Al Sadd Street", "pin: Bin Mahmoud", "pin: Msheireb Downtown", "pin: Doha Academy School");
            // Exactly four "line: " entries must be drawn, and only lines that start with that
            // prefix are counted.
            Assert.Equal(4, map.Split('\n').Count(l => l.StartsWith("line: ")));
            // A pin tapped while the location can't be had says so.
            Assert.Contains("[toast] Error in getting location Please try again", AfterLast(screens, "tap Bin Mahmoud"));
            // The denied location must not surface as an exception anywhere in the transcript.
            Assert.DoesNotContain("!! exception", screens);
        }

        [Fact]
        public void TheCompassOffersGoogleMapsAndWazeToTheStop()
        {
            using var phone = new Phone();
            // The compass opens a chooser that offers navigation to the first stop's coordinates,
            // both as a navigation intent and as a web link with navigate=yes.
            var screen = AfterLast(Run(phone, "tap Al Sadd Morning Pickup", "tap compass"), "tap compass");
            Assert.Contains("[activity] Select Map App: android.intent.action.VIEW google.navigation:q=25.2842,51.4981 (com.google.android.apps.maps)", screen);
            Assert.Contains("https://waze.com/ul?ll=25.2842,51.4981&navigate=yes (com.waze)", screen);
        }
    }
}
