/*
 * Checks the Messages tabs and the SOS tile by running scripted phone sessions and inspecting both
 * the printed screens and the logged requests. Running the same Phone again acts as the app's next
 * start, and several tests use this to see what persisted. The request-type tests cover loading,
 * pull-to-refresh and sending with the device location. The inbox tests cover grouping by sender,
 * messages kept across starts and unread counts. The SOS test starts its own server process, polls
 * it until it answers, and then checks the tile's three chained posts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;
using static ObreRo.Tests.Screens;

namespace ObreRo.Tests
{
    /// <summary>Messages (request types, requests, inbox, conversations) and the SOS tile.</summary>
    public class MessagesTests
    {
        [Fact]
        public void TheReportTabListsTheRequestTypesAndAPullReloadsThem()
        {
            using var phone = new Phone();
            var screens = phone.Run(BusDriver("1001", "1234", "tap Messages", "refresh"));
            // This is the Report tab as first shown, before the pull.
            var report = After(screens, "tap Messages");
            Assert.Contains("page: CustomMasterDetailPage > TabbedPage1 \"Messages\" > ContentPage \"Report\"", report);
            Assert.Contains("item: image sos_ico | SOS | Emergency: call for help now", report);
            Assert.Contains("item: image late_ico | Running Late | Tell control you are delayed", report);
            Assert.Contains("item: image fuel_ico | Fuel Request | The vehicle needs fuel", After(screens, "refresh"));
            // the page's two view models load once each on opening; the pull loads again
            Assert.Equal(3, RequestsUnder(phone, "GET", "/driverrequests/getRequestTypes").Length);
        }

        [Fact]
        public void ATappedTypeIsSentAtOnceWithTheLocationAndItsHistoryIsKept()
        {
            using var phone = new Phone();
            // location sets the device position before the tap, so the request carries 25.31,
            // 51.52.
            var screens = phone.Run(BusDriver("1001", "1234", "location 25.31 51.52", "tap Messages", "tap Fuel Request"));
            var sent = After(screens, "tap Fuel Request");
            Assert.Contains("page: CustomMasterDetailPage > TabbedPage1 \"Messages\" > RequestTypeMessages \"Fuel Request\"", sent);
            Assert.Contains("[toast] Fuel Request request sent to the control room.", sent);
            // A history row shows the type, a send time, the confirmation text and a second time,
            // both times in 12-hour form.
            Assert.Matches(@"item: Fuel Request \| [^|]+ (AM|PM) \| Fuel Request request sent to the control room\. \| [^|]+ (AM|PM)\n", sent);
            var post = RequestsUnder(phone, "POST", "/driverrequests/sendRequest").Single();
            var body = JsonNode.Parse((string)post["Body"]);
            // The tapped type's id (3) is the RequestId. The coordinates are compared to three
            // decimals to absorb float rounding.
            Assert.Equal(3, (int)body["RequestId"]);
            Assert.Equal(25.31, (double)body["Lat"], 3);
            Assert.Equal(51.52, (double)body["Lon"], 3);
            // The request carries a bearer token obtained at login.
            Assert.StartsWith("Bearer ", (string)post["Headers"]["Authorization"]);

            // next time (the app started again): the first request is still listed above the new one
            var again = After(phone.Run("tap Messages", "tap Fuel Request"), "tap Fuel Request");
            // Splitting on the row prefix gives one more piece than there are rows, so 3 pieces
            // minus 1 means two rows: the stored one and the new one.
            Assert.Equal(2, again.Split("item: Fuel Request | ").Length - 1);
        }

        [Fact]
        public void TheInboxListsOneRowPerSenderAndKeepsStoredMessagesAfterTheNextSync()
        {
            using var phone = new Phone();
            var inbox = After(phone.Run(BusDriver("1001", "1234", "tap Messages", "tap Inbox")), "tap Inbox");
            // One row per sender shows a count of 2, the latest text, and a time formatted as day,
            // short month, year, hours:minutes and AM or PM.
            Assert.Matches(@"item: image avatar_2 \| Fleet Control \| 2 \| Expect delays on Al Corniche Street near the Sheraton roundabout\. \| \d\d \w{3} \d{4} \d\d:\d\d (AM|PM)\n", inbox);
            Assert.Contains("item: image avatar_2 | Transport Supervisor | 2 | Remember to mark attendance at every stop. | ", inbox);

            // the next start syncs from today only; yesterday's messages come from the phone's store
            var next = After(phone.Run("tap Messages", "tap Inbox"), "tap Inbox");
            Assert.Contains("| Fleet Control | 2 | Expect delays on Al Corniche Street near the Sheraton roundabout. | ", next);
            Assert.Contains("| Transport Supervisor | 2 | Remember to mark attendance at every stop. | ", next);
            // Every sync path ends in a date-time. On the second run, today at 00:00:00 must be
            // among them, yet both senders' rows still show.
            var syncs = RequestsUnder(phone, "GET", "/notification/getmeternotifications/").Select(e => (string)e["Path"]).ToList();
            Assert.Contains("/notification/getmeternotifications/" + DateTime.Today.ToString("yyyy-MM-dd") + " 00:00:00", syncs);
        }

        [Fact]
        public void ASendersConversationIsNewestFirstAndReadingItClearsTheUnreadCount()
        {
            using var phone = new Phone();
            // back returns to the inbox, and wait 1500 gives the list time to update before the
            // output is read.
            var screens = phone.Run(BusDriver("1001", "1234", "tap Messages", "tap Inbox", "tap Fleet Control", "back", "wait 1500"));
            var talk = After(screens, "tap Fleet Control");
            Assert.Contains("page: CustomMasterDetailPage > TabbedPage1 \"Messages\" > InboxMessagePage \"Fleet Control\"", talk);
            var newer = talk.IndexOf("item: Expect delays on Al Corniche Street near the Sheraton roundabout. | Dratabex Support Team | ");
            var older = talk.IndexOf("item: From Sunday the R1-AM run starts at Al Sadd Street at 06:30. | Dratabex Support Team | ");
            // Comparing indexes proves the order: the newer message must be present and above the
            // older one.
            Assert.True(newer >= 0 && older > newer, talk);
            // The conversation holds only this sender's messages.
            Assert.DoesNotContain("Transport Supervisor", talk);
            var back = After(screens, "wait 1500");
            // After reading, this sender's row goes straight from the name to the text with no
            // count between them, while the other sender still shows 2.
            Assert.Contains("item: image avatar_2 | Fleet Control | Expect delays on Al Corniche Street", back);
            Assert.Contains("item: image avatar_2 | Transport Supervisor | 2 | ", back);
        }

        /// <summary>The only test on the SOS service's fixed port 7176: its own stand-in server listens there too.</summary>
        [Fact]
        public void TheSosTilePostsHeaderLineAndStatusWithTheLocationAndClosesItsLoading()
        {
            using var phone = new Phone();
            // Port 0 lets the OS pick a free port. It is released at once so the server process
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Going five folders up from the test's output folder reaches the folder the server's
            // build path is resolved from.
            var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
            // The process serves the API on the free port and the SOS service on 7176, and its
            // output is redirected away from the test's.
            using var sos = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(root, "stubs/Server/bin/Debug/net10.0/Server.dll") + " --urls " + url + " --sos-urls http://127.0.0.1:7176")
            { RedirectStandardOutput = true, RedirectStandardError = true });
            try
            {
                using var http = new HttpClient();
                // Polls the log endpoint up to 100 times, 100 ms apart (about ten seconds). It
                // stops at the first answer or when the process exits.
                for (var i = 0; i < 100 && !sos.HasExited; i++)
                {
                    try { http.GetStringAsync(url + "/_stand-in/log").Wait(); break; }
                    catch (AggregateException) { Thread.Sleep(100); }
                }
                // An early exit means the server could not start, and the fixed port being in use
                // is the expected reason.
                Assert.False(sos.HasExited, "port 7176 is taken");

                var tapped = After(phone.Run(BusDriver("1001", "1234", "location 25.31 51.52", "tap SOS", "wait 1000")), "wait 1000");
                // No line may be a bare loading marker, so the tile's loading indicator must have
                // closed after the posts.
                Assert.DoesNotContain(tapped.Split('\n'), l => l.TrimEnd() == "[loading]");
                var posts = JsonNode.Parse(http.GetStringAsync(url + "/_stand-in/log").Result).AsArray()
                    .Where(e => (string)e["Host"] == "127.0.0.1:7176").ToList();
                // The posts go header, then line, then status, and each was answered with 200.
                Assert.Equal(new[] { "OnlineSubmit_PostHeader", "OnlineSubmit_PostLine", "OnlineSubmit_PostStatus" },
                    posts.Select(e => ((string)e["Path"]).Split('/').Last()));
                Assert.All(posts, e => Assert.Equal(200, (int)e["Status"]));
                var input = posts.Select(e => JsonNode.Parse((string)e["Body"])["InputParams"]).ToList();
                Assert.Equal("1001", (string)input[0]["DriverPin"]);
                Assert.Equal("SOS", (string)input[0]["JobId"]);
                Assert.Equal(25.31, (double)input[0]["Latitude"], 3);
                Assert.Equal(51.52, (double)input[0]["Longitude"], 3);
                // The line reuses the header's ObsId, and the status takes its query number from
                // the line, which ties the three posts together.
                Assert.Equal((string)input[0]["ObsId"], (string)input[1]["ObsId"]);
                Assert.Equal("SOS", (string)input[1]["ManOrderNoIn"]);
                Assert.Equal((string)input[1]["HhtQueryNo"], (string)input[2]["HhtQueryNoIn"]); // the line's HhtQueryNoOut
                Assert.Equal(51.52, (double)input[2]["Longitude"], 3);

                // With the service gone, the logged-in driver is told the SOS was not sent.
                sos.Kill(true);
                // Waiting for the exit makes sure the service is gone before the tile is tapped
                // again.
                sos.WaitForExit();
                // AfterLast isolates the second tap's output, where the failure toast must appear.
                Assert.Contains("[toast] Unable to send the SOS. Please try again", AfterLast(phone.Run("tap SOS", "wait 1000"), "tap SOS"));
            }
            finally { sos.Kill(true); }
        }
    }
}
