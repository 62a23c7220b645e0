/*
 * Each test runs a bus driver's session on a disposable Phone, takes the screen text after the
 * last tap, and checks the page shown and the server's request log. Auth parses that log as a JSON
 * array of requests and collects the Authorization header of each one, selected by path.
 * FetchedWithTheDriversToken builds on Auth to tie a web page's single fetch to the token the
 * app's other requests carried.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using static ObreRo.Tests.Screens;

namespace ObreRo.Tests
{
    /// <summary>The web pages (forms, DWAC survey, aid reconciliation) and the camera check.</summary>
    public class WebPageTests
    {
        /// <summary>The Authorization headers the server got for a path (or, with others, for every other path).</summary>
        static string[] Auth(Phone phone, string path, bool others = false) => JsonNode.Parse(phone.ServerLog()).AsArray()
            .Where(r => ((string)r["Path"] == path) != others).Select(r => (string)r["Headers"]?["Authorization"]).ToArray();

        /// <summary>The page was fetched once, with the bearer token the app's API calls carry.</summary>
        static void FetchedWithTheDriversToken(Phone phone, string path)
        {
            // With others false, only log records whose Path equals path are kept, so the array
            // has one entry per fetch of this page, null where no Authorization header was sent.
            var page = Auth(phone, path);
            Assert.Single(page);
            // The token must be exactly 32 lowercase hex digits after "Bearer ".
            Assert.Matches("^Bearer [0-9a-f]{32}$", page[0]);
            // The same header value must appear on at least one request to another path, so the
            // page used the app's API token.
            Assert.Contains(page[0], Auth(phone, path, others: true));
        }

        [Fact]
        public void FormsMenuShowsTheSurveyPageFetchedWithTheDriversTokenAndHidesTheProgressBar()
        {
            using var phone = new Phone();
            var screen = AfterLast(phone.Run(BusDriver("1001", "1234", "tap Forms")), "tap Forms");
            Assert.Contains("page: CustomMasterDetailPage > SurveyPage", screen);
            Assert.Contains("web: Driver Survey Signed in as Ahmed Khalil.", screen);
            // No "progress:" line means the progress bar is gone once the page has loaded.
            Assert.DoesNotContain("progress:", screen);
            FetchedWithTheDriversToken(phone, "/surveyresponse/createResponse");
        }

        [Fact]
        public void DwacButtonOfADutyShowsTheDwacSurvey()
        {
            using var phone = new Phone();
            var screen = AfterLast(phone.Run(BusDriver("2002", "2345", "tap DWAC")), "tap DWAC");
            Assert.Contains("> SurveyPage", screen);
            Assert.Contains("web: DWAC Survey Signed in as Rafiq Hassan.", screen);
            Assert.DoesNotContain("progress:", screen);
            FetchedWithTheDriversToken(phone, "/surveyResponse/AddByType/2");
        }

        [Fact]
        public void ReconciliationMenuShowsTheAidReport()
        {
            using var phone = new Phone();
            var screen = AfterLast(phone.Run(BusDriver("1001", "1234", "tap Reconciliation")), "tap Reconciliation");
            Assert.Contains("page: CustomMasterDetailPage > AidReconciliationPage", screen);
            Assert.Contains("web: Aid Reconciliation Signed in as Ahmed Khalil.", screen);
            Assert.DoesNotContain("progress:", screen);
            FetchedWithTheDriversToken(phone, "/attendance/report");
        }

        [Fact]
        public void DwacWithTheCameraDeniedAlertsAndStaysOnTheDuties()
        {
            using var phone = new Phone();
            // The camera denial is listed before the tap, so permission is already refused when
            // DWAC is tapped.
            var screen = AfterLast(phone.Run(BusDriver("2002", "2345", "deny Camera", "tap DWAC")), "tap DWAC");
            Assert.Contains("[alert] Permission Denied: Camera permission is required to proceed.", screen);
            Assert.Contains("> DutiesSummaryPage", screen);
            // An empty result means the DWAC survey page was never requested.
            Assert.Empty(Auth(phone, "/surveyResponse/AddByType/2"));
        }
    }
}
