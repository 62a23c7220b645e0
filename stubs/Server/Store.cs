// Stand-in backend: the data it serves (from seed.json, kept and changed in memory only) and small JSON helpers.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

class Store
{
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static readonly JsonSerializerOptions JsonOptions = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public readonly DateTime Started = Now;
    public readonly JsonObject Seed;
    /// <summary>Today's route runs, built from the seed's routes and routeInstances (plus on-demand runs).</summary>
    public readonly JsonArray Instances = new();
    public readonly JsonArray Log = new(), Sent = new(), Attendance = new();
    public readonly Dictionary<string, JsonObject> Tokens = new(), Sessions = new();
    int lastId = 10000;

    public Store(string path)
    {
        Seed = JsonNode.Parse(File.ReadAllText(path)).AsObject();
        Resolve(Seed);
        foreach (var i in Objs(List("routeInstances")))
            Instances.Add(NewInstance(Route(Int(i["RouteId"])), Int(i["RouteInstanceId"]), Time(Str(i["Start"])).Value, Time(Str(i["End"])).Value));
        foreach (var b in Objs(List("leaveBalances"))) b["PeriodStartTime"] = T(new DateTime(Started.Year, 1, 1));
    }

    public JsonArray List(string key) => Seed[key] as JsonArray ?? (JsonArray)(Seed[key] = new JsonArray());
    public int NextId() => ++lastId;
    public static DateTime Now { get { var n = DateTime.Now; return new DateTime(n.Ticks - n.Ticks % TimeSpan.TicksPerSecond); } }

    public JsonObject Route(int id) => Find(List("routes"), "RouteId", id);
    public JsonObject Instance(int id) => Find(Instances, "RouteInstanceId", id);
    public JsonObject Vehicle(JsonObject user) => Find(List("vehicles"), "Id", Int(user?["VehicleId"]));
    public IEnumerable<JsonObject> Assigned(JsonObject user) => (user["RouteInstances"] as JsonArray ?? new JsonArray()).Select(i => Instance(Int(i))).Where(i => i != null);
    public JsonObject ActiveShift(int vehicleId) => Objs(List("shifts")).FirstOrDefault(s => Int(s["VehicleId"]) == vehicleId && s["EndDateTime"] == null);
    public JsonObject ActiveTrip(Func<JsonObject, bool> match) => Objs(List("trips")).FirstOrDefault(t => t["EndDateTime"] == null && match(t));

    public JsonObject NewInstance(JsonObject route, int id, DateTime start, DateTime end) => new()
    {
        ["RouteId"] = Int(route["RouteId"]), ["RouteInstanceId"] = id, ["Name"] = Str(route["Name"]), ["Code"] = Str(route["Code"]),
        ["VehicleGeneratedTripId"] = null, ["StartTime"] = T(start), ["EndTime"] = T(end), ["RouteStartTime"] = T(start), ["RouteEndTime"] = T(end),
        ["Stops"] = Stops(route, id, start), ["OrgUnitId"] = Int(route["OrgUnitId"]), ["IsTraningMode"] = false, ["CanStartTrip"] = true,
        ["Type"] = Int(route["Type"]), ["IsNotSupervisor"] = true
    };

    /// <summary>A route's stops for one run: StopInstanceId = run id * 100 + order (the stop's own Id when there is no run).</summary>
    public static JsonArray Stops(JsonObject route, int instanceId, DateTime start)
    {
        var list = new JsonArray();
        JsonObject prev = null;
        foreach (var s in Objs(route["Stops"]))
        {
            int order = list.Count + 1;
            var stop = NewStop(Int(s["Id"]), instanceId == 0 ? Int(s["Id"]) : instanceId * 100 + order, Str(s["Name"]), Num(s["Lat"]), Num(s["Lon"]),
                order, T(start.AddMinutes(Num(s["Minutes"]))), Int(s["WaitTime"]), prev);
            list.Add(stop);
            prev = stop;
        }
        return list;
    }

    public static JsonObject NewStop(int id, int instanceId, string name, double lat, double lon, int order, string at, int wait, JsonObject prev) => new()
    {
        ["Id"] = id, ["StopInstanceId"] = instanceId, ["Name"] = name, ["Lat"] = lat, ["Lon"] = lon, ["Order"] = order, ["StopArrivalTime"] = at, ["WaitTime"] = wait,
        ["EncodedRoute"] = prev == null ? Polyline(lat, lon) : Polyline(Num(prev["Lat"]), Num(prev["Lon"]), lat, lon), ["ArrivalTime"] = at
    };

    /// <summary>Encoded polyline (1e5 precision) of lat, lon pairs, as the app's MapUtil.Decode reads it.</summary>
    static string Polyline(params double[] points)
    {
        var sb = new StringBuilder();
        long last = 0, lastLon = 0;
        for (int i = 0; i < points.Length; i += 2)
        {
            long lat = (long)Math.Round(points[i] * 1e5), lon = (long)Math.Round(points[i + 1] * 1e5);
            foreach (var delta in new[] { lat - last, lon - lastLon })
            {
                var v = delta < 0 ? ~(delta << 1) : delta << 1;
                for (; v >= 0x20; v >>= 5) sb.Append((char)((0x20 | (v & 0x1f)) + 63));
                sb.Append((char)(v + 63));
            }
            last = lat;
            lastLon = lon;
        }
        return sb.ToString();
    }

    // Seed times: "@now-25m" / "@now+2h" / "@now-3d" (server start moved), "@day-2" / "@day+0 06:30" (a day from today, at a time).
    static readonly Regex Token = new(@"^@(now|day)([+-]\d+)?([mhd])?(?: (\d{1,2}:\d{2}))?$");

    void Resolve(JsonNode node)
    {
        var keys = node is JsonObject o ? o.Select(p => (object)p.Key).ToList() : Enumerable.Range(0, (node as JsonArray)?.Count ?? 0).Select(i => (object)i).ToList();
        foreach (var k in keys)
        {
            var child = k is string s ? node[s] : node[(int)k];
            if (child is JsonValue v && v.GetValueKind() == JsonValueKind.String && v.GetValue<string>().StartsWith("@"))
            {
                var m = Token.Match(v.GetValue<string>());
                if (!m.Success) throw new FormatException("seed.json: unknown time " + v.GetValue<string>());
                int n = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
                var at = m.Groups[1].Value == "day" ? Started.Date.AddDays(n).Add(m.Groups[4].Success ? TimeSpan.Parse(m.Groups[4].Value) : TimeSpan.Zero)
                    : m.Groups[3].Value == "m" ? Started.AddMinutes(n) : m.Groups[3].Value == "h" ? Started.AddHours(n) : Started.AddDays(n);
                if (k is string key) node[key] = T(at); else node[(int)k] = T(at);
            }
            else if (child != null) Resolve(child);
        }
    }

    public static IEnumerable<JsonObject> Objs(JsonNode n) => (n as JsonArray ?? new JsonArray()).OfType<JsonObject>();
    public static JsonObject Find(JsonNode list, string key, object value) => Objs(list).FirstOrDefault(o => Str(o[key]) == value?.ToString());
    public static string Str(JsonNode n) => n == null ? null : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
    public static double Num(JsonNode n) => double.TryParse(Str(n), NumberStyles.Float, Inv, out var d) ? d : 0;
    public static int Int(JsonNode n) => (int)Num(n);
    public static string T(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", Inv);

    static readonly string[] Formats = { "yyyy-MM-dd h:mm:ss tt", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd", "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy" };
    public static DateTime? Time(string s) =>
        s == null ? null : DateTime.TryParseExact(s.Trim(), Formats, Inv, DateTimeStyles.AllowWhiteSpaces, out var d) || DateTime.TryParse(s, Inv, DateTimeStyles.None, out d) ? d : null;
}
