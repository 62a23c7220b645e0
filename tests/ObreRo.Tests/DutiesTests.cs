using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using System.Text.Json.Nodes;
using Xunit;
using static ObreRo.Tests.Screens;

namespace ObreRo.Tests
{
    /// <summary>Duties: the month calendar, a duty's route, today's summary, the DWAC survey, the schedule cache.</summary>
    public class DutiesTests
    {
        /// <summary>
        /// The request bodies of every schedule fetch, in the order they were sent.
        /// </summary>
        static List<JsonNode> Schedules(Phone phone) =>
            JsonNode.Parse(phone.ServerLog()).AsArray().Where(e => (string)e["Path"] == "/drivers/driverschedule")
                .Select(e => JsonNode.Parse((string)e["Body"])).ToList();

        static string Day(DateTime d) => d.ToString("yyyy-MM-dd");

        [Fact]
        public void DutiesTabShowsTheDaysDutiesAndTheMonthIsFetchedOnceAnHour()
        {
            var today = DateTime.Today;
            var month = Enumerable.Range(1, DateTime.DaysInMonth(today.Year, today.Month)).Select(d => new DateTime(today.Year, today.Month, d)).ToList();
            // Every month has days that are neither today nor a Friday, so First cannot throw
            // here. Every month also has at least four Fridays, so the free day below is found
            // too.
            var dutyDay = month.First(d => d != today && d.DayOfWeek != DayOfWeek.Friday); // seed: no duties on Fridays
            var freeDay = month.First(d => d != today && d.DayOfWeek == DayOfWeek.Friday);
            var next = today.AddMonths(1);
            using var phone = new Phone();
            var screens = phone.Run(BusDriver("2002", "2345", "tap Duties", "pick calendar " + Day(dutyDay), "pick calendar " + Day(freeDay),
                "pick calendar >", "pick calendar <", "tap Home", "tap Duties"));

            var first = After(screens, "tap Duties");
            Assert.Contains("calendar: [" + today.ToString("yyyy-MM") + "] " + Day(today), first);
            Assert.Contains("label: Last synced at:", first);
            Assert.Contains("label: West Bay Shuttle", first);
            var duty = After(screens, "pick calendar " + Day(dutyDay));
            Assert.Contains("label: BUS-102", duty);
            Assert.Contains("label: No vehicle assigned", duty);
            Assert.Contains("label: Airport Express", duty);
            // The format starts with a space that Trim removes. Duties start at 08:00, and 17.75
            // hours gives the 17:45 end.
            Assert.Contains("label: " + dutyDay.AddHours(8).ToString(" hh:mm tt dd, MMM yyyy").Trim(), duty);
            Assert.Contains("label: " + dutyDay.AddHours(17.75).ToString(" hh:mm tt dd, MMM yyyy").Trim(), duty);
            // A duty on a past day shows as completed, and one today or later shows as not
            // started.
            Assert.Contains(dutyDay < today ? "image: routecompleted" : "image: notstartedroute", duty);
            Assert.Contains("label: No duties data found for selected date", After(screens, "pick calendar " + Day(freeDay)));
            Assert.Contains("calendar: [" + next.ToString("yyyy-MM") + "]", After(screens, "pick calendar >"));

            // this month once (the arrow back and the tab again read the cache), the next month once
            var months = Schedules(phone).Where(b => (string)b["startDate"] != (string)b["endDate"]).ToList();
            // Single-day requests (startDate equal to endDate) are today's summary and are left
            // out. Month fetches start on day 01.
            Assert.Equal(new[] { today.ToString("yyyy-MM-01"), next.ToString("yyyy-MM-01") }, months.Select(b => (string)b["startDate"]));
            Assert.All(months, b => Assert.Equal("102", (string)b["driverID"]));
        }

        [Fact]
        public void BusDriverSeesTheDutiesTabWithHisDuties()
        {
            using var phone = new Phone();
            var screens = phone.Run(BusDriver("1001", "1234", "tap Duties"));
            var duties = After(screens, "tap Duties");
            Assert.Contains("tabs: Home | [Duties] | Search", duties);
            Assert.Contains("label: Al Sadd Morning Pickup", duties);
            Assert.Contains("label: BUS-101", duties);
            Assert.Equal("101", (string)Schedules(phone).Single()["driverID"]);
        }

        [Fact]
        public void TappingADutyOpensItsRouteDetails()
        {
            // The day after tomorrow is used when tomorrow is a Friday. If that day falls in the
            // next month, the calendar is moved forward first.
            var later = DateTime.Today.AddDays(DateTime.Today.AddDays(1).DayOfWeek == DayOfWeek.Friday ? 2 : 1); // seed: no duties on Fridays
            using var phone = new Phone();
            var screens = phone.Run(BusDriver("2002", "2345", new[] { "tap Duties", "tap West Bay Shuttle", "back" }
                .Concat(later.Month != DateTime.Today.Month ? new[] { "pick calendar >" } : new string[0])
                .Concat(new[] { "pick calendar " + Day(later), "tap Airport Express" }).ToArray()));
            var route = After(screens, "tap West Bay Shuttle");
            Assert.Contains("> RouteDetailsPage \"West Bay Shuttle\"", route);
            Assert.Contains("label: Souq Waqif", route);
            Assert.Contains("/api/stop/getstopbyrouteinstanceid/503", phone.ServerLog());
            // a later day's duty (17:00): its stops from its own start, as today's runs have them
            InOrder(After(screens, "tap Airport Express"), "> RouteDetailsPage \"Airport Express\"", "label: Hamad International Airport\nimage: clock_time\nlabel: 17:00",
                "label: Al Matar Street\nimage: clock_time\nlabel: 17:15", "label: Souq Waqif\nimage: clock_time\nlabel: 17:30");
        }

        [Fact]
        public void DutiesDriverSeesTodaysSummaryFirstAndAGroupOpensTheDutiesTab()
        {
            using var phone = new Phone();
            var screens = phone.Run(BusDriver("2002", "2345", "tap BUS-102"));
            var home = After(screens, "tap Log in");
            Assert.Contains("> DutiesSummaryPage \"Home\"", home);
            Assert.Contains("tabs: [Home] | Duties", home);
            Assert.Contains("label: Rafiq Hassan", home);
            Assert.Contains("label: BUS-102", home);
            Assert.Contains("label: End time & Date", home);
            Assert.Contains(DateTime.Today.ToString("dd, MMM yyyy"), home);
            Assert.Contains("tabs: Home | [Duties]", After(screens, "tap BUS-102"));
            // The first schedule request is today's summary, sent before any month fetch.
            var today = Schedules(phone).First();
            Assert.Equal(Day(DateTime.Today), (string)today["startDate"]);
            Assert.Equal(Day(DateTime.Today), (string)today["endDate"]);
        }

        [Fact]
        public void DwacOpensTheSurveyAndADeniedCameraShowsTheCodesAlert()
        {
            using var phone = new Phone();
            var screens = phone.Run(BusDriver("2002", "2345", "tap DWAC", "back", "deny camera", "tap Duties", "tap DWAC"));
            Assert.Contains("> SurveyPage", After(screens, "tap DWAC"));
            Assert.Contains("DWAC Survey Signed in as Rafiq Hassan.", After(screens, "tap DWAC"));
            // The second DWAC tap is the one made after the camera was denied.
            Assert.Contains("[alert] Permission Denied: Camera permission is required to proceed.", After(screens, "tap DWAC", 2));
        }

        [Fact]
        public void TheMonthsCachedScheduleIsReadForAnHourAndDroppedOnceExpired()
        {
            // The app's DbManager in a load context of its own (fresh statics), on a data folder of its own unless
            // another test already set one.
            if (!(Environment.GetEnvironmentVariable("HOME") ?? "").Contains("obrero-test-"))
                Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obrero-test-" + Guid.NewGuid().ToString("N"))).FullName);
            var app = new AssemblyLoadContext("duties-cache", true).LoadFromAssemblyPath(typeof(ObreRo.Model.Database.DbManager).Assembly.Location);
            dynamic db = app.GetType("ObreRo.Model.Database.DbManager").GetField("Instance").GetValue(null);
            // The table is created by hand because nothing in this context has opened the duties
            // cache yet.
            db._connection.CreateTable(app.GetType("ObreRo.Model.Database.PTDriverMonthlyDutiesViewModel"));
            var itemType = app.GetType("ObreRo.Model.Dratabex.ScheduleItem");
            dynamic schedule = Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            dynamic day = Activator.CreateInstance(itemType);
            day.Message = "Last synced at noon";
            schedule.Add(day);
            // Reads back the fixed month under the same start and end dates it was stored with.
            Func<int> cached = () => (int)db.GetPTDriverMonthlyDuty("2026-02-01", "2026-02-28").Count;
            Action<DateTime> expireAt = at => db._connection.Execute("UPDATE PTDriverMonthlyDutiesViewModel SET ExpirytimeStamp = ?", at.Ticks);

            db.InserPTDriverMonthlyDutyData(schedule, "2026-02-01", "2026-02-28");
            long expiry = db._connection.ExecuteScalar<long>("SELECT ExpirytimeStamp FROM PTDriverMonthlyDutiesViewModel");
            // The expiry is stored as ticks of local time, about one hour after the insert.
            Assert.InRange(new DateTime(expiry) - DateTime.Now, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(60));
            Assert.Equal(1, cached());
            Assert.Equal(0, (int)db.GetPTDriverMonthlyDuty("2026-03-01", "2026-03-31").Count); // another month is not this one
            // An expiry still in the future keeps the row readable.
            expireAt(DateTime.Now.AddMinutes(1));
            Assert.Equal(1, cached());
            // An expiry just passed makes the read return nothing.
            expireAt(DateTime.Now.AddSeconds(-1));
            Assert.Equal(0, cached());
            expireAt(DateTime.Now.AddHours(1)); // the expired row was deleted, not kept
            Assert.Equal(0, cached());
        }
    }
}
