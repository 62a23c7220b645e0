using System.Linq;
using Xunit;
using static ObreRo.Tests.Screens;

namespace ObreRo.Tests
{
    /// <summary>Leave. Its only opener is the taxi menu, and the taxi login stores no bus token, so the
    /// leave calls reach the bus backend without one: what runs is the menu, the page, the form and its checks.</summary>
    public class LeaveTests
    {
        /// <summary>The taxi driver logs in; the app, started again, opens on the taxi home with the menu.</summary>
        static Phone TaxiDriver()
        {
            var phone = new Phone();
            phone.Run(LoginAs("Taxi driver", "5001", "5678", "wait 2000"));
            return phone;
        }

        [Fact]
        public void TheMenusLeaveItemOpensThePlannerWhoseCallsCarryNoBusToken()
        {
            using var phone = TaxiDriver();
            var screens = phone.Run("tap Leave", "pick SegmentSelection My leaves");
            var planner = After(screens, "tap Leave");
            Assert.Contains("page: MasterDetailPage > LeaveManagmentPage\nsegments: [Leave Planner] | My leaves\n"
                + "label: Balance\nlabel: Used\nlabel: Available\nlabel: Allowance\nlabel: No leaves data found\n", planner);
            Assert.Contains("button: Book time off", planner);
            Assert.Contains("segments: Leave Planner | [My leaves]\nlabel: you have no leaves record yet\n", After(screens, "pick SegmentSelection My leaves"));
            foreach (var call in Requests(phone, "GET", "/api/leave/getleavebalance").Concat(Requests(phone, "GET", "/api/leave/getleavedetails")))
            {
                Assert.Equal("Bearer", ((string)call["Headers"]["Authorization"]).Trim()); // no "token" in SecureStorage
                Assert.Equal(401, (int)call["Status"]);
            }
            Assert.Equal(2, Requests(phone, "GET", "/api/leave/getleavebalance").Length + Requests(phone, "GET", "/api/leave/getleavedetails").Length);
        }

        [Fact]
        public void BookTimeOffAsksOnceForEachMissingChoiceAndSendsNothing()
        {
            using var phone = TaxiDriver();
            // the list's "Book time off" opens the form; the form's own "Book time off" sends it
            var screens = phone.Run("tap Leave", "tap Book time off", "tap Book time off",
                "answer Ok", "pick Leave type Sick", "tap Book time off", "answer Ok", "pick Duration 2", "tap Book time off", "answer Ok");
            var form = After(screens, "tap Book time off");
            Assert.Contains("page: MasterDetailPage > LeaveManagmentPage > AddNewLeavePage\n", form);
            Assert.Contains("picker: [Leave type]\n", form);
            var messages = new[] { "Please select the type", "Please select duration", "Please select start date" };
            for (var i = 0; i < 3; i++)
                Assert.Single(After(screens, "tap Book time off", i + 2).Split('\n'), l => l.StartsWith("[confirm] ") && l.Contains(messages[i]));
            Assert.Empty(Requests(phone, "POST", "/Api/Leave/AddLeave"));
        }
    }
}
