// Stand-in for the Elbenor server: every endpoint of the app's IElbenorApi that the app calls,
// computed from a JSON data file whose objects carry the app's DTO names. Pictures are served from
// the data file's folder; registrations, user infos, emergency calls and responses are kept in
// memory and printed to the console.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ElbenorServer;

public class ServerApp
{
    private static readonly string[] ServerFields = { "internal", "lastChange", "html", "images", "locationIds", "eventIds" };

    private readonly JsonObject _data;
    private readonly string _folder;
    private readonly DateTime _started = DateTime.Now;
    private readonly Dictionary<string, string> _tokens = new();
    private readonly Dictionary<Guid, JsonObject> _registrations = new();

    /// <summary>What the app sent: registrations, user infos, emergency calls and responses.</summary>
    public List<string> Records { get; } = new();

    public ServerApp(string dataFile)
    {
        _data = JsonNode.Parse(File.ReadAllText(dataFile))!.AsObject();
        _data["users"] ??= new JsonArray();
        _folder = Path.GetDirectoryName(Path.GetFullPath(dataFile))!;
    }

    /// <summary>Builds the web app, listening where --urls says.</summary>
    public WebApplication Build(params string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        Map(app);
        app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Elbenor-Server bereit: " + string.Join(", ", app.Urls)));
        return app;
    }

    private JsonArray List(string name) => _data[name]?.AsArray() ?? new JsonArray();

    private static int Int(JsonNode? node, string name) => node?[name]?.GetValue<int>() ?? 0;

    private DateTime Changed(JsonNode node) => node["lastChange"]?.GetValue<DateTime>() ?? _started;

    private void Record(string kind, object value)
    {
        var line = $"{kind}: {JsonSerializer.Serialize(value)}";
        lock (Records)
            Records.Add(line);
        Console.WriteLine(line);
    }

    /// <summary>The user of the bearer token; null without a token; 401 for an unknown token.</summary>
    private bool TryUser(HttpRequest request, out string? user)
    {
        user = null;
        var header = request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase) ? header[6..].Trim() : string.Empty;
        if (token.Length == 0)
            return true;
        lock (_tokens)
            return _tokens.TryGetValue(token, out user);
    }

    private static JsonNode? Copy(JsonNode? node)
    {
        var copy = node?.DeepClone();
        if (copy is JsonObject obj)
            foreach (var field in ServerFields)
                obj.Remove(field);
        return copy;
    }

    private static string Base(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    private IEnumerable<JsonNode> Menu(string? user) => List("menuItems").Where(m => user != null || m!["internal"]?.GetValue<bool>() != true)!;

    private JsonNode? MenuItem(int id, string? user) => Menu(user).FirstOrDefault(m => Int(m, "itemId") == id);

    private JsonNode? ContentOf(int menuId, string? user) =>
        MenuItem(menuId, user) == null ? null : List("contents").FirstOrDefault(c => Int(c, "menuItemId") == menuId);

    private JsonNode? Location(int id) => List("locations").FirstOrDefault(l => Int(l, "locationId") == id);

    private IEnumerable<JsonNode> EventsOf(JsonNode content) =>
        (content["eventIds"]?.AsArray() ?? new JsonArray()).Select(id => List("events").FirstOrDefault(e => Int(e, "id") == id!.GetValue<int>())).Where(e => e != null).OrderBy(e => e!["s"]!.GetValue<DateTime>())!;

    /// <summary>A content as ContentItemDto; its Content text is the HTML, the gallery's pictures or the map's locations.</summary>
    private JsonObject ContentDto(JsonNode content, HttpRequest request)
    {
        var dto = Copy(content)!.AsObject();
        dto.Remove("locationId");
        dto["content"] = Int(content, "contentType") switch
        {
            1 => new JsonArray((content["images"]?.AsArray() ?? new JsonArray()).Select(i => (JsonNode)new JsonObject
            {
                ["ImageUrl"] = $"{Base(request)}/images/{i!["file"]}",
                ["Copyright"] = i["copyright"]?.DeepClone()
            }).ToArray()).ToJsonString(),
            2 => new JsonArray((content["locationIds"]?.AsArray() ?? new JsonArray()).Select(id => Copy(Location(id!.GetValue<int>()))).ToArray()).ToJsonString(),
            _ => content["html"]?.GetValue<string>()
        };
        dto["location"] = Copy(Location(Int(content, "locationId")));
        dto["e"] = EventsOf(content).Any();
        return dto;
    }

    private static JsonNode BaseEvent(JsonNode e)
    {
        var dto = Copy(e)!.AsObject();
        dto.Remove("d");
        return dto;
    }

    private static IResult Json(JsonNode? node) => Results.Text(node?.ToJsonString() ?? "null", "application/json");

    private void Map(WebApplication app)
    {
        // Every content call sees public items without a token and internal ones with a valid token.
        void Content(string pattern, Func<HttpRequest, string?, IResult> handler, bool needsUser = false) =>
            app.MapGet(pattern, (HttpRequest request) => TryUser(request, out var user) && (!needsUser || user != null) ? handler(request, user) : Results.Unauthorized());

        app.MapPost("/Token", async (HttpRequest request) =>
        {
            // A token endpoint takes the credentials only as a form.
            if (!request.HasFormContentType)
                return Results.BadRequest();
            var form = await request.ReadFormAsync();
            var user = List("users").FirstOrDefault(u => u!["username"]?.GetValue<string>() == form["username"] && u["password"]?.GetValue<string>() == form["Password"]);
            if (form["grant_type"] != "password" || user == null)
                return Results.Unauthorized();
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            lock (_tokens)
                _tokens[token] = form["username"].ToString();
            var now = DateTime.UtcNow;
            return Json(new JsonObject
            {
                ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 3600, ["userName"] = form["username"].ToString(),
                [".issued"] = now.ToString("R"), [".expires"] = now.AddHours(1).ToString("R")
            });
        });

        Content("/Api/Content/GetServerTime", (_, _) => Results.Json(DateTime.Now), needsUser: true);
        Content("/Api/Content/GetTopMenu", (request, user) => Json(new JsonArray(Menu(user).Where(m => Int(m, "parentItemId") == 0).OrderBy(m => Int(m, "orderNo")).Select(Copy).ToArray())));
        Content("/Api/Content/GetSubMenuItems/{menuId:int}", (request, user) =>
            Json(new JsonArray(Menu(user).Where(m => Int(m, "parentItemId") == int.Parse((string)request.RouteValues["menuId"]!)).OrderBy(m => Int(m, "orderNo")).Select(Copy).ToArray())));
        Content("/Api/Content/GetMenuItem/{menuId:int}", (request, user) => Json(Copy(MenuItem(RouteId(request, "menuId"), user))));
        Content("/Api/Content/GetBaseContent/{menuId:int}", (request, user) =>
        {
            var content = ContentOf(RouteId(request, "menuId"), user);
            return Json(content == null ? null : new JsonObject
            {
                ["cId"] = Int(content, "contentId"), ["t"] = content["title"]?.DeepClone(), ["sd"] = content["shortDescription"]?.DeepClone(),
                ["lId"] = Int(content, "locationId"), ["e"] = EventsOf(content).Any()
            });
        });
        Content("/Api/Content/GetContent/{menuId:int}", (request, user) => ContentOf(RouteId(request, "menuId"), user) is { } content ? Json(ContentDto(content, request)) : Json(null));
        Content("/Api/Content/GetContentType/{menuId:int}", (request, user) => Json(ContentOf(RouteId(request, "menuId"), user)?["contentType"]?.DeepClone()));
        Content("/Api/Content/GetContentIfNewer/{menuId:int}", (request, user) =>
            ContentOf(RouteId(request, "menuId"), user) is { } content && Changed(content) > Since(request) ? Json(ContentDto(content, request)) : Json(null));
        Content("/Api/Content/GetLocation/{locationId:int}", (request, _) => Json(Copy(Location(RouteId(request, "locationId")))));
        Content("/Api/Content/GetLocationIfNewer/{locationId:int}", (request, _) =>
            Location(RouteId(request, "locationId")) is { } location && Changed(location) > Since(request) ? Json(Copy(location)) : Json(null));
        Content("/Api/Content/GetEvents/{menuId:int}", (request, user) =>
            Json(new JsonArray((ContentOf(RouteId(request, "menuId"), user) is { } content ? EventsOf(content) : Enumerable.Empty<JsonNode>()).Select(BaseEvent).ToArray())));
        Content("/Api/Content/GetEvent/{eventId:int}", (request, user) => Json(Copy(Event(RouteId(request, "eventId"), user))));
        Content("/Api/Content/GetEventIfNewer/{eventId:int}", (request, user) =>
            Event(RouteId(request, "eventId"), user) is { } e && Changed(e) > Since(request) ? Json(Copy(e)) : Json(null));
        Content("/Api/Content/GetCompleteContent", (request, user) =>
        {
            var menu = Menu(user).ToList();
            var contents = List("contents").Where(c => menu.Any(m => Int(m, "itemId") == Int(c, "menuItemId"))).ToList();
            return Json(new JsonObject
            {
                ["menuItems"] = new JsonArray(menu.Select(Copy).ToArray()),
                ["contentItems"] = new JsonArray(contents.Select(c => (JsonNode)ContentDto(c!, request)).ToArray()),
                ["locations"] = new JsonArray(List("locations").Select(Copy).ToArray()),
                ["events"] = new JsonArray(contents.SelectMany(EventsOf!).Distinct().Select(Copy).ToArray()),
                ["sliderImages"] = new JsonArray(SliderUrls(request).Select(u => (JsonNode)u).ToArray())
            });
        });
        Content("/Api/Content/GetSliderImages", (request, _) =>
        {
            // The app asks again on every start: the list comes only when it lacks the current set.
            var count = int.TryParse(request.Query["imageCount"], out var c) ? c : 0;
            var changed = !DateTime.TryParse(request.Query["lastUpdate"], CultureInfo.InvariantCulture, out var lastUpdate) || lastUpdate < _started;
            var urls = SliderUrls(request);
            return Results.Json(changed || count != urls.Count ? urls : new List<string>());
        });

        app.MapPost("/Api/Account/RegisterDevice", (HttpRequest request, JsonObject registration) =>
        {
            lock (_registrations)
                _registrations[registration["registerGuid"]!.GetValue<Guid>()] = registration;
            Record("Registrierung", registration);
            return Results.Json(new { success = true, message = "Ihre Registrierung ist eingegangen.", state = 0 });
        });
        Content("/Api/Account/CheckRegistration/{registerGuid:guid}", (request, _) =>
        {
            JsonObject? registration;
            lock (_registrations)
                _registrations.TryGetValue(Guid.Parse((string)request.RouteValues["registerGuid"]!), out registration);
            if (registration == null)
                return Results.Json(new { success = false, state = 0 });
            string Field(JsonNode? node, string name) => node?[name]?.GetValue<string>()?.Trim().ToLowerInvariant() ?? string.Empty;
            var participant = List("participants").FirstOrDefault(p => Field(p, "firstname") == Field(registration, "firstname")
                && Field(p, "lastname") == Field(registration, "lastname") && Field(p, "phoneSuffix") == Field(registration, "phoneSuffix"));
            if (participant == null)
                return Results.Json(new { success = false, message = "Keine passende Anmeldung gefunden.", state = 2 });

            // The device gets a user of its own, whose credentials then log in.
            var username = $"{Field(participant, "firstname")}.{Field(participant, "lastname")}";
            var password = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
            lock (_data)
                List("users").Add(new JsonObject { ["username"] = username, ["password"] = password });
            return Results.Json(new { success = true, message = $"{username}|{password}", state = 1 });
        });
        app.MapPost("/Api/Account/UpdateUserInfo", (HttpRequest request, JsonObject userInfo) =>
        {
            if (!TryUser(request, out var user) || user == null)
                return Results.Unauthorized();
            Record("Benutzerinfo " + user, userInfo);
            return Results.Json(new { success = true });
        });

        app.MapPost("/Api/Security/EmergencyCall", (HttpRequest request, JsonObject emergency) => Secured(request, "Notruf", emergency, () => Results.Ok()));
        app.MapPost("/Api/Security/SendMessageResponse", (HttpRequest request, JsonObject response) => Secured(request, "Nachricht", response, () => Results.Ok(), needsUser: false));
        app.MapPost("/Api/Security/SendSecurityResponse", (HttpRequest request, JsonObject response) =>
            Secured(request, "Sicherheitsstatus", response, () => Results.Json(Int(response, "securityMessageId") == Int(_data["security"], "lastSecurityMessageId"))));
        Content("/Api/Security/GetBaseInformation", (_, _) => Json(_data["security"]?.DeepClone()), needsUser: true);

        app.MapGet("/images/{file}", (string file) =>
        {
            var path = Path.Combine(_folder, "images", Path.GetFileName(file));
            return File.Exists(path) ? Results.File(path, "image/jpeg") : Results.NotFound();
        });
    }

    private IResult Secured(HttpRequest request, string kind, JsonObject body, Func<IResult> answer, bool needsUser = true)
    {
        if (!TryUser(request, out var user) || (needsUser && user == null))
            return Results.Unauthorized();
        Record($"{kind} {user}", body);
        return answer();
    }

    private JsonNode? Event(int id, string? user) =>
        List("contents").Where(c => MenuItem(Int(c, "menuItemId"), user) != null).SelectMany(EventsOf).FirstOrDefault(e => Int(e, "id") == id);

    private static int RouteId(HttpRequest request, string name) => int.Parse((string)request.RouteValues[name]!, CultureInfo.InvariantCulture);

    private static DateTime Since(HttpRequest request) =>
        DateTime.TryParse(request.Query["lastChange"], CultureInfo.InvariantCulture, out var since) ? since : DateTime.MinValue;

    private List<string> SliderUrls(HttpRequest request) =>
        (_data["sliderImages"]?.AsArray() ?? new JsonArray()).Select(f => $"{Base(request)}/images/{f}?width={request.Query["width"]}").ToList();
}
