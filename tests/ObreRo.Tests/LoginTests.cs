/*
 * Drives the app through whole device runs and checks both the screens it printed and the requests
 * the server logged: logging in as each role, wrong and empty credentials, the password eye,
 * starting again, logging out, session expiry and the push token. Each test makes its own Phone,
 * so the server and data folder start fresh. Calling Run again on the same Phone starts the device
 * anew over the same data folder, which is how restarts are tested. Screens are read either from
 * the last one printed or by splitting the output on the echoed commands.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;
using static ObreRo.Tests.Screens;

namespace ObreRo.Tests
{
    /// <summary>Logging in and out, starting again, session expiry and the push token.</summary>
    public class LoginTests
    {
        /// <summary>
        /// Expression-bodied, so every use builds a new command array for driver 1001 with PIN
        /// 1234, which tests then concatenate further commands onto.
        /// </summary>
        static string[] BusLogin => BusDriver("1001", "1234");

        /// <summary>The screen printed after the last command.</summary>
        static string Last(string screens) => screens.Substring(screens.LastIndexOf("== screen =="));

        /// <summary>The server's requests to a path (any method), as JSON objects.</summary>
        static JsonElement[] RequestsTo(Phone phone, string path) =>
            JsonDocument.Parse(phone.ServerLog()).RootElement.EnumerateArray().Where(r => r.GetProperty("Path").GetString() == path).ToArray();

        [Fact]
        public void BusDriverLogsIntoTheShellAndNoLoadingDialogStaysOpen()
        {
            using var phone = new Phone();
            var screen = Last(phone.Run(BusLogin));
            Assert.Contains("page: CustomMasterDetailPage > MyTabbedPage \" \" > DashboardPageView \"Home\"", screen);
            Assert.Contains("tabs: [Home] | Duties | Search", screen);
            Assert.Contains("label: Ahmed Khalil", screen);
            Assert.Contains("[toast] Successfully Logged in", screen);
            Assert.DoesNotContain("[loading]", screen);
            // Assert.Single fails on zero or several login requests and returns the one found,
            // whose body must name the driver login type.
            var login = Assert.Single(RequestsTo(phone, "/user/login"));
            Assert.Contains("\"LoginType\":\"Driver\"", login.GetProperty("Body").GetString());
            // Only the word is searched in the storage file's text; the logout and expiry tests
            // check that it is gone again.
            Assert.Contains("token", File.ReadAllText(Path.Combine(phone.DataFolder, "securestorage.json")));
        }

        /// <summary>
        /// Driver 2002 gets a different home page and only two tabs, so the shell differs between
        /// bus driver accounts.
        /// </summary>
        [Fact]
        public void ADutiesDriverGetsTheDutiesSummaryAndDutiesTabs()
        {
            using var phone = new Phone();
            var screen = Last(phone.Run(BusDriver("2002", "2345")));
            Assert.Contains("> DutiesSummaryPage \"Home\"", screen);
            // Carriage returns are removed so the newline matches on any platform; the newline
            // right after Duties rules out a third tab.
            Assert.Contains("tabs: [Home] | Duties\n", screen.Replace("\r", ""));
        }

        [Fact]
        public void AWrongPasswordKeepsTheLoginPageAndEmptyFieldsSendNothing()
        {
            using var phone = new Phone();
            // After the wrong password the error is dismissed, then Log in is tapped with the
            // password retyped as nothing, and again with the Login ID retyped as nothing and the
            // right password.
            var screens = phone.Run(BusDriver("1001", "9999").Concat(new[]
                { "answer Ok", "type Password ", "tap Log in", "type Login ID ", "type Password 1234", "tap Log in" }).ToArray());
            // parts[0] runs up to the dismissal of the error dialog; parts[1] holds both
            // empty-field attempts.
            var parts = screens.Split("> answer Ok");
            Assert.Contains("[confirm] ERROR: Invalid Login Id or Password.", Last(parts[0]));
            Assert.Contains("page: LoginSelectionPage >> DriverLoginPage", Last(parts[0]));
            Assert.DoesNotContain("[loading]", Last(parts[0]));
            // The PIN toast is searched in all of parts[1], because the later Login ID attempt
            // prints the last screen.
            Assert.Contains("[toast] Invalid Driver Pin", parts[1]);
            Assert.Contains("[toast] Invalid Driver ID", Last(parts[1]));
            Assert.Contains("page: LoginSelectionPage >> DriverLoginPage", Last(parts[1]));
            // A single login request, with status 401, shows that neither empty-field attempt
            // reached the server.
            Assert.Equal(401, Assert.Single(RequestsTo(phone, "/user/login")).GetProperty("Status").GetInt32());
            var taxi = Last(phone.Run(LoginAs("Taxi driver", "5001", "0000")));
            Assert.Contains("[confirm] Login failed: Invalid Driver ID or Password.", taxi);
            Assert.Contains("page: LoginSelectionPage >> DriverLoginPage", taxi);
        }

        [Fact]
        public void TheEyeButtonShowsTheTypedPasswordAndHidesItAgain()
        {
            using var phone = new Phone();
            var screens = phone.Run("tap Bus driver", "type Password 1234", "tap showPasswordButton", "tap showPasswordButton");
            Assert.Contains("entry: 1234", After(screens, "tap showPasswordButton"));
            // nth 2 picks the screen after the second tap, which must be masked again as four
            // asterisks.
            Assert.Contains("entry: ****", After(screens, "tap showPasswordButton", 2));
        }

        [Fact]
        public void ASupervisorGetsTheDashboardTabOnly()
        {
            using var phone = new Phone();
            var screen = Last(phone.Run(LoginAs("Supervisor", "3003", "3456")));
            // The newline straight after Home means no other tab follows it.
            Assert.Contains("tabs: [Home]\n", screen.Replace("\r", ""));
            Assert.Contains("label: Mariam Saleh", screen);
            Assert.DoesNotContain("[loading]", screen);
            Assert.Contains("\"LoginType\":\"Supervisor\"", Assert.Single(RequestsTo(phone, "/user/login")).GetProperty("Body").GetString());
        }

        [Fact]
        public void ATaxiDriverGetsTheTaxiMenuOverTheDashboard()
        {
            using var phone = new Phone();
            var screen = Last(phone.Run(LoginAs("Taxi driver", "5001", "5678")));
            Assert.StartsWith("== screen ==\npage: MasterDetailPage > DriverDashboardPage \"Home\"\n", screen.Replace("\r", ""));
            // Labels are checked only from the menu block on, so matches on the dashboard above it
            // don't count.
            var menu = screen.Substring(screen.IndexOf("menu:"));
            foreach (var item in new[] { "5001", "Yousef Nasser", "+97455055001", "Home", "Shift Details", "Earnings", "Rank Demand", "Logout" })
                Assert.Contains("label: " + item + "\n", menu.Replace("\r", ""));
            // The taxi login goes to /login, not to the bus /user/login.
            Assert.Single(RequestsTo(phone, "/login"));
        }

        [Theory]
        [InlineData("Bus driver", "1001", "1234", "page: CustomMasterDetailPage > MyTabbedPage")]
        [InlineData("Taxi driver", "5001", "5678", "page: MasterDetailPage > DriverDashboardPage")]
        public void StartingAgainOpensTheShellOfTheContextThatLoggedIn(string role, string id, string password, string shell)
        {
            using var phone = new Phone();
            phone.Run(LoginAs(role, id, password));
            // A second Run starts a new device process over the same data folder, so the shell
            // must come from what the login stored.
            var screen = phone.Run("screen");
            // The whole output is checked, not just the last screen, so the role choice may not
            // appear even briefly.
            Assert.DoesNotContain("LoginSelectionPage", screen);
            Assert.Contains(shell, Last(screen));
            Assert.DoesNotContain("[loading]", Last(screen));
        }

        [Fact]
        public void BusLogoutAsksFirstAndClearsTheSession()
        {
            using var phone = new Phone();
            var screens = phone.Run(BusLogin.Concat(new[] { "tap Logout", "answer Cancel", "tap Logout", "answer Logout" }).ToArray());
            // The output splits into three: up to the Cancel answer, between Cancel and the Logout
            // answer, and after logging out.
            var parts = screens.Split("> answer ");
            Assert.Contains("[confirm] Confirmation: Are you sure you want to logout? {Logout | Cancel}", Last(parts[0]));
            var afterCancel = parts[1].Split("> tap Logout")[0];
            Assert.Contains("DashboardPageView", afterCancel);
            Assert.DoesNotContain("[confirm]", afterCancel);
            Assert.StartsWith("== screen ==\npage: LoginSelectionPage\n", Last(parts[2]).Replace("\r", ""));
            // The stored token must be gone, and the next start, by the following Run, must open
            // the role choice too.
            Assert.DoesNotContain("token", File.ReadAllText(Path.Combine(phone.DataFolder, "securestorage.json")));
            Assert.Contains("page: LoginSelectionPage\n", phone.Run("screen").Replace("\r", ""));
        }

        [Fact]
        public void WithAShiftRunningLogoutIsRefused()
        {
            using var phone = new Phone();
            var screen = Last(phone.Run(BusLogin.Concat(new[] { "tap Start Shift", "wait 3000", "tap Logout" }).ToArray()));
            Assert.Contains("[toast] Please end the on going shift first", screen);
            // No confirm dialog means the running shift stops the logout before the question is
            // asked.
            Assert.DoesNotContain("[confirm]", screen);
            Assert.Contains("DashboardPageView", screen);
        }

        [Fact]
        public void LoggingOutAgainAfterLoggingInAgainWorks()
        {
            using var phone = new Phone();
            var screen = Last(phone.Run(BusLogin.Concat(new[] { "tap Logout", "answer Logout" }).Concat(BusLogin)
                .Concat(new[] { "tap Logout", "answer Logout" }).ToArray()));
            Assert.StartsWith("== screen ==\npage: LoginSelectionPage\n", screen.Replace("\r", ""));
        }

        [Fact]
        public void TaxiLogoutAsksFirstThenTellsTheServer()
        {
            using var phone = new Phone();
            var screens = phone.Run(LoginAs("Taxi driver", "5001", "5678").Concat(new[] { "tap Logout", "answer Cancel", "tap Logout", "answer Logout" }).ToArray());
            var parts = screens.Split("> answer ");
            Assert.Contains("[confirm] Confirmation: Are you sure you want to logout?", Last(parts[0]));
            var afterCancel = parts[1].Split("> tap Logout")[0];
            Assert.Contains("DriverDashboardPage", afterCancel);
            Assert.DoesNotContain("[confirm]", afterCancel);
            Assert.StartsWith("== screen ==\npage: LoginSelectionPage\n", Last(parts[2]).Replace("\r", ""));
            // Exactly one POST to /logout, so the cancelled attempt sent nothing.
            var logout = Assert.Single(RequestsTo(phone, "/logout"));
            Assert.Equal("POST", logout.GetProperty("Method").GetString());
            Assert.Contains("page: LoginSelectionPage\n", phone.Run("screen").Replace("\r", ""));
        }

        [Fact]
        public void ATokenTheServerForgotEndsTheSession()
        {
            using var phone = new Phone();
            phone.Run(BusLogin);
            // The new server keeps the URL but none of the tokens issued earlier, so the stored
            // token is now unknown to it.
            phone.RestartServer();
            // On the next start the vehicle tracking call gets 401 and the app must fall back to
            // the role choice.
            var screen = Last(phone.Run("screen"));
            Assert.Contains("page: LoginSelectionPage\n", screen.Replace("\r", ""));
            // Exactly one line carries the Session Timeout dialog, so the expiry is reported only
            // once.
            Assert.Single(screen.Split('\n'), l => l.StartsWith("[confirm] Session Timeout: Please login to continue"));
            Assert.Contains(RequestsTo(phone, "/driver/vehicle/track"), r => r.GetProperty("Status").GetInt32() == 401);
            Assert.DoesNotContain("token", File.ReadAllText(Path.Combine(phone.DataFolder, "securestorage.json")));
        }

        [Fact]
        public void ARefreshedPushTokenIsSavedAndSentForALoggedInDriver()
        {
            using var phone = new Phone();
            phone.Run(BusLogin);
            File.Delete(Path.Combine(phone.DataFolder, "fcm_token.txt")); // the stand-in makes a new token at the next start
            phone.Run("screen");
            var token = File.ReadAllText(Path.Combine(phone.DataFolder, "fcm_token.txt"));
            Assert.Contains(token, File.ReadAllText(Path.Combine(phone.DataFolder, "properties.txt")));
            var sent = RequestsTo(phone, "/user/UpdateFireBaseToken");
            Assert.NotEmpty(sent);
            // The query must equal ?Token= followed by the new token with no other parameter, and
            // each such call must use PUT.
            Assert.All(sent, r => Assert.Equal("?Token=" + token, r.GetProperty("Query").GetString()));
            Assert.All(sent, r => Assert.Equal("PUT", r.GetProperty("Method").GetString()));
        }
    }
}
