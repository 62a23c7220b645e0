using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace ObreRo.Tests
{
    /// <summary>The helpers the tests share: login scripts, the screens the device printed, the server's log.</summary>
    static class Screens
    {
        /// <summary>The login page's commands for a role ("Bus driver", "Taxi driver", "Supervisor"), then the given ones.</summary>
        public static string[] LoginAs(string role, string id, string password, params string[] then) =>
            new[] { "tap " + role, "type Login ID " + id, "type Password " + password, "tap Log in" }.Concat(then).ToArray();

        /// <summary>The bus driver's login, then the given commands. (Not "Login": ObreRo.Login is a namespace.)</summary>
        public static string[] BusDriver(string id, string pin, params string[] then) => LoginAs("Bus driver", id, pin, then);

        /// <summary>Logs the taxi driver in, then runs the commands; item i is the screen after command i.</summary>
        public static string[] Taxi(Phone phone, params string[] commands) => TaxiAs(phone, "5001", "5678", commands);

        public static string[] TaxiAs(Phone phone, string id, string pin, params string[] commands) =>
            phone.Run(LoginAs("Taxi driver", id, pin, commands)).Split("\n> ").Skip(4).ToArray();

        /// <summary>The screen printed after the nth (1 = first) run of the command, without the command's own line.</summary>
        public static string After(string screens, string command, int nth = 1) => screens.Split("> " + command + "\n")[nth].Split("\n> ")[0];

        /// <summary>The screen printed after the last run of the command, without the command's own line.</summary>
        public static string AfterLast(string screens, string command)
        {
            var parts = screens.Split("> " + command + "\n");
            Assert.True(parts.Length > 1, "no command: " + command);
            return parts[^1].Split("\n> ")[0];
        }

        /// <summary>Each line is found in the screen, after the one before it.</summary>
        public static void InOrder(string screen, params string[] lines)
        {
            var at = 0;
            foreach (var line in lines)
            {
                at = screen.IndexOf(line, at, StringComparison.Ordinal);
                Assert.True(at >= 0, "not found in order: " + line + "\n" + screen);
            }
        }

        /// <summary>The requests the server logged with this method and exactly this path, as JSON objects.</summary>
        public static JsonObject[] Requests(Phone phone, string method, string path) => Requests(phone, method, p => p == path);

        /// <summary>The requests the server logged with this method and a path starting with this one, as JSON objects.</summary>
        public static JsonObject[] RequestsUnder(Phone phone, string method, string path) => Requests(phone, method, p => p.StartsWith(path));

        /// <summary>The requests the server logged with this method and a path that passes the test, as JSON objects.</summary>
        public static JsonObject[] Requests(Phone phone, string method, Func<string, bool> path) => JsonNode.Parse(phone.ServerLog()).AsArray()
            .OfType<JsonObject>().Where(e => (string)e["Method"] == method && path((string)e["Path"])).ToArray();

        /// <summary>A logged request's body, parsed.</summary>
        public static JsonNode Body(JsonNode entry) => JsonNode.Parse((string)entry["Body"]);

        /// <summary>The requests the server logged with this method and exactly this path, as System.Text.Json elements
        /// (the taxi tests read each one's Session-ID, query and body from these).</summary>
        public static JsonElement[] Calls(Phone phone, string method, string path) => JsonDocument.Parse(phone.ServerLog()).RootElement
            .EnumerateArray().Where(e => e.GetProperty("Method").GetString() == method && e.GetProperty("Path").GetString() == path).ToArray();

        /// <summary>A logged call's query string, unescaped.</summary>
        public static string Query(JsonElement call) => Uri.UnescapeDataString(call.GetProperty("Query").GetString());

        /// <summary>The bus API as another device of the driver: a client logged in with this id and PIN.</summary>
        public static HttpClient ApiAs(Phone phone, string id, string pin)
        {
            var http = new HttpClient();
            var login = JsonNode.Parse(http.PostAsync(phone.Url + "/user/login", Json(new { login_id = id, password = pin })).Result.Content.ReadAsStringAsync().Result);
            http.DefaultRequestHeaders.Add("Authorization", "Bearer " + (string)login["D"]["Token"]);
            return http;
        }

        public static StringContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

        public static StringContent Json(object o) => Json(JsonSerializer.Serialize(o));
    }
}
