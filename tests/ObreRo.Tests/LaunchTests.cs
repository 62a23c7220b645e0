/*
 * Checks a first start on an empty data folder: the role choice with its three roles and version
 * label, then the driver login page that Bus driver opens.
 */
using Xunit;

namespace ObreRo.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void WithNothingStoredTheRoleChoiceShowsAndBusDriverOpensTheLoginPage()
        {
            using var phone = new Phone();
            var screens = phone.Run("tap Bus driver");
            // Splitting on the echoed command leaves the screen before the tap in parts[0] and the
            // output after it in parts[1].
            var parts = screens.Split("> tap Bus driver");
            Assert.Contains("label: Log in as", parts[0]);
            Assert.Contains("button: Bus driver", parts[0]);
            Assert.Contains("button: Taxi driver", parts[0]);
            Assert.Contains("button: Supervisor", parts[0]);
            Assert.Contains("label: Version 1.0.0", parts[0]);
            Assert.Contains("DriverLoginPage", parts[1]);
            Assert.Contains("entry: [Login ID]", parts[1]);
            Assert.Contains("entry: [Password]", parts[1]);
            Assert.Contains("button: Log in", parts[1]);
        }
    }
}
