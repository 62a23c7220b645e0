/*
 * Exercises on-demand trips and passenger set-up for one logged-in driver placed by coordinates.
 * LoggedIn, Searched and Stops are reusable step lists. Run puts LoggedIn before a test's steps,
 * so each test writes only what differs. Sent filters the recorded requests by method and exact
 * path, ignoring a trailing slash. The tests cover the search length threshold, the route page,
 * starting and ending trips under the shift and single-trip rules, attendance the server refuses,
 * assigning passengers across stops, and adding stops within range.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using static ObreRo.Tests.Screens;

namespace ObreRo.Tests
{
    /// <summary>On-demand routes (the Search tab) and passenger set-up (a home card's "Manage Route"), as bus driver 1001 at the
    /// first stop of Al Sadd Morning Pickup.</summary>
    public class OnDemandRouteTests
    {
        /// <summary>
        /// The location is set right after login, so every later step, including the add-stop range
        /// check, runs from this position.
        /// </summary>
        static readonly string[] LoggedIn = BusDriver("1001", "1234", "location 25.2842 51.4981");
        /// <summary>
        /// Sadd has four letters, which is enough for the search to run.
        /// </summary>
        static readonly string[] Searched = { "tap Search", "type Search Sadd", "tap Al Sadd Morning Pickup" };
        /// <summary>
        /// Opens route set-up from the home card, then moves on to its stop list.
        /// </summary>
        static readonly string[] Stops = { "tap Manage Route", "tap Continue" };

        /// <summary>
        /// Every session starts from the login, and a test's steps are appended after it.
        /// </summary>
        static string Run(Phone phone, params string[] steps) => phone.Run(LoggedIn.Concat(steps).ToArray());

        /// <summary>The requests with this method and path, a trailing slash on the logged path ignored.</summary>
        static JsonObject[] Sent(Phone phone, string method, string path) => Requests(phone, method, p => p.TrimEnd('/') == path);

        [Fact]
        public void SearchingWithThreeLettersListsTheMatchingRoutesAndClearingEmptiesTheList()
        {
            using var phone = new Phone();
            // Sa (two letters) gets the hint with no request; Sadd matches two routes, Zzz none
            // and Shuttle one; the empty string clears the list.
            var screens = Run(phone, "tap Search", "type Search Sa", "type Search Sadd", "type Search Zzz", "type Search Shuttle", "type Search \"\"");
            Assert.Contains("label: Please search with different route code or route name", AfterLast(screens, "type Search Sa"));
            // Each route's name must come before its code, in this sequence.
            InOrder(AfterLast(screens, "type Search Sadd"), "label: Al Sadd Morning Pickup", "label: R1-AM", "label: Al Sadd Afternoon Drop-off", "label: R2-PM");
            Assert.Contains("label: Please search with different route code or route name", AfterLast(screens, "type Search Zzz"));
            InOrder(AfterLast(screens, "type Search Shuttle"), "label: West Bay Shuttle", "label: R3-WB");
            Assert.DoesNotContain("West Bay Shuttle", AfterLast(screens, "type Search \"\""));
            // There is no request for the two-letter text and exactly one for Sadd.
            Assert.Empty(Sent(phone, "GET", "/route/searchRoute/Sa"));
            Assert.Single(Sent(phone, "GET", "/route/searchRoute/Sadd"));
        }

        [Fact]
        public void ASearchedRouteOpensWithItsNameTodayAndItsStopsInOrder()
        {
            using var phone = new Phone();
            var screen = AfterLast(Run(phone, Searched), "tap Al Sadd Morning Pickup");
            Assert.Contains("> OnDemandStartRoutePage \"Al Sadd Morning Pickup\"", screen);
            // The invariant culture keeps the expected weekday and month names independent of the
            // test machine's settings.
            Assert.Contains("label: " + DateTime.Today.ToString("dddd dd, MMM yyyy", System.Globalization.CultureInfo.InvariantCulture), screen);
            // Start Trip comes first, then the stops in route order, each with its planned time.
            InOrder(screen, "button: Start Trip", "label: Al Sadd Street", "label: 06:30", "label: Bin Mahmoud", "label: 06:42",
                "label: Msheireb Downtown", "label: Doha Academy School", "label: 07:10");
            // Route 1 is the searched route, and its stops are fetched exactly once.
            Assert.Single(Sent(phone, "GET", "/api/stop/getstopbyrouteid/1"));
        }

        [Fact]
        public void WithAShiftStartTripRunsAnOnDemandTripWhosePassengersAreMarkedAndEndTripEndsIt()
        {
            using var phone = new Phone();
            // The shift is started and given two seconds before the search, because Start Trip
            // needs a running shift.
            var screens = Run(phone, new[] { "tap Start Shift", "wait 2000" }.Concat(Searched)
                .Concat(new[] { "tap Start Trip", "tap Bin Mahmoud", "tap Present", "tap PASSENGERS", "tap End Trip" }).ToArray());
            var started = Sent(phone, "POST", "/route/assignroute");
            Assert.Single(started);
            // The trip is assigned for route 1.
            Assert.Equal(1, (int)Body(started[0])["RouteId"]);
            Assert.Contains("button: End Trip", AfterLast(screens, "tap Start Trip"));
            Assert.DoesNotContain("label: 06:30", AfterLast(screens, "tap Start Trip")); // the server's stops, timed from now
            // Tapping a stop expands it to show its passengers, with their state, before the next
            // stop.
            InOrder(AfterLast(screens, "tap Bin Mahmoud"), "label: Bin Mahmoud", "label: Layla Ahmed", "label: Present", "label: Msheireb Downtown");
            InOrder(AfterLast(screens, "tap PASSENGERS"), "label: Omar Farouk", "label: Yusuf Karim", "label: Layla Ahmed", "image: markPresentIcon");
            // Takes the first attendance entry of the first item in the posted array.
            var attendance = Body(Sent(phone, "POST", "/passenger/attendance").Single()).AsArray()[0]["Attendance"][0];
            Assert.Equal(402, (int)attendance["Id"]);
            // Present is sent as action 1 for passenger 402.
            Assert.Equal(1, (int)attendance["Action"]);
            // The stop instance id's last two digits must be 2, the position of the tapped second
            // stop on the route (for example, an id ending in 02).
            Assert.Equal(2, (int)attendance["StopInstanceId"] % 100);
            // Ending sends an End object and leaves Start out of the trip update.
            var ended = Body(Sent(phone, "PUT", "/driver/trip").Single()).AsArray()[0];
            Assert.NotNull(ended["End"]);
            Assert.Null(ended["Start"]);
            // Once the trip has ended, the page offers Start Trip again.
            Assert.Contains("button: Start Trip", AfterLast(screens, "tap End Trip"));
        }

        [Fact]
        public void AttendanceTheServerRefusesIsNotShownAsMarked()
        {
            using var phone = new Phone();
            // Another device of the vehicle ends the on-demand trip as soon as it runs.
            var ended = System.Threading.Tasks.Task.Run(() =>
            {
                // A second client, logged in as the same driver, plays the other device.
                using var http = ApiAs(phone, "1001", "1234");
                JsonNode trip;
                while ((trip = JsonNode.Parse(http.GetStringAsync(phone.Url + "/trips/getActiveVehicleTrip/11").Result)["Result"]["Value"]["D"]) == null) System.Threading.Thread.Sleep(100);
                // Ends that trip by its generated id with an empty End object, so the phone's
                // later attendance targets an ended trip.
                http.PutAsync(phone.Url + "/driver/trip", Json($"[{{\"VehicleGeneratedTripId\":\"{trip["VehicleGeneratedTripId"]}\",\"End\":{{}}}}]")).Result.EnsureSuccessStatusCode();
            });
            var screens = Run(phone, new[] { "tap Start Shift", "wait 2000" }.Concat(Searched)
                .Concat(new[] { "tap Start Trip", "wait 1000", "tap Bin Mahmoud", "tap Present", "tap PASSENGERS" }).ToArray());
            // The background ending must have finished before the steps end; the wait after Start
            // Trip gives it time.
            Assert.True(ended.IsCompletedSuccessfully);
            // The refused post is reported with a generic error toast.
            Assert.Contains("[toast] Oops.. Some thing went wrong", AfterLast(screens, "tap Present"));
            Assert.DoesNotContain("image: markPresentIcon", AfterLast(screens, "tap PASSENGERS"));
            // The one attendance post was answered with 400, and the passenger list shows no mark
            // for it.
            Assert.Equal(400, (int)Sent(phone, "POST", "/passenger/attendance").Single()["Status"]);
        }

        [Fact]
        public void StartTripWithoutAShiftOrWithAnotherTripRunningSendsNothing()
        {
            using var phone = new Phone();
            // The first Start Trip comes before any shift. After a shift starts, route 1 starts,
            // and then a second route's Start Trip is tried while that trip still runs.
            var screens = Run(phone, Searched.Concat(new[] { "tap Start Trip", "back", "tap Home", "tap Start Shift", "wait 2000", "tap Search",
                "tap Al Sadd Morning Pickup", "tap Start Trip", "back", "type Search West", "tap West Bay Shuttle", "tap Start Trip" }).ToArray());
            // The first Start Trip, made with no shift, gets the shift warning.
            Assert.Contains("[toast] Please start the shift", After(screens, "tap Start Trip"));
            Assert.Contains("> OnDemandStartRoutePage \"West Bay Shuttle\"", AfterLast(screens, "tap Start Trip"));
            Assert.Contains("[toast] Please end the on going trip first", AfterLast(screens, "tap Start Trip"));
            // Of the two tries made with a shift, only the first reached the server.
            Assert.Single(Sent(phone, "POST", "/route/assignroute"));
        }

        [Fact]
        public void ManageRouteShowsTheRouteOnAMapAndContinueListsItsStopsWithTheirPassengers()
        {
            using var phone = new Phone();
            var screens = Run(phone, Stops);
            var manage = AfterLast(screens, "tap Manage Route");
            Assert.Contains("> ManagePassangerPage \"Al Sadd Afternoon Drop-off\"", manage);
            // The map's pins come before the prompt and Continue.
            InOrder(manage, "pin: Doha Academy School", "pin: Al Sadd Street", "label: Configure passengers to route", "button: Continue");
            // Each stop shows its passenger count, written "passengers" for 2 and "passenger" for
            // 1 and 0.
            InOrder(AfterLast(screens, "tap Continue"), "> RouteListPage", "item: Start at: | Doha Academy School | image passengerIcon.png | 2 | passengers",
                "item: Msheireb Downtown | image passengerIcon.png | 1 | passenger", "item: Al Sadd Street | image passengerIcon.png | 0 | passenger");
        }

        [Fact]
        public void PassengersCheckedAtAStopAreAssignedThereAfterConfirmingAMoveAndTheCountsChange()
        {
            using var phone = new Phone();
            // Save with nothing checked shows a prompt first. The organisation search then filters
            // by name, and tapping a passenger already on another stop asks before moving them.
            var screens = Run(phone, Stops.Concat(new[] { "tap Bin Mahmoud", "tap Save", "answer Ok", "tap Org. Passengers",
                "type Search by name, phone or Qatar ID Zaid", "tap Bus Passengers", "tap Omar Farouk", "answer Yes", "tap Noor Hamad", "tap Save" }).ToArray());
            // A tapped stop opens on the Assigned segment.
            Assert.Contains("segments: [Assigned] | Bus Passengers | Org. Passengers", AfterLast(screens, "tap Bin Mahmoud"));
            Assert.Contains("[confirm] Please select passenger to assign on this stop", After(screens, "tap Save"));
            var found = AfterLast(screens, "type Search by name, phone or Qatar ID Zaid");
            Assert.Contains("Zaid Mansour", found);
            // The search shows only matches, so a passenger who does not match is absent.
            Assert.DoesNotContain("Omar Farouk", found);
            // The Bus Passengers segment does not include the organisation passenger just found.
            Assert.DoesNotContain("Zaid Mansour", AfterLast(screens, "tap Bus Passengers"));
            Assert.Contains("This passenger is already assigned another stop. Do you want to assign it on Bin Mahmoud", AfterLast(screens, "tap Omar Farouk"));
            Assert.Contains("item: button [CheckImage.png] | image https://media.fleetdriver.example/passengers/image/404 | Noor Hamad", AfterLast(screens, "tap Noor Hamad"));
            var assigned = Body(Sent(phone, "POST", "/passenger/assignpassenger").Single());
            // The ids are sorted before comparing, since their order is not fixed. Both the moved
            // and the newly checked passenger are assigned, and none are removed.
            Assert.Equal(new[] { 401, 404 }, assigned["assignPassengerIds"].AsArray().Select(x => (int)x).OrderBy(x => x));
            Assert.Empty(assigned["deAssignPassengerIds"].AsArray());
            // The counts change: the first stop drops from 2 to 1 as the moved passenger leaves,
            // and the tapped stop now has 2.
            InOrder(AfterLast(screens, "tap Save"), "> RouteListPage", "Doha Academy School | image passengerIcon.png | 1 | passenger", "Bin Mahmoud | image passengerIcon.png | 2 | passengers");
        }

        [Fact]
        public void PassengersCheckedAndThenHiddenByASearchAreStillAssigned()
        {
            using var phone = new Phone();
            var screens = Run(phone, Stops.Concat(new[] { "tap Bin Mahmoud", "tap Bus Passengers", "tap Omar Farouk", "answer Yes", "tap Noor Hamad",
                "type Search by name, phone or Qatar ID Noor", "tap Save" }).ToArray());
            // The search hides the first checked passenger, yet Save still sends both ids, so
            // checks survive filtering.
            Assert.DoesNotContain("Omar Farouk", AfterLast(screens, "type Search by name, phone or Qatar ID Noor"));
            var assigned = Body(Sent(phone, "POST", "/passenger/assignpassenger").Single());
            Assert.Equal(new[] { 401, 404 }, assigned["assignPassengerIds"].AsArray().Select(x => (int)x).OrderBy(x => x));
        }

        [Fact]
        public void AddStopNamesTheMapCentreWithinRangeAndSavesItToTheRoute()
        {
            using var phone = new Phone();
            // The first move is 0.0058 degrees of latitude from the driver (about 645 m) and is
            // refused. The second is a hair away and takes the nearby stop's name.
            var screens = Run(phone, Stops.Concat(new[] { "tap +Add", "move 25.2900 51.4981", "move 25.2843 51.4982", "tap Save", "answer Yes" }).ToArray());
            Assert.Contains("[toast] Can not add stop out of range", AfterLast(screens, "move 25.2900 51.4981"));
            Assert.Contains("label: Al Sadd Street", AfterLast(screens, "move 25.2843 51.4982"));
            Assert.Contains("Do you want to add this stop location to the Al Sadd Afternoon Drop-off?", AfterLast(screens, "tap Save"));
            var stop = Body(Sent(phone, "POST", "/api/stop").Single());
            // The stop is saved against route instance 502 at the map centre's latitude, compared
            // to four decimals.
            Assert.Equal(502, (int)stop["routeInstanceId"]);
            Assert.Equal(25.2843, (double)stop["lat"], 4);
            // The new stop is listed after the existing ones, and the add page has closed.
            InOrder(AfterLast(screens, "answer Yes"), "> RouteListPage", "Doha Academy School", "Al Sadd Street", "item: Al Sadd Street");
            Assert.DoesNotContain("AddStopPage", AfterLast(screens, "answer Yes"));
        }
    }
}
