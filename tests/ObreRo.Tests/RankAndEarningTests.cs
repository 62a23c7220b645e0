/*
 * Logs in as the taxi driver and checks the rank demand map and list, navigation to a rank through
 * the maps launcher, how the device locale affects the formats sent and launched, and the monthly
 * earnings with their weekly graph. Each test reads s[i], the screen after its i-th command, and
 * the server's log of /ranks, /shifts and /analytics calls for the queries and headers the app
 * sent.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static ObreRo.Tests.Screens;

namespace ObreRo.Tests
{
    /// <summary>Taxi ranks (map, list, navigation) and earnings.</summary>
    public class RankAndEarningTests
    {
        /// <summary>
        /// Parses a printed amount or coordinate whatever the test machine's culture by dropping
        /// thousands commas, e.g. "1,234.50" gives 1234.5.
        /// </summary>
        static double Num(string s) => double.Parse(s.Replace(",", ""), CultureInfo.InvariantCulture);

        [Fact]
        public void ThePinFillsTheCardAndRefreshReloadsWithoutDoublingThePins()
        {
            using var phone = new Phone();
            // Taxi drops the output before the login tap, so s[0] follows Log in and s[1] follows
            // the first given command.
            var s = Taxi(phone, "tap Rank Demand", "tap 12", "tap icon_refresh");
            Assert.Contains("map: at 25.287344, 51.531932 | 4 pins\npin: 11\npin: 12\npin: 13\npin: 14\n", s[1]);
            Assert.Contains("label: Rank Name\nlabel: City Center Rank\nlabel: Vehicles in Rank\nlabel: 9\nlabel: Total Trips (1h)\nlabel: 12\n", s[2]);
            // After the refresh there are still four pins, not eight, and the tapped rank's card
            // stays filled.
            Assert.Contains("| 4 pins\npin: 11\npin: 12\npin: 13\npin: 14\nlabel: Rank Name\nlabel: City Center Rank\n", s[3]);
            Assert.Matches(@"map: at 25\.32\d*, 51\.53\d* \|", s[3]); // moved to the chosen rank
            var ranks = Calls(phone, "GET", "/ranks");
            // Two /ranks calls, for opening and for the refresh, so tapping a pin loads nothing.
            Assert.Equal(2, ranks.Length);
            Assert.All(ranks, r => Assert.StartsWith("?entryDateTime=", r.GetProperty("Query").GetString()));
            Assert.All(ranks, r => Assert.False(string.IsNullOrEmpty(r.GetProperty("Headers").GetProperty("Session-ID").GetString())));
        }

        [Fact]
        public void TheRankListSelectsTheTappedRankAndMapViewGoesBack()
        {
            using var phone = new Phone();
            var s = Taxi(phone, "tap Rank Demand", "tap List View", "tap Souq Waqif Rank", "tap Map View");
            Assert.Contains("RankLocationMapPage \"Rank Demand\" > RankListPage \"Rank Demand\"\n", s[2]);
            Assert.Contains("item: Rank Name | Airport Arrivals Rank | Vehicles in Rank | 22 | Total Trips (1h) | 25\n", s[2]);
            Assert.DoesNotContain("Navigate to location", s[2]);
            // The tapped row gains the compass image and the navigation action, while the row
            // after it stays plain.
            Assert.Contains("item: Rank Name | Souq Waqif Rank | Vehicles in Rank | 4 | Total Trips (1h) | 7 | image compass_icon | Navigate to location\n"
                + "item: Rank Name | City Center Rank | Vehicles in Rank | 9 | Total Trips (1h) | 12\n", s[3]);
            Assert.Contains("page: MasterDetailPage > RankLocationMapPage \"Rank Demand\"\n", s[4]);
        }

        [Fact]
        public void NavigateToLocationOpensMapsAtTheRanksCentre()
        {
            using var phone = new Phone();
            var s = Taxi(phone, "tap Rank Demand", "tap 13", "tap Navigate to location", "tap List View", "tap Katara Rank", "tap Navigate to location");
            // The groups capture the two numbers of the launched geo query, checked as ranges so
            // trailing digits don't matter.
            var onMap = Regex.Match(s[3], @"\[launcher\] geo:0,0\?q=([\d.]+),([\d.]+)");
            Assert.True(onMap.Success, s[3]);
            Assert.InRange(Num(onMap.Groups[1].Value), 25.2732, 25.2733);
            Assert.InRange(Num(onMap.Groups[2].Value), 51.6079, 51.6081);
            Assert.Matches(@"\[launcher\] geo:0,0\?q=25\.36\d*,51\.52\d*", s[6]);
        }

        [Fact]
        public void OnARomanianPhoneDatesAndCoordinatesKeepTheServersAndMapsForm()
        {
            // Only the device process gets the Romanian locale; the test process keeps its own
            // culture.
            using var phone = new Phone { Locale = "ro_RO.UTF-8" };
            var s = Taxi(phone, "tap Rank Demand", "tap 13", "tap Navigate to location", "tap List View", "tap Shift Details");
            Assert.Matches(@"\[launcher\] geo:0,0\?q=25\.27\d*,51\.60\d*", s[3]);
            var when = @"\d\d/\d\d/\d{4} \d\d:\d\d:\d\d";
            var ranks = Calls(phone, "GET", "/ranks");
            Assert.Equal(2, ranks.Length);
            // Anchored at both ends, so the unescaped query is only the entry time in the fixed
            // two-digit, four-digit form.
            Assert.All(ranks, c => Assert.Matches("^\\?entryDateTime=" + when + "$", Query(c)));
            Assert.Matches("^\\?startDate=" + when + "&endDate=" + when + "$", Query(Calls(phone, "GET", "/shifts").Last()));
        }

        [Fact]
        public void EarningsOfTheMonthSplitIntoWeeksEachWithItsRangeTotalAndDailyBars()
        {
            using var phone = new Phone();
            var s = Taxi(phone, "tap Earnings", "tap Filter", "answer This Month", "tap Week's Earning");
            Assert.Contains("page: MasterDetailPage > EarningPage \"Earnings\"\n", s[1]);
            Assert.Contains("[sheet] Show Earning for {This Week | This Month | This Year | Cancel}", s[2]);
            var today = DateTime.Today;
            var first = new DateTime(today.Year, today.Month, 1);
            // The last day comes from the first of the next month minus one day, so a 30-day month
            // shows day 01 to day 30.
            Assert.Contains($"label: {first:dd MMM yyyy} - {first.AddMonths(1).AddDays(-1):dd MMM yyyy}\n", s[3]);
            Assert.Contains("EarningPage \"Earnings\" > EarningGraphPage \"Earnings\"\n", s[4]);
            // The graph header starts on the weekday of the month's 1st, one invariant initial per
            // day for seven days.
            var initials = string.Join(" | ", Enumerable.Range(0, 7).Select(i => first.AddDays(i).ToString("ddd", CultureInfo.InvariantCulture)[0]));
            Assert.Contains("label: Week's Earning\nitem: " + initials + "\n", s[4]);
            var weeks = Regex.Matches(s[4], @"item: (\d\d \w+) - (\d\d \w+) \| ([\d,.]+) \| chart (.*)\n");
            // One row per started week: on the 15th, (15+6)/7 = 3 rows, for days 1-7, 8-14 and 15.
            Assert.Equal((today.Day + 6) / 7, weeks.Count);
            for (var w = 0; w < weeks.Count; w++)
            {
                var from = first.AddDays(7 * w);
                // The last week is cut at today, so on the 15th the third row runs from 15 to 15.
                var to = from.AddDays(6) > today ? today : from.AddDays(6);
                Assert.Equal($"{from:dd MMM}", weeks[w].Groups[1].Value);
                Assert.Equal($"{to:dd MMM}", weeks[w].Groups[2].Value);
                var bars = weeks[w].Groups[4].Value.Split(", ").Select(b => b.Split('=')).ToArray();
                Assert.Equal(Enumerable.Range(from.Day, to.Day - from.Day + 1).Select(d => d.ToString()), bars.Select(b => b[0]));
                // The row's total must equal the sum of its day=amount bars to two decimal places.
                Assert.Equal(Num(weeks[w].Groups[3].Value), bars.Sum(b => Num(b[1])), 2);
            }
            var asked = Calls(phone, "GET", "/analytics").Select(Query).ToArray();
            Assert.Equal(3, asked.Length); // this week, this month, and the graph of this month
            // The month call starts on the 1st at midnight, written month first.
            Assert.StartsWith($"?startDate={first:MM}/01/{first:yyyy} 00:00:00&endDate=", asked[1]);
            Assert.Equal(asked[1], asked[2]);
        }
    }
}
