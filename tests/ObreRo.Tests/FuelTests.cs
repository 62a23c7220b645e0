/*
 * Drives the app's fuel screens through scripted phone steps and checks two things: the printed
 * screens and the requests the app sent. Fuel logs a bus driver in and opens the fuel list, and
 * Form adds the whole add-fuel form ending in Submit. FromLast cuts the output at the last run of
 * a command, so each assertion sees only what followed it. Each test runs one Phone session and
 * then reads the recorded requests with RequestsUnder, to see what reached the server or that
 * nothing did.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using static ObreRo.Tests.Screens;

namespace ObreRo.Tests
{
    /// <summary>Fuel: add a record, list records by status, approve or reject.</summary>
    public class FuelTests
    {
        /// <summary>The bus driver logs in and opens the side menu's "Fuel", then does the given steps.</summary>
        static string[] Fuel(params string[] more) => BusDriver("1001", "1234", new[] { "tap Fuel" }.Concat(more).ToArray());

        /// <summary>The list's "+", the whole form (driver 2002 on BUS-101, filled on the given date) and Submit.</summary>
        static string[] Form(string date) => new[]
        {
            "tap add_fuel",
            "type Fleet No BUS-101", "tap Plate No: 12345",
            "type Employee Id 2002", "tap Emp #: 2002",
            "type Filled By fuel.ali", "tap Name: fuel.ali",
            "pick FilledDate " + date,
            "pick Fuel Type Diesel", "pick Fuel Station WOQOD Al Sadd", "pick Grade Diesel", "pick Fuel Price 2.05",
            "type Volume 50", "type Vehicle Distance 12000",
            "tap BeforePlus", "tap BeforePlus", "tap AfterPlus", "tap AfterPlus", "tap AfterPlus", "tap AfterPlus",
            "tap Before Camera", "tap After Gallery", "tap Submit",
        };

        /// <summary>All that was printed after the last run of the command (to the end, not just the next screen).</summary>
        static string FromLast(string screens, string command) => screens.Split("> " + command + "\n").Last();

        [Fact]
        public void AFilledFormIsPutAndTheRecordIsListedAsPending()
        {
            using var phone = new Phone();
            // Today's date keeps the filled time from being in the future, which the server
            // refuses. Pending is tapped after Submit so the new record's list is printed last.
            var screens = phone.Run(Fuel(Form(System.DateTime.Today.ToString("yyyy-MM-dd")).Append("tap Pending").ToArray()));
            // Everything after Submit is kept, including the list page the app returns to and the
            // Pending tab that follows.
            var submitted = FromLast(screens, "tap Submit");
            Assert.Contains("[toast] Added Successfully!", submitted);
            // The first screen after Submit must be the fuel list, so a successful submit closes
            // the form.
            Assert.StartsWith("== screen ==\npage: CustomMasterDetailPage > FuelListPage \"Fuel\"\n", submitted);
            Assert.Contains("item: Rafiq Hassan | BUS-101 | Volume: 50 | ", FromLast(screens, "tap Pending"));
            var body = JsonNode.Parse(RequestsUnder(phone, "PUT", "/fuel/add").Single()["Body"].GetValue<string>());
            // The typed and picked values arrive as numeric ids (11, 102, 301, 1, 1), not as the
            // text shown in the form.
            Assert.Equal((11, 102, 301, 1, 1), ((int)body["vehicleId"], (int)body["driverId"], (int)body["filledBy"], (int)body["stationId"], (int)body["fuelPriceId"]));
            // The gauge values come from Form's taps: two BeforePlus taps give 10 and four
            // AfterPlus taps give 20, which is a step of five per tap.
            Assert.Equal((50.0, 10, 20, "Diesel", "Diesel"), ((double)body["volume"], (int)body["beforeFillingFuelIndicator"], (int)body["afterFillingFuelIndicator"], (string)body["fuelTypeStr"], (string)body["gradeStr"]));
            // There is one upload per gauge, before then after, and each carries content from the
            // camera or gallery step.
            Assert.Equal(new[] { "BeforeFillingFuelIndicatorFile", "AfterFillingFuelIndicatorFile" }, body["fuelIndicatorUploads"].AsArray().Select(u => (string)u["fileName"]));
            Assert.All(body["fuelIndicatorUploads"].AsArray(), u => Assert.NotEmpty((string)u["fileContent"]));
        }

        [Fact]
        public void TheServersInvalidAnswerShowsItsMessageAndTheFormStays()
        {
            using var phone = new Phone();
            // A far-future filled date makes the server answer invalid, and the app shows that
            // answer's message in a confirm dialog.
            var submitted = FromLast(phone.Run(Fuel(Form("2099-01-01"))), "tap Submit");
            Assert.Contains("[confirm] INVALID: The filled time cannot be later than now.", submitted);
            // The form is still the current page and exactly one PUT was made, so the app neither
            // closes the form nor retries.
            Assert.Contains("> AddFuelPage \"Add Fuel\"\n", submitted);
            Assert.Single(RequestsUnder(phone, "PUT", "/fuel/add"));
        }

        [Fact]
        public void AnEmptyRequiredFieldSendsNothingAndSearchesWaitForFourCharacters()
        {
            using var phone = new Phone();
            // BUS has three characters and BUS-1 has five, so only the second typing may trigger a
            // vehicle search.
            var screens = phone.Run(Fuel("tap add_fuel", "type Fleet No BUS", "type Fleet No BUS-1", "tap Plate No: 12345", "tap Submit"));
            var submitted = FromLast(screens, "tap Submit");
            Assert.Contains("> AddFuelPage \"Add Fuel\"\n", submitted);
            Assert.DoesNotContain("[confirm]", submitted);
            // Submit with the other required fields empty must send no PUT at all.
            Assert.Empty(RequestsUnder(phone, "PUT", "/fuel/add"));
            // The search log holds only the five-character query, which shows that three
            // characters do not search.
            Assert.Equal(new[] { "/vehicles/search/BUS-1" }, RequestsUnder(phone, "GET", "/vehicles/search").Select(e => (string)e["Path"]));
        }

        [Fact]
        public void AFleetNumberNotPickedOrADecimalDistanceIsReportedAndNothingIsSent()
        {
            using var phone = new Phone();
            // The first Submit comes before a plate is tapped, so no vehicle id is set. After the
            // dialog is answered, the plate is picked and the distance is given a fraction.
            var screens = phone.Run(Fuel("tap add_fuel", "type Fleet No BUS-101", "type Employee Id 2002", "type Volume 50", "type Price 102.5",
                "type Vehicle Distance 12000", "tap Submit", "answer Ok", "tap Plate No: 12345", "type Vehicle Distance 12000.5", "tap Submit"));
            // The first Submit's output must name the missing vehicle id.
            Assert.Contains("[confirm] ERROR: Vehicle Id is missing.", After(screens, "tap Submit"));
            // 12000.5 is not a whole number, so the second Submit fails the number check before
            // any request is made.
            Assert.Contains("[confirm] ERROR: Volume and price must be numbers, and fuel economy and distance whole numbers.", FromLast(screens, "tap Submit"));
            Assert.Empty(RequestsUnder(phone, "PUT", "/fuel/add"));
        }

        [Fact]
        public void GaugesStepByFiveWithinZeroToHundred()
        {
            using var phone = new Phone();
            // BeforeMinus at zero checks the floor and one BeforePlus then shows the step. Without
            // a cap, 21 AfterPlus taps from 0 would reach 105, so seeing 100 proves the ceiling;
            // one AfterMinus then gives 95.
            var screens = phone.Run(Fuel(new[] { "tap add_fuel", "tap BeforeMinus", "tap BeforePlus" }.Concat(Enumerable.Repeat("tap AfterPlus", 21)).Append("tap AfterMinus").ToArray()));
            Assert.Contains("label: Before: 0\n", FromLast(screens, "tap BeforeMinus"));
            Assert.Contains("label: Before: 5\n", FromLast(screens, "tap BeforePlus"));
            // Takes the output before AfterMinus and, within it, the part after the last
            // AfterPlus, which is the gauge after all 21 increments.
            Assert.Contains("label: After: 100\n", screens.Split("> tap AfterMinus\n")[0].Split("> tap AfterPlus\n").Last());
            Assert.Contains("label: After: 95\n", FromLast(screens, "tap AfterMinus"));
        }

        [Fact]
        public void TheMenusFuelListsApprovedRecordsAndTheTabsTheOthers()
        {
            using var phone = new Phone();
            // Opening Fuel from the menu shows the approved records; the Rejected and Pending tabs
            // then each load their own list.
            var screens = phone.Run(Fuel("tap Rejected", "tap Pending"));
            Assert.Contains("item: Ahmed Khalil | BUS-101 | Volume: 120.5 | | | Price: 247.03 | Approved | image Clock | Filled Time: ", FromLast(screens, "tap Fuel"));
            Assert.Contains("item: Ahmed Khalil | BUS-101 | Volume: 40 | | | Price: 82 | Rejected | image Clock | Filled Time: ", FromLast(screens, "tap Rejected"));
            Assert.Contains("item: Rafiq Hassan | BUS-102 | Volume: 95 | | | Price: 194.75 | button [Check] | button [Cross] | image Clock | Filled Time: ", FromLast(screens, "tap Pending"));
            // Each list has a status number in its path: 1 for approved from the menu, 2 for the
            // Rejected tab and 3 for the Pending tab, requested in the order the screens were
            // opened.
            Assert.Equal(new[] { "/fuel/records/1", "/fuel/records/2", "/fuel/records/3" }, RequestsUnder(phone, "GET", "/fuel/records").Select(e => (string)e["Path"]));
        }

        /// <summary>
        /// Check sends approve=1 and the record then shows on the Approved tab; Cross sends 2 and
        /// the record shows on Rejected.
        /// </summary>
        [Theory]
        [InlineData("Check", "1", "Approved")]
        [InlineData("Cross", "2", "Rejected")]
        public void APendingRecordIsApprovedOrRejectedAndTheListReloads(string button, string approve, string tab)
        {
            using var phone = new Phone();
            var screens = phone.Run(Fuel("tap Pending", "tap " + button, "tap " + tab));
            // The single pending record leaves the list after the action, so the reload shows the
            // empty label.
            Assert.Contains("label: No data available", FromLast(screens, "tap " + button));
            Assert.Contains("item: Rafiq Hassan | BUS-102 | Volume: 95 | | | Price: 194.75 | " + tab + " |", FromLast(screens, "tap " + tab));
            var put = RequestsUnder(phone, "PUT", "/fuel/approve").Single();
            // Record 3 is the pending one. It is addressed in the path, with the decision in the
            // query.
            Assert.Equal(("/fuel/approve/3", "?approve=" + approve), ((string)put["Path"], (string)put["Query"]));
            // The lists are requested in this order: the menu's approved list, the Pending tab,
            // the reload after the action, and the outcome's tab. The outcome tab's status number
            // equals the approve value.
            Assert.Equal(new[] { "/fuel/records/1", "/fuel/records/3", "/fuel/records/3", "/fuel/records/" + approve }, RequestsUnder(phone, "GET", "/fuel/records").Select(e => (string)e["Path"]));
        }
    }
}
