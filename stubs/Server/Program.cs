// Stand-in for ObreRo's backends, for local runs and tests: the bus API (Config.DRATABEX_BASE_URL, "D"), the taxi API
// (Config.SERVER_URL, "R") and the SOS OnlineSubmit service (port 7176). Answers in the shapes the app's models read.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5999 [--sos-urls http://127.0.0.1:7176]
// (or OBRERO_SOS_URLS). Every request received is listed by GET /_stand-in/log.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Store;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5999";
var sosUrls = builder.Configuration["sos-urls"] ?? Environment.GetEnvironmentVariable("OBRERO_SOS_URLS");
builder.WebHost.UseUrls(string.IsNullOrEmpty(sosUrls) ? urls : urls + ";" + sosUrls);
var app = builder.Build();
var db = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"));
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Stand-in server listening on " + urls + (string.IsNullOrEmpty(sosUrls) ? "" : " and " + sosUrls)));

app.Use(async (http, next) =>
{
    http.Request.EnableBuffering();
    var body = await new StreamReader(http.Request.Body).ReadToEndAsync();
    http.Request.Body.Position = 0;
    http.Items["body"] = body;
    if (http.Request.Path.StartsWithSegments("/_stand-in")) { await next(); return; }
    var headers = new JsonObject();
    foreach (var h in new[] { "Authorization", "Session-ID", "Content-Type" })
        if (http.Request.Headers.TryGetValue(h, out var v)) headers[h] = v.ToString();
    var entry = new JsonObject
    {
        ["Time"] = T(Now), ["Method"] = http.Request.Method, ["Host"] = http.Request.Host.ToString(), ["Path"] = http.Request.Path.Value,
        ["Query"] = http.Request.QueryString.Value, ["Headers"] = headers, ["Body"] = body
    };
    lock (db) db.Log.Add(entry);
    await next();
    lock (db) entry["Status"] = http.Response.StatusCode;
});
app.MapGet("/_stand-in/log", () => { lock (db) return Results.Text(db.Log.ToJsonString(JsonOptions), "application/json"); });

// ---------- bus API (D): {S, M, D}; every call but login needs "Authorization: Bearer <token from login>" ----------

Map("POST", "/user/login", "", r =>
{
    var id = Str(r.Body?["login_id"]);
    var u = Objs(db.List("users")).FirstOrDefault(x => Str(x["EmployeeId"]) == id && Str(x["Password"]) == Str(r.Body?["password"]));
    if (u == null) return Json(new { S = "INVALID", M = "Invalid Login Id or Password.", D = (object)null }, 401);
    var token = Guid.NewGuid().ToString("N");
    db.Tokens[token] = u;
    return Ok(new { Id = Int(u["Id"]), Name = Str(u["Name"]), EmployeeId = id, PhoneNo = Str(u["PhoneNo"]), Token = token, Tag = Str(u["Tag"]), DriverRole = Int(u["DriverRole"]) });
});
Map("POST", "/user/logout", "D", r => { db.Tokens.Remove(r.Token); return Ok(null); });
Map("PUT", "/user/UpdateFireBaseToken", "D", r => { r.User["FcmToken"] = r.Query("Token"); return Ok(null); });
Map("GET", "/organizationConfiguration/getAssigned", "D", r => Ok(db.List("organizationConfiguration")));

// Vehicles. /vehicles/search answers a bare list (AddFuelPage's SearchVehiclesByFleetNo; the envelope reader
// GetAssignedVehicleBySearch belongs to VehicleSelectionPage, which no page opens).
Map("GET", "/driver/vehicle/track", "D", r =>
{
    var v = db.Vehicle(r.User);
    return Ok(v == null ? Array.Empty<object>() : new[] { new { VehicleId = Int(v["Id"]), TrackedVehicle = new { FleetNo = Str(v["FleetNo"]) }, VehiclePoint = new { Lat = Num(v["Lat"]), Lon = Num(v["Lon"]) } } });
});
Map("GET", "/vehicles/GetAssignedVehicles", "D", r => Ok(Objs(db.List("vehicles")).Where(v => v == db.Vehicle(r.User)).Select(VehicleInfo)));
Map("GET", "/vehicles/search/{text}", "D", r => Json(Objs(db.List("vehicles"))
    .Where(v => Has(Str(v["FleetNo"]), r.Route("text")) || Has(Str(v["PlateNo"]), r.Route("text"))).Select(VehicleInfo)));

// Shifts: PUT [{DriverId, VehicleId, StartDateTime, EndDateTime}] starts (EndDateTime "") or ends the vehicle's shift.
Map("PUT", "/driver/shift", "D", r =>
{
    foreach (var it in Items(r.Body))
    {
        int vid = Int(it["VehicleId"]);
        var v = Find(db.List("vehicles"), "Id", vid);
        if (v == null) return Json(new { S = "EXCEPTION", M = "Vehicle is not assigned." });
        var active = db.ActiveShift(vid);
        var end = Str(it["EndDateTime"]);
        if (string.IsNullOrEmpty(end))
        {
            if (active != null) return Json(new { S = "EXCEPTION", M = $"A shift is already running on {Str(v["FleetNo"])}." });
            db.List("shifts").Add(new JsonObject
            {
                ["Id"] = db.NextId(), ["DriverId"] = Int(r.User["Id"]), ["VehicleId"] = vid,
                ["StartDateTime"] = T(Time(Str(it["StartDateTime"])) ?? Now), ["EndDateTime"] = null
            });
        }
        else
        {
            if (active == null) return Json(new { S = "EXCEPTION", M = $"No shift is running on {Str(v["FleetNo"])}." });
            var endAt = Time(end) ?? Now;
            var hours = Math.Max(0, (endAt - Time(Str(active["StartDateTime"])).Value).TotalHours);
            active["EndDateTime"] = T(endAt);
            active["VehicleDistanceEnd"] = Math.Round(hours * 28.5, 1);
            active["FuelConsumptionEnd"] = Math.Round(hours * 7.2, 1);
        }
    }
    return Json(new { S = "SUCCESS", M = "" });
});
Map("GET", "/shifts/getActiveVehicleShift/{vehicleId}", "D", r =>
{
    var s = db.ActiveShift(r.Int("vehicleId"));
    object d = s == null ? null : new
    {
        Id = Int(s["Id"]), VehicleGeneratedTripId = (string)null, VehicleId = Int(s["VehicleId"]), StartLocation = (object)null, StartDateTime = Str(s["StartDateTime"]),
        EndLocation = (object)null, EndDateTime = (object)null, DriverId = Int(s["DriverId"]), RouteInstanceId = 0
    };
    return Json(new { Result = new { Value = new { D = d, S = "SUCCESS" }, Formatters = Array.Empty<object>(), ContentTypes = Array.Empty<object>(), DeclaredType = (object)null, StatusCode = 200 } });
});
Map("GET", "/driver/shift/history", "D", r => Ok(new
{
    Entity = Objs(db.List("shifts")).Where(s => Int(s["DriverId"]) == Int(r.User["Id"])).OrderByDescending(s => Str(s["StartDateTime"])).Select(s => new
    {
        Id = Int(s["Id"]), FleetNo = Str(Find(db.List("vehicles"), "Id", Int(s["VehicleId"]))?["FleetNo"]), PhoneNo = Str(r.User["PhoneNo"]),
        DisplayShiftStartTime = Str(s["StartDateTime"]), DisplayShiftEndTime = Str(s["EndDateTime"]), VehicleDistanceEnd = Num(s["VehicleDistanceEnd"]), FuelConsumptionEnd = Num(s["FuelConsumptionEnd"])
    })
}));

// Routes, duties and stops. A run shows its running trip's id in VehicleGeneratedTripId.
Map("GET", "/route/assigned", "D", r => Ok(db.Assigned(r.User).Select(i =>
{
    var o = i.DeepClone().AsObject();
    o["VehicleGeneratedTripId"] = Str(db.ActiveTrip(t => Int(t["RouteInstanceId"]) == Int(i["RouteInstanceId"]))?["VehicleGeneratedTripId"]);
    o["IsNotSupervisor"] = Int(r.User["DriverRole"]) != 2;
    return o;
})));
Map("GET", "/route/searchRoute/{search?}", "D", r => Ok(Objs(db.List("routes"))
    .Where(x => Has(Str(x["Name"]), r.Route("search")) || Has(Str(x["Code"]), r.Route("search")))
    .Select(x => new { Id = Int(x["RouteId"]), Name = Str(x["Name"]), Code = Str(x["Code"]) })));
// Days of the asked range: today lists the driver's runs; other days follow the driver's Duties (none on dutyOffWeekDays;
// a duty's own FleetNo, "N/A" = no vehicle, stands before the driver's vehicle).
// Such a day's ScheduledTaskId is yyMMdd * 100 + RouteId.
Map("POST", "/drivers/driverschedule", "D", r =>
{
    DateTime? from = Time(Str(r.Body?["startDate"])), to = Time(Str(r.Body?["endDate"]));
    if (from == null || to == null || to < from) return Json(new { S = "INVALID", M = "startDate and endDate (yyyy-MM-dd) are required." }, 400);
    var u = Find(db.List("users"), "Id", Str(r.Body["driverID"])) ?? new JsonObject(); // the driver driverID names (an unknown one has none)
    var v = db.Vehicle(u);
    var off = (db.Seed["dutyOffWeekDays"] as JsonArray ?? new JsonArray()).Select(Str).ToList();
    var days = new List<object>();
    for (var day = from.Value.Date; day <= to.Value.Date && days.Count < 93; day = day.AddDays(1))
    {
        var runs = day == db.Started.Date
            ? db.Assigned(u).Select(i => (Int(i["RouteId"]), Int(i["RouteInstanceId"]), Time(Str(i["RouteStartTime"])).Value, Time(Str(i["RouteEndTime"])).Value))
            : off.Contains(day.DayOfWeek.ToString()) ? Enumerable.Empty<(int, int, DateTime, DateTime)>()
            : Objs(u["Duties"]).Select(d => (Int(d["RouteId"]), int.Parse(day.ToString("yyMMdd")) * 100 + Int(d["RouteId"]),
                day + TimeSpan.Parse(Str(d["Start"])), day + TimeSpan.Parse(Str(d["End"]))));
        days.Add(new
        {
            RouteScheduleDate = T(day), Message = "Last synced at " + db.Started.ToString("dd MMM yyyy hh:mm tt", Inv),
            ScheduledTrips = runs.Select(x => new
            {
                RouteId = x.Item1, ScheduledTaskId = x.Item2, RouteName = Str(db.Route(x.Item1)?["Name"]), RouteCode = Str(db.Route(x.Item1)?["Code"]),
                StartTime = x.Item3.ToString("HH:mm:ss"), EndTime = x.Item4.ToString("HH:mm:ss"), RouteStartTime = T(x.Item3), RouteEndTime = T(x.Item4),
                FleetNumber = Str(Find(u["Duties"], "RouteId", x.Item1)?["FleetNo"] ?? v?["FleetNo"]) ?? "N/A", isFleetAvaible = v != null && Find(u["Duties"], "RouteId", x.Item1)?["FleetNo"] == null, CanStartTrip = day == db.Started.Date
            }).ToList()
        });
    }
    return Ok(new { Schedule = days });
});
Map("GET", "/api/stop/getstopbyrouteid/{routeId}", "D", r =>
{
    var run = db.Instances.OfType<JsonObject>().FirstOrDefault(i => Int(i["RouteId"]) == r.Int("routeId"));
    var route = db.Route(r.Int("routeId"));
    return Ok(run?["Stops"] ?? (route == null ? new JsonArray() : Stops(route, 0, db.Started.Date)));
});
Map("GET", "/api/stop/getstopbyrouteinstanceid/{id}", "D", r =>
{
    int id = r.Int("id");
    // A duty on another day (ScheduledTaskId = yyMMdd * 100 + RouteId) runs from that day at the duty's start.
    var route = id > 1000000 ? db.Route(id % 100) : null;
    return Ok(db.Instance(id)?["Stops"] ?? (route == null ? new JsonArray() : Stops(route, 0,
        DateTime.ParseExact((id / 100).ToString("D6"), "yyMMdd", Inv) + TimeSpan.Parse(Str(Find(r.User["Duties"], "RouteId", id % 100)?["Start"]) ?? "0:00"))));
});
Map("POST", "/api/stop", "D", r =>
{
    var run = db.Instance(Int(r.Body?["routeInstanceId"]));
    var name = Str(r.Body?["name"]);
    if (run == null || string.IsNullOrWhiteSpace(name)) return Json(new { S = "INVALID", M = "A stop needs a name and a known routeInstanceId." }, 400);
    var stops = run["Stops"].AsArray();
    var last = stops.LastOrDefault() as JsonObject;
    var stop = NewStop(db.NextId(), Int(run["RouteInstanceId"]) * 100 + stops.Count + 1, name, Num(r.Body["lat"]), Num(r.Body["lon"]), stops.Count + 1,
        T((Time(Str(last?["StopArrivalTime"])) ?? Now).AddMinutes(5)), 1, last);
    stops.Add(stop);
    return Ok(stop);
});
Map("GET", "/address/geocode/{lat}/{lon}", "D", r =>
{
    double lat = double.Parse(r.Route("lat").Replace(',', '.'), Inv), lon = double.Parse(r.Route("lon").Replace(',', '.'), Inv);
    var near = Objs(db.List("places")).Concat(Objs(db.List("routes")).SelectMany(x => Objs(x["Stops"])))
        .OrderBy(p => Math.Pow(Num(p["Lat"]) - lat, 2) + Math.Pow(Num(p["Lon"]) - lon, 2)).First();
    return Ok(new[] { new { Name = Str(near["Name"]), Lat = lat, Lon = lon } });
});

// Trips: PUT [{VehicleGeneratedTripId, Start{RouteInstanceId, Time, Lat, Lon} | End{Time, Lat, Lon}, Stops}] starts or ends a trip;
// errors answer 400 {Message}. Trip, stop-status and attendance answers carry S (the app's Response.Error).
Map("PUT", "/driver/trip", "D", r =>
{
    var vid = Int(db.Vehicle(r.User)?["Id"]);
    foreach (var it in Items(r.Body))
    {
        var id = Str(it["VehicleGeneratedTripId"]);
        var trip = Find(db.List("trips"), "VehicleGeneratedTripId", id);
        if (string.IsNullOrEmpty(id)) return Json(new { Message = "VehicleGeneratedTripId is required." }, 400);
        if (it["End"] is JsonObject end)
        {
            if (trip == null || trip["EndDateTime"] != null) return Json(new { Message = "This trip is not running." }, 400);
            trip["EndDateTime"] = T(Time(Str(end["Time"])) ?? Now);
        }
        else if (it["Start"] is JsonObject start)
        {
            if (trip != null) continue;
            if (vid == 0) return Json(new { Message = "Vehicle is not assigned." }, 400);
            if (db.ActiveTrip(t => Int(t["VehicleId"]) == vid) != null) return Json(new { Message = "The vehicle already has a trip in progress." }, 400);
            db.List("trips").Add(NewTrip(id, Int(start["RouteInstanceId"]), vid, Int(r.User["Id"]), Time(Str(start["Time"])) ?? Now));
        }
        else return Json(new { Message = "Start or End is required." }, 400);
    }
    return Json(new { S = "SUCCESS", M = "" });
});
// On-demand: a new run of the route (added to the driver's runs, with the route's passengers) and its trip.
Map("POST", "/route/assignroute", "D", r =>
{
    var route = db.Route(Int(r.Body?["RouteId"]));
    var vid = Int(db.Vehicle(r.User)?["Id"]);
    if (route == null || vid == 0) return Json(new { S = "INVALID", M = route == null ? "Route not found." : "Vehicle is not assigned." }, 400);
    if (db.ActiveTrip(t => Int(t["VehicleId"]) == vid) != null) return Json(new { S = "INVALID", M = "The vehicle already has a trip in progress." }, 400);
    var start = Time(Str(r.Body["StartTime"])) ?? Now;
    var run = db.NewInstance(route, db.NextId(), start, start.AddMinutes(Objs(route["Stops"]).Max(s => Num(s["Minutes"])) + 10));
    db.Instances.Add(run);
    r.User["RouteInstances"].AsArray().Add(Int(run["RouteInstanceId"]));
    int runId = Int(run["RouteInstanceId"]); // the route's passengers ride the new run, at the stops of the same order
    foreach (var p in Objs(db.List("passengers")))
        if (Objs(p["Routes"]).FirstOrDefault(x => Int(db.Instance(Int(x["RouteInstanceId"]))?["RouteId"]) == Int(route["RouteId"])) is JsonObject at)
            p["Routes"].AsArray().Add(new JsonObject { ["RouteInstanceId"] = runId, ["PickStopInstanceId"] = runId * 100 + Int(at["PickStopInstanceId"]) % 100, ["DropStopInstanceId"] = runId * 100 + Int(at["DropStopInstanceId"]) % 100 });
    var trip = NewTrip(Guid.NewGuid().ToString("N"), Int(run["RouteInstanceId"]), vid, Int(r.User["Id"]), start);
    db.List("trips").Add(trip);
    return Ok(new { VehicleGeneratedTripId = Str(trip["VehicleGeneratedTripId"]), RouteInstanceId = Int(run["RouteInstanceId"]), Stops = run["Stops"], StartTime = T(start) });
});
// ActionType 1 arrived, 2 departed, 3 skipped; read back in getActiveVehicleTrip's TripStops and CurrentStop.
Map("POST", "/stop/updateStatus", "D", r =>
{
    var trip = db.ActiveTrip(t => Str(t["VehicleGeneratedTripId"]) == Str(r.Body?["VehicleGeneratedTripId"]));
    int sid = Int(r.Body?["StopInstanceId"]), action = Int(r.Body?["ActionType"]);
    if (trip == null || action < 1 || action > 3) return Json(new { S = "INVALID", M = trip == null ? "This trip is not running." : "Unknown ActionType." }, 400);
    var at = T(Time(Str(r.Body["ActionDateTime"])) ?? Now);
    var stops = trip["TripStops"].AsArray();
    var st = Find(stops, "StopInstanceId", sid);
    if (st == null) stops.Add(st = new JsonObject { ["StopInstanceId"] = sid, ["ArrivalTime"] = null, ["DepartureTime"] = null, ["IsSkipped"] = null });
    if (action == 1) st["ArrivalTime"] = at;
    if (action == 2) { st["ArrivalTime"] ??= at; st["DepartureTime"] = at; }
    if (action == 3) st["IsSkipped"] = true;
    trip["CurrentStop"] = new JsonObject { ["StopInstanceId"] = sid };
    return Json(new { S = "SUCCESS", M = "" });
});
Map("GET", "/trips/getActiveVehicleTrip/{vehicleId}", "D", r =>
{
    var t = db.ActiveTrip(x => Int(x["VehicleId"]) == r.Int("vehicleId"));
    object d = t == null ? null : new { TripStops = t["TripStops"], CurrentStop = t["CurrentStop"] };
    object rd = t == null ? null : new
    {
        Id = Int(t["Id"]), VehicleGeneratedTripId = Str(t["VehicleGeneratedTripId"]), VehicleId = Int(t["VehicleId"]), StartLocation = (object)null,
        StartDateTime = Str(t["StartDateTime"]), EndLocation = (object)null, EndDateTime = (object)null, DriverId = Int(t["DriverId"]), RouteInstanceId = Int(t["RouteInstanceId"])
    };
    return Json(new { S = "SUCCESS", M = "", D = d, Result = new { Value = new { D = rd, S = "SUCCESS" }, StatusCode = 200 } });
});
// Attendance is refused for a trip that isn't running, as a stop status is.
Map("POST", "/passenger/attendance", "D", r =>
{
    if (Items(r.Body).Any(it => db.ActiveTrip(t => Str(t["VehicleGeneratedTripId"]) == Str(it["VehicleGeneratedTripId"])) == null))
        return Json(new { S = "INVALID", M = "This trip is not running." }, 400);
    foreach (var it in Items(r.Body)) db.Attendance.Add(it.DeepClone());
    return Json(new { S = "SUCCESS", M = "" });
});

// Passengers: a run lists its organisation's passengers; Routes[] says where each one is picked up and dropped.
Map("GET", "/passenger/assigned", "D", r =>
{
    var runs = db.Assigned(r.User).Select(i => Int(i["RouteInstanceId"])).ToHashSet();
    return Ok(Objs(db.List("passengers")).Where(p => Objs(p["Routes"]).Any(x => runs.Contains(Int(x["RouteInstanceId"])))));
});
Map("GET", "/passenger/getbyrouteinstanceid/{id}", "D", r => Ok(PassengersOfRun(db.Instance(r.Int("id")))));
Map("POST", "/passenger/assignpassenger", "D", r =>
{
    var run = db.Instance(Int(r.Body?["routeInstanceId"]));
    var stop = Find(run?["Stops"], "Id", Int(r.Body?["pickStopId"]));
    if (stop == null) return Json(new { S = "INVALID", M = "Unknown route run or stop." }, 400);
    int runId = Int(run["RouteInstanceId"]);
    foreach (var id in (r.Body["assignPassengerIds"] as JsonArray ?? new JsonArray()).Select(Int))
    {
        var routes = Find(db.List("passengers"), "Id", id)?["Routes"]?.AsArray();
        if (routes == null) continue;
        var entry = Find(routes, "RouteInstanceId", runId);
        if (entry == null) routes.Add(entry = new JsonObject { ["RouteInstanceId"] = runId, ["DropStopInstanceId"] = Int(run["Stops"].AsArray().Last()["StopInstanceId"]) });
        entry["PickStopInstanceId"] = Int(stop["StopInstanceId"]);
    }
    foreach (var id in (r.Body["deAssignPassengerIds"] as JsonArray ?? new JsonArray()).Select(Int))
    {
        var routes = Find(db.List("passengers"), "Id", id)?["Routes"]?.AsArray();
        var entry = Find(routes, "RouteInstanceId", runId);
        if (entry != null) routes.Remove(entry);
    }
    return Ok(PassengersOfRun(run));
});

// Fuel. Record status (Approved): 1 approved, 2 rejected, 3 pending; a record added is pending.
Map("GET", "/fuel/default", "D", r => Ok(db.Seed["fuel"]));
Map("GET", "/fuel/data/fuelstation/{code}", "D", r => Ok(Objs(db.List("fuelStations"))
    .Where(s => (s["FuelTypes"] as JsonArray ?? new JsonArray()).Any(t => Int(t) == r.Int("code"))).Select(s => new { Id = Int(s["Id"]), Name = Str(s["Name"]) })));
Map("GET", "/fuel/fuelprice/list/{name}/{grade}/{date}", "D", r => Ok(Objs(db.List("fuelPrices"))
    .Where(p => string.Equals(Str(p["FuelType"]), r.Route("name"), StringComparison.OrdinalIgnoreCase) && Int(p["Grade"]) == r.Int("grade"))
    .Select(p => new { Id = Int(p["Id"]), Price = Num(p["Price"]) })));
Map("GET", "/drivers/search/{employeeId}/{vehicleId}", "D", r => Json(Objs(db.List("users"))
    .Where(u => Int(u["DriverRole"]) != 2 && Has(Str(u["EmployeeId"]), r.Route("employeeId")))
    .Select(u => new { Id = Int(u["Id"]), Name = Str(u["Name"]), EmployeeNo = Str(u["EmployeeId"]) })));
Map("GET", "/filledby/{userId}", "D", r => Json(Objs(db.List("fuelUsers")).Where(u => Has(Str(u["UserName"]), r.Route("userId")))));
Map("PUT", "/fuel/add", "D", r =>
{
    var b = r.Body as JsonObject ?? new JsonObject();
    var v = Find(db.List("vehicles"), "Id", Int(b["vehicleId"]));
    if (v == null) return Json(new { S = "INVALID", M = "Select a valid vehicle." });
    if (Num(b["volume"]) <= 0) return Json(new { S = "INVALID", M = "Volume must be greater than zero." });
    if (Int(b["afterFillingFuelIndicator"]) < Int(b["beforeFillingFuelIndicator"]))
        return Json(new { S = "INVALID", M = "The fuel level after filling is below the level before filling." });
    if (Time(Str(b["filledTime"])) > Now.AddMinutes(5)) return Json(new { S = "INVALID", M = "The filled time cannot be later than now." });
    var driver = Str(b["driverName"] ?? Find(db.List("users"), "Id", Int(b["driverId"]))?["Name"]);
    db.List("fuelRecords").Add(new JsonObject
    {
        ["Id"] = db.NextId(), ["Name"] = string.IsNullOrEmpty(driver) ? Str(r.User["Name"]) : driver, ["FleetNo"] = Str(v["FleetNo"]), ["VehicleId"] = Int(v["Id"]),
        ["DriverId"] = Int(b["driverId"]), ["Volume"] = Num(b["volume"]), ["Price"] = Num(b["price"]), ["FilledTime"] = T(Time(Str(b["filledTime"])) ?? Now),
        ["FuelType"] = Str(b["fuelTypeStr"]), ["Grade"] = Str(b["gradeStr"]), ["StationId"] = Int(b["stationId"]), ["Approved"] = 3
    });
    return Json(new { S = "SUCCESS", M = "Fuel record added." });
});
Map("GET", "/fuel/records/{status}", "D", r => Ok(Objs(db.List("fuelRecords")).Where(f => Int(f["Approved"]) == r.Int("status")).OrderByDescending(f => Str(f["FilledTime"]))));
Map("PUT", "/fuel/approve/{id}", "D", r =>
{
    var f = Find(db.List("fuelRecords"), "Id", r.Int("id"));
    if (f == null || Int(f["Approved"]) != 3 || (r.Query("approve") != "1" && r.Query("approve") != "2"))
        return Json(new { S = "INVALID", M = f == null ? "Fuel record not found." : "Only a pending record can be approved (1) or rejected (2)." }, 400);
    f["Approved"] = int.Parse(r.Query("approve"));
    return Ok(new[] { f });
});

// Leave: POST {type, start, end, comment} (yyyy-MM-dd); refusals answer {S, M} with 409/422, which the app shows.
Map("GET", "/api/leave/getleavebalance", "D", r => Ok(db.List("leaveBalances")));
Map("GET", "/api/leave/getleavedetails", "D", r => Ok(Objs(db.List("leaveRecords")).Where(l => Int(l["UserId"]) == Int(r.User["Id"])).OrderByDescending(l => Str(l["StartTime"]))));
Map("POST", "/Api/Leave/AddLeave", "D", r =>
{
    int type = Int(r.Body?["type"]);
    DateTime? s = Time(Str(r.Body?["start"])), e = Time(Str(r.Body?["end"]));
    if (s == null || e == null) return Json(new { S = "INVALID", M = "Start and end dates are required." }, 400);
    if (e < s) return Json(new { S = "INVALID", M = "The end date is before the start date." }, 422);
    var balance = Find(db.List("leaveBalances"), "Type", type);
    if (balance == null) return Json(new { S = "INVALID", M = "This leave type is not available to you." }, 422);
    if ((e - s).Value.Days + 1 > Num(balance["Available"])) return Json(new { S = "INVALID", M = $"Not enough leave balance: {Num(balance["Available"])} day(s) available." }, 422);
    if (Objs(db.List("leaveRecords")).Any(l => Int(l["UserId"]) == Int(r.User["Id"]) && Int(l["Status"]) != 1 && Time(Str(l["StartTime"])) <= e && Time(Str(l["EndTime"])) >= s))
        return Json(new { S = "INVALID", M = "You already have leave on these dates." }, 409);
    var id = db.NextId();
    db.List("leaveRecords").Add(new JsonObject
    {
        ["Id"] = id, ["UserId"] = Int(r.User["Id"]), ["Type"] = type, ["StartTime"] = T(s.Value), ["EndTime"] = T(e.Value), ["Status"] = 0, ["Comment"] = Str(r.Body["comment"])
    });
    return Ok(new { Id = id }, "Leave request submitted.");
});

// Requests (Id 1 = SOS) and inbox.
Map("GET", "/driverrequests/getRequestTypes", "D", r => Ok(db.List("requestTypes")));
Map("POST", "/driverrequests/sendRequest", "D", r =>
{
    var type = Find(db.List("requestTypes"), "Id", Int(r.Body?["RequestId"]));
    if (type == null) return Json(new { S = "INVALID", M = "Unknown request type." }, 400);
    db.Sent.Add(new JsonObject { ["UserId"] = Int(r.User["Id"]), ["RequestId"] = Int(type["Id"]), ["Lat"] = Num(r.Body["Lat"]), ["Lon"] = Num(r.Body["Lon"]), ["Time"] = T(Now) });
    return Ok(Int(type["Id"]) == 1 ? "SOS sent. The control room will call you." : $"{Str(type["Name"])} request sent to the control room.");
});
Map("GET", "/notification/getmeternotifications/{since}", "D", r =>
{
    var since = Time(r.Route("since")) ?? DateTime.MinValue;
    return Ok(Objs(db.List("inbox")).Where(m => Time(Str(m["CreatedOn"])) > since).OrderBy(m => Str(m["CreatedOn"])));
});

// Web pages (loaded with the Bearer header) and photos.
foreach (var (path, title) in new[] { ("/surveyresponse/createResponse", "Driver Survey"), ("/surveyResponse/AddByType/2", "DWAC Survey"), ("/attendance/report", "Aid Reconciliation") })
    Map("GET", path, "D", r => Results.Content($"<html><head><title>{title}</title></head><body><h1>{title}</h1><p>Signed in as {Str(r.User["Name"])}.</p></body></html>", "text/html"));
app.MapGet("/photo/{id}", () => Results.Bytes(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="), "image/png"));

// ---------- taxi API (R): {S, D} or {S, E{T, M}}; every call but login needs "Session-ID: <SessionID from login>" ----------
// A refusal (wrong Driver ID or password, unknown Session-ID) is {S, E} with HTTP 200, as RalmeniaApi reads a refusal.

Map("POST", "/login", "", r =>
{
    var d = Objs(db.List("taxiDrivers")).FirstOrDefault(x => Str(x["DriverId"]) == Str(r.Body?["DriverId"]) && Str(x["Password"]) == Str(r.Body?["Password"]));
    if (d == null) return Json(new { S = "INVALID", E = new { T = "Login failed", M = "Invalid Driver ID or Password." } });
    var session = Guid.NewGuid().ToString("N");
    db.Sessions[session] = d;
    return ROk(new { Name = Str(d["Name"]), PhoneNo = Str(d["PhoneNo"]), DriverId = Int(d["DriverId"]), DeviceToken = "", DeviceType = Int(d["DeviceType"]), Pin = Str(d["Password"]), SessionID = session });
});
Map("POST", "/logout", "R", r => { db.Sessions.Remove(r.Http.Request.Headers["Session-ID"].ToString()); return ROk(null); });
Map("GET", "/data", "R", r => ROk(r.User["Dashboard"] ?? db.Seed["taxiDashboard"])); // a driver's own Dashboard (none booked) or the shared one
Map("GET", "/shifts", "R", r =>
{
    DateTime from = Time(r.Query("startDate"))?.Date ?? DateTime.MinValue, to = Time(r.Query("endDate"))?.Date.AddDays(1) ?? DateTime.MaxValue;
    return ROk(Objs(db.List("taxiShifts")).Where(s => Time(Str(s["StartDateTime"])) >= from && Time(Str(s["StartDateTime"])) < to));
});
// A shift's ended trips (the running one shows on the dashboard).
Map("GET", "/trips", "R", r => ROk(Objs(db.List("taxiTrips")).Where(t => Str(t["ShiftId"]) == r.Query("shiftId") && Str(t["DriverID"]) == Str(r.User["DriverId"]) && t["TripEndTime"] != null)));
Map("GET", "/ranks", "R", r => ROk(db.List("ranks")));
Map("GET", "/analytics", "R", r =>
{
    DateTime from = Time(r.Query("startDate"))?.Date ?? DateTime.MinValue, to = Time(r.Query("endDate")) ?? DateTime.MaxValue;
    var a = db.Seed["taxiAnalytics"];
    var pattern = Objs(a?["Pattern"]).ToList();
    return ROk(Enumerable.Range(0, Int(a?["Days"])).Select(i => (day: db.Started.Date.AddDays(-i), p: pattern[i % pattern.Count])).Where(x => x.day >= from && x.day <= to).OrderBy(x => x.day)
        .Select(x => new
        {
            TimeFrameType = "Day", TimeFrameValue = x.day.ToString("dd MMM", Inv), StartDateTime = T(x.day), EndDateTime = T(x.day.AddDays(1).AddSeconds(-1)),
            TotalTrips = Int(x.p["TotalTrips"]), CashPayment = Num(x.p["CashPayment"]), NonCashPayment = Num(x.p["NonCashPayment"]),
            TotalPayment = Num(x.p["CashPayment"]) + Num(x.p["NonCashPayment"]), TotalTip = Num(x.p["TotalTip"]), TotalOnlineTimeMin = Num(x.p["TotalOnlineTimeMin"]), TimeDay = 0
        }));
});
// Marking a trip as paid outside the app (TripType 3, ExternalPaymentType = AmountType) shows in GET /trips; unmarking restores it.
Map("POST", "/MarkAsUberTrip", "R", r =>
{
    var t = Objs(db.List("taxiTrips")).FirstOrDefault(x => Str(x["TripID"]) == Str(r.Body?["TripId"]) && Str(x["DriverID"]) == Str(r.User["DriverId"]));
    if (t == null) return RFail("Trip not found", "No trip with this id.");
    if (Int(t["TripType"]) == 3) return RFail("Already marked", "This trip is already marked as external.");
    t["OriginalTripType"] = Int(t["TripType"]);
    t["TripType"] = 3;
    t["ExternalPaymentType"] = Int(r.Body["AmountType"]);
    return ROk(new { TripID = Str(t["TripID"]), Amount = Num(t["PayableAmount"]), ExternalPaymentType = Int(t["ExternalPaymentType"]) });
});
Map("POST", "/UnmarkExternalTrip", "R", r =>
{
    var t = Objs(db.List("taxiTrips")).FirstOrDefault(x => Str(x["TripID"]) == Str(r.Body?["TripId"]) && Str(x["DriverID"]) == Str(r.User["DriverId"]));
    if (t == null) return RFail("Trip not found", "No trip with this id.");
    if (Int(t["TripType"]) != 3) return RFail("Not marked", "This trip is not marked as external.");
    t["TripType"] = t["OriginalTripType"] == null ? 1 : Int(t["OriginalTripType"]);
    t["ExternalPaymentType"] = null;
    return ROk(new { });
});

// ---------- SOS OnlineSubmit service: {apiname, InputParams} → {Results: [{ReturnStatus: "S", HhtQueryNoOut}]} ----------

Map("POST", "/api/OnlineSubmitController/{api}", "", r =>
{
    var p = r.Body?["InputParams"];
    var no = r.Route("api") switch { "OnlineSubmit_PostHeader" => Str(p?["ObsId"]), "OnlineSubmit_PostLine" => Str(p?["HhtQueryNo"]), "OnlineSubmit_PostStatus" => Str(p?["HhtQueryNoIn"]), _ => "?" };
    if (no == "?") return Results.NotFound();
    return Json(new { Results = new[] { new { ReturnStatus = p is JsonObject ? "S" : "E", HhtQueryNoOut = no } } });
});

app.Run();

// ---------- helpers ----------

void Map(string verb, string pattern, string auth, Func<Req, IResult> handler) => app.MapMethods(pattern, new[] { verb }, (HttpContext http) =>
{
    JsonNode body = null;
    var text = (string)http.Items["body"];
    if (!string.IsNullOrWhiteSpace(text))
        try { body = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }); }
        catch (JsonException) { return Json(new { S = "INVALID", M = "The body is not JSON." }, 400); }
    var bearer = http.Request.Headers.Authorization.ToString();
    var token = bearer.StartsWith("Bearer ") ? bearer[7..].Trim() : "";
    lock (db)
    {
        JsonObject user = null;
        if (auth == "D" && !db.Tokens.TryGetValue(token, out user))
            return Json(new { S = "UNAUTHORIZED", M = "Invalid Login Id or Password." }, 401);
        if (auth == "R" && !db.Sessions.TryGetValue(http.Request.Headers["Session-ID"].ToString(), out user))
            return Json(new { S = "UNAUTHORIZED", E = new { T = "Session expired", M = "Please log in again." } });
        return handler(new Req(http, user, body, token));
    }
});

IEnumerable<JsonObject> PassengersOfRun(JsonObject run) => run == null ? Enumerable.Empty<JsonObject>()
    : Objs(db.List("passengers")).Where(p => Int(p["OrgUnitId"]) == Int(run["OrgUnitId"]));

JsonObject NewTrip(string id, int runId, int vehicleId, int driverId, DateTime start) => new()
{
    ["Id"] = db.NextId(), ["VehicleGeneratedTripId"] = id, ["RouteInstanceId"] = runId, ["VehicleId"] = vehicleId, ["DriverId"] = driverId,
    ["StartDateTime"] = T(start), ["EndDateTime"] = null, ["TripStops"] = new JsonArray(), ["CurrentStop"] = null
};
static object VehicleInfo(JsonObject v) => new { Id = Int(v["Id"]), FleetNo = Str(v["FleetNo"]), PlateNo = Str(v["PlateNo"]), VehicleLabels = v["VehicleLabels"] };
static IEnumerable<JsonObject> Items(JsonNode body) => body is JsonObject o ? new[] { o } : Objs(body);
static bool Has(string text, string part) => (text ?? "").Contains(part ?? "", StringComparison.OrdinalIgnoreCase);
static IResult Json(object o, int status = 200) => Results.Text(JsonSerializer.Serialize(o, JsonOptions), "application/json", Encoding.UTF8, status);
static IResult Ok(object data, string message = "") => Json(new { S = "SUCCESS", M = message, D = data });
static IResult ROk(object data) => Json(new { S = "SUCCESS", D = data });
static IResult RFail(string title, string message) => Json(new { S = "FAILED", E = new { T = title, M = message } });

record Req(HttpContext Http, JsonObject User, JsonNode Body, string Token)
{
    public string Route(string key) => Http.Request.RouteValues[key]?.ToString() ?? "";
    public int Int(string key) => int.TryParse(Route(key), out var n) ? n : 0;
    public string Query(string key) => Http.Request.Query[key].ToString();
}
