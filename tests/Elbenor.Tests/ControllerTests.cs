/*
 * Checks the app's controllers and services one at a time against a TestServer, resolving them
 * from a phone started from that server. Stored menus, contents and events go through
 * DataController, and AgeContent rewrites the database file so that a content's last check looks
 * older. The security, emergency, message, token and registration rules go through their
 * interfaces, and the server's recorded requests are read back with Records. Some tests also drive
 * the phone with Run and WaitFor, so the controllers see the state the views leave behind.
 */
using Elbenor.Controller;
using Elbenor.Dto;
using Elbenor.Enums;
using Elbenor.Models;
using Elbenor.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Devices.Sensors;
using Refit;
using SQLite;
using Location = Microsoft.Maui.Devices.Sensors.Location;
using MenuItem = Elbenor.Models.MenuItem;

namespace Elbenor.Tests;

/// <summary>
/// The rules the jobs rest on: caches and update windows, stored queries, the security and
/// message rules, the token cache and the registration check.
/// </summary>
public sealed class ControllerTests : IDisposable
{
    /// <summary>
    /// Sets the first server content's lastChange to the start of 2020. The cache test moves its
    /// stored copy to either side of that date: eleven minutes ago keeps the copy, 2019 replaces
    /// it.
    /// </summary>
    private readonly TestServer _server = new(data => data["contents"]![0]!["lastChange"] = "2020-01-01T00:00:00");

    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets its own server and
    /// disposes it here.
    /// </summary>
    public void Dispose() => _server.Dispose();

    /// <summary>
    /// Resolves from the given phone's container, so the test gets the registrations that phone's
    /// pages use.
    /// </summary>
    private static T Get<T>(Android.Host.Device phone) => phone.Services.GetRequiredService<T>();

    /// <summary>
    /// The app's database file. AgeContent and the fresh-database step in the DataController test
    /// open or delete it directly.
    /// </summary>
    private static string DatabasePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elbenor.db3");

    /// <summary>Sets when a stored content was last checked, as if time had passed.</summary>
    private static void AgeContent(int menuId, DateTime lastChange)
    {
        // A separate sqlite-net connection on the same file. The true argument makes sqlite-net
        // store DateTime values as ticks, and the using closes the file before the test goes on.
        using var db = new SQLiteConnection(DatabasePath, true);
        // Rewrites LastChange on every ContentItem row of that menu; rows of other menus keep
        // theirs.
        db.Execute("UPDATE ContentItem SET LastChange=? WHERE MenuItemId=?", lastChange, menuId);
    }

    /// <summary>
    /// After one online visit, the page's events, map and sub-menu all come back offline from the
    /// database.
    /// </summary>
    [Fact]
    public void VisitedPage_IsShownFromTheCacheOffline()
    {
        var phone = _server.Phone();
        phone.Run("tap Aktuelles");
        phone.WaitFor("Web: Zur Anreise");
        phone.Run("back");
        // Waits up to five seconds, without asserting, until menu 1's three events are stored;
        // going offline earlier could leave them out of the database.
        SpinWait.SpinUntil(() => Get<DataController>(phone).GetEvents(1).Result.Count == 3, 5000);

        phone.Run("offline");
        phone.Run("tap Aktuelles");
        var screen = phone.WaitFor("Web: Zur Anreise");
        Assert.Contains("# 15.05.2027\n> 15:00 | Begegnung | Gruppentreffen\n> 21:00 | Prozession | Lichterprozession", screen);
        Assert.Contains("Karte: Basilika", screen);
        Assert.Contains("> Unterkunft\n> Anreise", screen);
    }

    /// <summary>
    /// The stored copy is served as long as its last check is under ten minutes old. After that it
    /// is replaced only when the server's lastChange is later than the copy's.
    /// </summary>
    [Fact]
    public async Task GetContent_UsesTheCacheForTenMinutes_ThenTakesOnlyNewerContent()
    {
        var phone = _server.Phone();
        var content = Get<IContentController>(phone);
        // Stores a copy with a title the server does not have, so the result shows whether the
        // cache or the server answered.
        await Get<DataController>(phone).CreateOrUpdateContentItem(new ContentItem { ContentId = 101, MenuItemId = 1, Title = "Alt", Content = "<p>alt</p>" });
        Assert.Equal("Alt", (await content.GetContent(1))!.Title);

        // Older than ten minutes, but the server's content (2020) is not newer: the cache stays
        // and counts as checked again.
        AgeContent(1, DateTime.Now.AddMinutes(-11));
        Assert.Equal("Alt", (await content.GetContent(1))!.Title);
        // The refreshed LastChange is polled rather than read once, since it may be written after
        // GetContent returns; it passes once the value is within a minute of now.
        Assert.True(SpinWait.SpinUntil(() => DateTime.Now - Get<DataController>(phone).GetContent(1).Result!.LastChange < TimeSpan.FromMinutes(1), 5000));

        // 1 January 2019 is before the server's 2020 lastChange, so GetContent fetches the
        // server's content, titled Willkommen, in place of Alt.
        AgeContent(1, new DateTime(2019, 1, 1));
        Assert.Equal("Willkommen", (await content.GetContent(1))!.Title);
    }

    /// <summary>
    /// Covers parent and child queries, content type lookup, event links and their order, and a
    /// first load on a database that does not exist yet.
    /// </summary>
    [Fact]
    public async Task DataController_QueriesFollowParentsLinksAndOrder()
    {
        var data = Get<DataController>(_server.Phone());
        await data.CreateOrUpdateMenuItem(new MenuItem { ItemId = 51, ParentItemId = 50, OrderNo = 2, Label = "B" });
        await data.CreateOrUpdateMenuItem(new MenuItem { ItemId = 52, ParentItemId = 50, OrderNo = 1, Label = "A" });
        await data.CreateOrUpdateMenuItem(new MenuItem { ItemId = 53, ParentItemId = 51, OrderNo = 1, Label = "C" });
        // Only children of 50 come back, ordered by OrderNo: A (1) before B (2). C belongs to 51.
        Assert.Equal(new[] { "A", "B" }, (await data.GetSubMenuItems(50)).Select(m => m.Label));
        // Deleting 50's children leaves C, the child of 51, in place, so the delete reaches one
        // level only.
        await data.DeleteSubMenuItems(50);
        Assert.Empty(await data.GetSubMenuItems(50));
        Assert.Single(await data.GetSubMenuItems(51));

        // A menu with no content has no type, and null comes back rather than a default.
        Assert.Null(await data.GetContentType(77));
        await data.CreateOrUpdateContentItem(new ContentItem { ContentId = 97, MenuItemId = 77, ContentType = ContentType.Map });
        Assert.Equal(ContentType.Map, await data.GetContentType(77));

        await data.CreateOrUpdateBaseEvent(new BaseEvent { EventId = 91, Start = new DateTime(2027, 5, 2) });
        await data.CreateOrUpdateBaseEvent(new BaseEvent { EventId = 92, Start = new DateTime(2027, 5, 1) });
        await data.CreateOrUpdateBaseEvent(new BaseEvent { EventId = 93, Start = new DateTime(2027, 4, 1) });
        await data.InsertMenuItemEvent(new MenuItemEvent { MenuItemId = 77, EventId = 91 });
        await data.InsertMenuItemEvent(new MenuItemEvent { MenuItemId = 77, EventId = 92 });
        await data.InsertMenuItemEvent(new MenuItemEvent { MenuItemId = 78, EventId = 93 });
        // Events come in start order and only through their links: 92 (1 May) before 91 (2 May).
        // 93 starts earlier still but is linked to menu 78.
        Assert.Equal(new[] { 92, 91 }, (await data.GetEvents(77)).Select(e => e.EventId));

        // Two views loading at once from a database not made yet both wait for its tables.
        SQLiteAsyncConnection.ResetPool();
        // The pattern also catches files named after the database plus a suffix. ResetPool drops
        // sqlite-net's pooled connections first, so no open connection keeps the old file in use.
        foreach (var file in Directory.GetFiles(Path.GetDirectoryName(DatabasePath)!, "Elbenor.db3*"))
            File.Delete(file);
        var fresh = new DataController();
        // Both queries start together on the new controller, and the test passes only if neither
        // fails on a missing table.
        await Task.WhenAll(fresh.GetTopMenuItems(), fresh.GetEvents(77));
    }

    /// <summary>
    /// The id is reused for calls within 65 minutes of EmergencyTime, and the alarm sends
    /// follow-ups only within an hour of it.
    /// </summary>
    [Fact]
    public async Task EmergencyCall_KeepsItsIdFor65Minutes_AndTheServiceFollowsUpOnlyWithinTheHour()
    {
        var phone = _server.LoggedInPhone();
        var security = Get<ISecurityController>(phone);
        var settings = Get<ISettingService>(phone);

        // On a phone west of Greenwich, too, a call right after the first keeps its id.
        var zone = Environment.GetEnvironmentVariable("TZ");
        // ClearCachedData makes TimeZoneInfo read TZ again, so the local zone is New York's for
        // these calls. The finally restores the old value even if a call throws.
        Environment.SetEnvironmentVariable("TZ", "America/New_York");
        TimeZoneInfo.ClearCachedData();
        Guid first;
        try
        {
            await security.SendEmergencyCall(null, true);
            first = settings.EmergencyGuid;
            await security.SendEmergencyCall(null);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
        Assert.Equal(first, settings.EmergencyGuid);
        // A call made without a location sends zero for both coordinates.
        Assert.Contains("\"longitude\":0,\"latitude\":0", _server.Records("Notruf")[0]);
        // EmergencyTime is in UTC. 64 minutes back is inside 65 and keeps the id; 66 minutes back
        // is past it and makes a new one.
        settings.EmergencyTime = DateTime.UtcNow.AddMinutes(-64);
        await security.SendEmergencyCall(null);
        Assert.Equal(first, settings.EmergencyGuid);
        settings.EmergencyTime = DateTime.UtcNow.AddMinutes(-66);
        await security.SendEmergencyCall(null);
        Assert.NotEqual(first, settings.EmergencyGuid);

        // With the location allowed, the alarm's service sends nothing after an hour; within it,
        // any position, here south of the equator and west of Greenwich.
        phone.Run("tap Notruf");
        // yes grants the location and no declines the emergency question, so this tap sends
        // nothing and only leaves the permission granted.
        phone.Run("yes");
        phone.Run("no");
        phone.Run("gps 50.7 6.1");
        // At 61 minutes, past the hour, the first alarm sends nothing.
        settings.EmergencyTime = DateTime.UtcNow.AddMinutes(-61);
        phone.Run("alarm");
        settings.EmergencyTime = DateTime.UtcNow;
        phone.Run("gps -34.6 -58.4");
        phone.Run("alarm");
        // Five records: four from SendEmergencyCall and one from the second alarm. The half-second
        // sleep gives any late sixth record time to arrive before the count is checked.
        SpinWait.SpinUntil(() => _server.Records("Notruf").Count == 5, 10000);
        Thread.Sleep(500);
        var calls = _server.Records("Notruf");
        Assert.Equal(5, calls.Count);
        // The last record carries the second position, with longitude before latitude and both
        // signs kept.
        Assert.Contains("\"longitude\":-58.4,\"latitude\":-34.6", calls[4]);
    }

    /// <summary>
    /// An answer is stored only once the server accepts it. Reading a non-danger state clears the
    /// stored answer, and offline gives a fixed message.
    /// </summary>
    [Fact]
    public async Task SecurityResponse_IsKeptOnlyWhenTheServerAcceptsIt()
    {
        var phone = _server.LoggedInPhone();
        var security = Get<ISecurityController>(phone);
        var settings = Get<ISettingService>(phone);

        // The server refuses an answer to message 6, so neither the id nor the state is stored.
        var result = await security.SetSecurityResponse(SecurityResponseState.Safe, 6);
        Assert.False(result.Success);
        Assert.Equal("Es ist ein Fehler beim Melden ihres Status aufgetreten.", result.Message);
        Assert.Equal(SecurityResponseState.NoResponse, settings.CurrentSecurityResponseState);

        // Message 7 is accepted together with a position, and both its id and the state are
        // stored.
        await security.SetSecurityResponse(SecurityResponseState.NotSafe, 7, 50.1m, 6.2m);
        Assert.Equal(7, settings.LastAnsweredSecurityMessageId);
        Assert.Equal(SecurityResponseState.NotSafe, settings.CurrentSecurityResponseState);

        // A state other than danger clears the answer; the contact person's phone is kept.
        var information = await security.GetSecurityInformation();
        Assert.Equal(SecurityState.Warning, information!.SecurityState);
        Assert.Equal(SecurityResponseState.NoResponse, settings.CurrentSecurityResponseState);
        Assert.Equal("+49 170 1234567", settings.PhoneContactPerson);

        // Offline, the report fails with a message asking for an internet connection, and the
        // information call returns null rather than throwing.
        phone.Run("offline");
        result = await security.SetSecurityResponse(SecurityResponseState.Safe, 7);
        Assert.False(result.Success);
        Assert.Equal("Sie benötigen eine Internetverbindung zum Melden des Status.", result.Message);
        Assert.Null(await security.GetSecurityInformation());
    }

    /// <summary>
    /// Message fields are parsed from the notification keys, and a received report is sent only
    /// while online.
    /// </summary>
    [Fact]
    public async Task NotificationData_IsParsed_AndReportedOnlyOnline()
    {
        var phone = _server.Phone();
        var messages = new MessageController();

        // Keys are read by name: id, title, body, Type with a capital T, and openItem, which
        // becomes RelatedItem.
        var message = await messages.GetMessageFromNotificationData(new Dictionary<string, string>
        {
            ["id"] = "9", ["title"] = "Achtung", ["body"] = "Text", ["Type"] = "Security", ["openItem"] = "3"
        });
        Assert.Equal((9, "Achtung", "Text", MessageType.Security, 3), (message.MessageId, message.Title, message.Content, message.MessageType, message.RelatedItem));
        // Type matching is case-sensitive, so security in lower case falls back to News.
        Assert.Equal(MessageType.News, (await messages.GetMessageFromNotificationData(new Dictionary<string, string> { ["id"] = "10", ["Type"] = "security" })).MessageType);

        phone.Run("offline");
        // The offline message is parsed but not reported.
        await messages.GetMessageFromNotificationData(new Dictionary<string, string> { ["id"] = "11" });
        // Each record maps to 9 if it names message 9 and to 10 otherwise. A record for 11 would
        // therefore add a third entry and fail the comparison.
        Assert.Equal(new[] { 9, 10 }, _server.Records("Nachricht").Select(r => r.Contains("\"messageId\":9") ? 9 : 10));
    }

    /// <summary>
    /// Without credentials no token is fetched. A token, once fetched, is shared by every instance,
    /// and a wrong password throws.
    /// </summary>
    [Fact]
    public async Task AuthToken_NeedsCredentials_IsCachedForEveryInstance_AndARefusedLoginThrows()
    {
        var phone = _server.Phone();
        var request = new HttpRequestMessage();
        // With no username or password stored, null comes back and nothing throws.
        Assert.Null(await new AuthTokenService().GetBearerTokenAsync(request));

        var settings = Get<ISettingService>(phone);
        settings.Username = "pilger";
        settings.Password = "wallfahrt2027";
        // Later instances get the same token, because it sits in the phone's IMemoryCache under
        // AuthBearerToken.
        var token = await new AuthTokenService().GetBearerTokenAsync(request);
        Assert.NotNull(token);
        Assert.Equal(token, await new AuthTokenService().GetBearerTokenAsync(request));
        Assert.Equal(token, Get<IMemoryCache>(phone).Get<string>("AuthBearerToken"));

        // With a wrong password, the overload that takes credentials throws Refit's ApiException
        // carrying 401 rather than returning null.
        var refused = await Assert.ThrowsAsync<ApiException>(() => new AuthTokenService().GetBearerTokenAsync("pilger", "falsch"));
        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    /// <summary>
    /// Covers the server's three answers, the ten-minute pause between checks, the offline case,
    /// and how the main page handles a declined id.
    /// </summary>
    [Fact]
    public async Task RegistrationCheck_AcceptsAMatch_DeclinesOthers_LeavesUnknownOpen_AndWaitsTenMinutes()
    {
        // A folder of its own keeps this phone's stored settings apart from other tests and
        // carries them over to the second phone below.
        var folder = Directory.CreateTempSubdirectory("elbenor-phone").FullName;
        var phone = _server.Phone(folder);
        var content = Get<IContentController>(phone);
        var settings = Get<ISettingService>(phone);
        var cache = Get<IMemoryCache>(phone);
        var api = Get<IElbenorApi>(phone);

        // The main page checked at start, so a check within ten minutes is not made.
        settings.RegisterGuid = Guid.NewGuid().ToString("N");
        // The RegistrationChecked entry cached by the start-up check is still present, so the
        // result is Error without asking the server.
        Assert.Equal(ResultState.Error, (await content.CheckRegistration(null, null)).State);

        // Removing RegistrationChecked ends the ten-minute pause, so the next call asks the
        // server.
        cache.Remove("RegistrationChecked");
        var open = await content.CheckRegistration(null, null);
        // An id the server has never seen is Open: not a success, and not declined either.
        Assert.Equal((false, (int)RegistrationState.Open), (open.Success, open.State));

        var declined = Guid.NewGuid();
        // The server declines a registration with these details under this id.
        await api.RegisterDevice(new RegistrationDto { RegisterGuid = declined, Firstname = "Max", Lastname = "Fremd", PhoneSuffix = "1" });
        settings.RegisterGuid = declined.ToString("N");
        cache.Remove("RegistrationChecked");
        Assert.Equal((int)RegistrationState.Declined, (await content.CheckRegistration(null, null)).State);

        var accepted = Guid.NewGuid();
        // These details are accepted. The stored username is first and last name in lower case
        // joined by a dot: Anna Muster becomes anna.muster.
        await api.RegisterDevice(new RegistrationDto { RegisterGuid = accepted, Firstname = "Anna", Lastname = "Muster", PhoneSuffix = "4711" });
        settings.RegisterGuid = accepted.ToString("N");
        cache.Remove("RegistrationChecked");
        Assert.True((await content.CheckRegistration(null, null)).Success);
        Assert.Equal("anna.muster", settings.Username);

        // Offline the check ends in Error, the same state as the paused case.
        phone.Run("offline");
        cache.Remove("RegistrationChecked");
        Assert.Equal(ResultState.Error, (await content.CheckRegistration(null, null)).State);

        // The main page forgets a declined registration and says so.
        settings.Username = string.Empty;
        settings.RegisterGuid = declined.ToString("N");
        // A second phone on the same folder reads these settings at start, so its main page checks
        // the declined id.
        phone = _server.Phone(folder);
        Assert.Contains("<Toast: Ihre Freischaltung für den internen Bereich wurde abgelehnt!>", phone.WaitFor("abgelehnt!"));
        // The declined id is cleared, so later checks no longer ask about it.
        Assert.Equal(string.Empty, Get<ISettingService>(phone).RegisterGuid);
    }
}
