/*
 * Runs the app's jobs end to end on an Android.Host phone started from a TestServer. Each test
 * sends text commands through Run, such as tap, back, offline, gps, push and alarm, and reads the
 * rendered screen as text from Run, WaitFor or Screen. The requests the app makes are read back
 * from the server's Records by kind, while the phone's Page, Services and Dialogs expose its
 * state. Field reaches private page fields where the screen text shows too little, such as a row
 * height or a refresh flag.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Android.Content;
using Android.Host;
using Elbenor.Controller;
using Elbenor.Platforms.Android.Services;
using Elbenor.Services;
using Elbenor.Views;
using FFImageLoading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace Elbenor.Tests;

/// <summary>
/// One test a job of the app, run as a user runs it: from the phone's start, against the server.
/// </summary>
public sealed class JobTests : IDisposable
{
    private readonly TestServer _server = new();

    public void Dispose() => _server.Dispose();

    /// <summary>
    /// Reads a page's private instance field by its name. A wrong name yields null from GetField,
    /// and the call then fails with a NullReferenceException.
    /// </summary>
    internal static T Field<T>(Page page, string name) =>
        (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(page);

    [Fact]
    public void Start_ShowsMenuAndTopImage_RefreshesSliderImages_AndStoresPushToken()
    {
        // A folder of its own lets the second phone at the end start on the slider pictures saved
        // here.
        var folder = Directory.CreateTempSubdirectory("elbenor-phone").FullName;
        var phone = _server.Phone(folder);

        var screen = phone.WaitFor("Bild: topimage.jpg (1200x600)");
        Assert.Contains("| Aktuelles", screen);
        Assert.Contains("| Orte", screen);
        Assert.DoesNotContain("Intern", screen);
        // 392 units wide, the 1200x600 picture is 196 high: 28 of the page's 698.
        Assert.Equal(28, Field<RowDefinition>(phone.Page, "TopRowDefinition").Height.Value);
        // Start-up stores a push token in the settings.
        Assert.False(string.IsNullOrEmpty(phone.Services.GetRequiredService<ISettingService>().PushToken));

        var slider = Path.Combine(FileSystem.AppDataDirectory, "Slider");
        // The slider pictures are saved after the page shows, so the test waits up to ten seconds
        // for both files.
        SpinWait.SpinUntil(() => Directory.Exists(slider) && Directory.GetFiles(slider).Length == 2, 10000);
        Assert.Equal(new[] { "slider1.jpg", "slider2.jpg" }, Directory.GetFiles(slider).Select(Path.GetFileName).Order());

        // A second start on the same folder shows a saved slider picture. Either of the two may
        // appear, so the pattern allows both sizes.
        Assert.Matches(@"Bild: slider[12]\.jpg \(1600x[89]00\)", _server.Phone(folder).WaitFor("(1600x"));
    }

    [Fact]
    public void MenuItem_OpensThePageOfItsContentType_AndOfflineAnUnknownItemGivesAToast()
    {
        var phone = _server.Phone();

        // Bilder and Aktuelles have different content types, so each opens its own page type.
        phone.Run("tap Bilder");
        Assert.IsType<GalleryContentPage>(phone.Page);
        phone.Run("back");
        phone.Run("tap Aktuelles");
        Assert.IsType<StandardContentPage>(phone.Page);
        phone.Run("back");

        phone.Run("offline");
        // Orte was never opened on this phone, so offline the app stays on the main page and shows
        // a toast.
        var screen = phone.Run("tap Orte");
        Assert.IsType<MainPage>(phone.Page);
        Assert.Contains("<Toast: Die Navigation ist leider nicht möglich. Bitte überprüfen Sie Ihre Internetverbindung.>", screen);
    }

    [Fact]
    public void StandardPage_ShowsBodyEventsSubMenuAndMap_AndFollowsItsLinks()
    {
        var phone = _server.Phone();
        phone.Run("tap Aktuelles");

        var screen = phone.WaitFor("Web: Zur Anreise oder Webseite .");
        Assert.Contains("Willkommen", screen);
        // Events are grouped under one heading per date, in start order.
        Assert.Contains("# 14.05.2027\n> 10:00 | Gottesdienst | Eröffnung\n# 15.05.2027\n> 15:00 | Begegnung | Gruppentreffen\n> 21:00 | Prozession | Lichterprozession", screen);
        Assert.Contains("> Unterkunft\n> Anreise", screen);
        Assert.Contains("Karte: Basilika", screen);

        // A pin shows its name and address, and Route opens walking directions to the pin's
        // coordinates.
        screen = phone.Run("pin Basilika");
        Assert.Contains("Basilika, Domplatz 1, 52062 Aachen", screen);
        Assert.Contains("<Karte: Basilika 50.7747,6.0839 (Walking)>", phone.Run("tap Route"));

        Assert.Contains("<geöffnet: https://www.pilgrim-info.example>", phone.Run("link https://www.pilgrim-info.example"));
        Assert.Contains("=== Gerät registrieren", phone.Run("link elbenor://Page/Register"));
        phone.Run("back");
        phone.Run("link elbenor://Item/11");
        Assert.Contains("Veranstaltung am 13.05.2027\n> 08:00 | Reise | Abfahrt", phone.WaitFor("Web: Abfahrt um 8 Uhr."));
        phone.Run("back");

        // Refreshing reloads the page, and the RefreshView's flag is off again afterwards.
        screen = phone.Run("refresh");
        Assert.Contains("Lichterprozession", screen);
        Assert.False(Field<RefreshView>(phone.Page, "RefreshView").IsRefreshing);
    }

    [Fact]
    public void Gallery_ShowsThumbnails_OpensThePictureFullScreen_AndRebuildsOnRotation()
    {
        var phone = _server.Phone();
        phone.Run("tap Bilder");
        // Portrait thumbnails are 128-square crops. The wait is for the last of the four.
        var screen = phone.WaitFor("gallery4.jpg?width=128&height=128&mode=crop (1200x900)");
        Assert.Contains("» Bild: " + _server.Url + "/images/gallery1.jpg?width=128&height=128&mode=crop (1200x800)", screen);

        // Full screen asks for 2792 with mode max and shows the photographer and the picture's
        // place among the four.
        screen = phone.Run("tap gallery2.jpg");
        Assert.Contains("(Vollbild)", screen);
        Assert.Contains("Bild: " + _server.Url + "/images/gallery2.jpg?width=2792&height=2792&mode=max\nFoto: Peter Roth\n(2 von 4)", screen);

        // Tapping this control returns to the gallery page.
        screen = phone.Run("tap \ue019");
        Assert.StartsWith("=== Bilder\n", screen);

        // Rotating rebuilds the grid with the landscape size of 137.
        Assert.Contains("gallery1.jpg?width=137&height=137&mode=crop", phone.Run("rotate"));

        // A closed page is let go, so it no longer rebuilds on rotation.
        var closed = Closed(phone);
        // Collect, run finalisers, then collect again, so anything released only by a finaliser is
        // gone too.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        Assert.False(closed.IsAlive);
    }

    /// <summary>
    /// Kept out of line, so no local in the test method holds the page strongly while it is
    /// collected.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference Closed(Android.Host.Device phone)
    {
        // Only a weak reference leaves this method.
        var page = new WeakReference(phone.Page);
        phone.Run("back");
        return page;
    }

    [Fact]
    public void MapPage_ShowsPinsPerType_AndTheTappedPlacesInfo()
    {
        var phone = _server.Phone();
        // The map lists all three pins.
        var screen = phone.Run("tap Orte");
        Assert.Contains("Karte: Basilika, Zeltlager, Pilgerbüro", screen);

        screen = phone.Run("pin Basilika");
        // The tapped pin's panel lists its name, address and a Route button. Its number opens as
        // tel: and its website opens as given.
        Assert.Contains("Basilika\nDomplatz 1, 52062 Aachen\n[Route]", screen);
        Assert.Contains("<geöffnet: tel:+49 241 123456>", phone.Run("tap +49 241 123456"));
        Assert.Contains("<geöffnet: https://www.basilika.example>", phone.Run("tap https://www.basilika.example"));
        Assert.Contains("<Karte: Basilika 50.7747,6.0839 (Walking)>", phone.Run("tap Route"));

        // A website without a scheme opens as http; back on the page, its pins are there once.
        phone.Run("pin Zeltlager");
        Assert.Contains("<geöffnet: http://www.zeltlager.example>", phone.Run("tap www.zeltlager.example"));
        // Leaves the map through a push message. The trailing newline in the next check makes sure
        // the pin list ends after Pilgerbüro.
        phone.Run("push id=6;title=Hallo;body=Neu;Type=News;openItem=11");
        phone.Run("open");
        phone.WaitFor("Web: Abfahrt um 8 Uhr.");
        Assert.Contains("Karte: Basilika, Zeltlager, Pilgerbüro\n", phone.Run("back"));
    }

    [Fact]
    public void EventDetail_ShowsTheEvent_AndExportsItToTheCalendar()
    {
        var phone = _server.Phone();
        phone.Run("tap Aktuelles");
        // Waits for the events to load before tapping one.
        phone.WaitFor("Lichterprozession");
        phone.Run("tap Lichterprozession");

        var screen = phone.WaitFor("Web: Kerzen mitbringen.");
        Assert.Contains("=== Veranstaltung | Prozession", screen);
        // Date, then start and end time.
        Assert.Contains("Lichterprozession\n15.05.2027\n21:00 - 22:30", screen);
        Assert.Contains("Basilika, Domplatz 1, 52062 Aachen", screen);
        Assert.Contains("Karte: Basilika", screen);
        Assert.Contains("<Karte: Basilika 50.7747,6.0839 (Walking)>", phone.Run("tap Route"));

        // The export writes event.ics to the cache folder and opens it. Commas in the location are
        // escaped with backslashes, as iCalendar text requires.
        var ics = Path.Combine(FileSystem.CacheDirectory, "event.ics");
        Assert.Contains($"<geöffnet: {ics} (Veranstaltung)>", phone.Run("tap In den Kalender kopieren"));
        Assert.Contains("SUMMARY:Lichterprozession", File.ReadAllText(ics));
        Assert.Contains("LOCATION:Basilika\\, Domplatz 1\\, 52062 Aachen", File.ReadAllText(ics));

        // Subscribing offers the calendar link: copy it, with a toast, or open it in the browser.
        Assert.Contains("<Auswahl: Kalender Link: [Link in die Zwischenablage kopieren] [Link im Browser öffnen] [Abbrechen]>", phone.Run("tap Kalender abonnieren"));
        screen = phone.Run("choose Link in die Zwischenablage kopieren");
        Assert.Contains("<kopiert: https://www.events-calendar.example/calendar.ics>", screen);
        Assert.Contains("<Toast: Link kopiert>", screen);
        phone.Run("tap Kalender abonnieren");
        Assert.Contains("<Browser: https://www.events-calendar.example/calendar.ics>", phone.Run("choose Link im Browser öffnen"));

        Assert.Contains("Lichterprozession\n15.05.2027", phone.Run("refresh"));

        // The venue's website without a scheme opens as http.
        phone.Run("back");
        // Gruppentreffen's venue is Zeltlager, whose website has no scheme.
        phone.Run("tap Gruppentreffen");
        phone.WaitFor("Karte: Zeltlager");
        phone.Run("pin Zeltlager");
        Assert.Contains("<geöffnet: http://www.zeltlager.example>", phone.Run("tap www.zeltlager.example"));

        // Details that cannot be loaded end the loading with a notice.
        phone.Run("back");
        // Offline the details fail: a toast appears and the (lädt) loading marker is gone from the
        // screen.
        phone.Run("offline");
        screen = phone.Run("tap Eröffnung");
        Assert.Contains("<Toast: Die Veranstaltung konnte nicht geladen werden.>", screen);
        Assert.DoesNotContain("(lädt)", screen);
    }

    [Fact]
    public void SecurityPanel_ShowsTheDanger_AsksOnAMenuTap_AndKeepsTheAnswer()
    {
        // A server of its own whose data sets security state 2 with a message, which the page
        // shows as acute danger. The using disposes it with the test.
        using var server = new TestServer(data =>
        {
            data["security"]!["securityState"] = 2;
            data["security"]!["lastSecurityMessage"] = "Bitte den Platz räumen.";
        });
        var phone = server.LoggedInPhone();
        var screen = phone.Screen();
        Assert.Contains("Akute Gefahrensituation:\nBitte den Platz räumen.\nStatus: \n[Ich bin sicher.]\n[Ich bin nicht sicher!]", screen);

        // In danger, a menu tap first asks for the status; yes answers safe, and the page opens
        // after that.
        Assert.Contains("<Frage: Sicherheit: Wie ist Ihr aktueller Sicherheitsstatus? [Ich bin sicher] [Ich bin nicht sicher]>", phone.Run("tap Aktuelles"));
        phone.Run("yes");
        Assert.IsType<StandardContentPage>(phone.Page);
        // Exactly one report is sent, for message 7.
        Assert.Contains("\"securityMessageId\":7,\"state\":\"safe\"", Assert.Single(server.Records("Sicherheitsstatus")));

        screen = phone.Run("back");
        // The answer is kept and shown with a button to change it.
        Assert.Contains("Status: \nIch bin sicher!\n[Ändern]", screen);
        phone.Run("gps 50.1 6.2");
        phone.Run("tap Ändern");
        // no answers not safe: the loading notice appears first, then the location question.
        Assert.Contains("<Laden: Melde Sicherheitsstatus...>\n<Frage: Standort: Elbenor den Zugriff auf den Standort erlauben? [Zulassen] [Ablehnen]>", phone.Run("no"));
        // Denied, the report goes without a position; allowed, the next one carries the phone's.
        screen = phone.Run("no");
        Assert.Contains("Status: \nIch bin nicht sicher!\n[Ändern]", screen);
        Assert.DoesNotContain("<Laden:", screen);
        // Denied, the report carries zero for both coordinates.
        Assert.Contains("\"state\":\"notSafe\",\"longitude\":0,\"latitude\":0", server.Records("Sicherheitsstatus")[1]);
        phone.Run("tap Ändern");
        phone.Run("no");
        phone.Run("yes");
        // Allowed, gps 50.1 6.2 is sent as longitude 6.2 and latitude 50.1.
        Assert.Contains("\"state\":\"notSafe\",\"longitude\":6.2,\"latitude\":50.1", server.Records("Sicherheitsstatus")[2]);
    }

    [Fact]
    public void EmergencyCall_FromTheToolbar_AsksForTheLocation_CallsTheContactPerson_AndTheAlarmFollowsUp()
    {
        var phone = _server.LoggedInPhone();
        // Logged in, the main page shows the server's current warning.
        Assert.Contains("Aktueller Warnhinweis:\nGewitterwarnung am Nachmittag.", phone.Screen());

        phone.Run("gps 50.93 6.95");
        // The order is location question, then the emergency question, then the dialer with the
        // contact person's number.
        Assert.Contains("<Frage: Standort: Elbenor den Zugriff auf den Standort erlauben? [Zulassen] [Ablehnen]>", phone.Run("tap Notruf"));
        Assert.Contains("<Frage: Notruf: Sind Sie sich sicher einen NOTRUF an das Organisationsteam absetzen zu wollen? [Ja] [Nein]>", phone.Run("yes"));
        Assert.Contains("<geöffnet: tel:+49 170 1234567>", phone.Run("yes"));
        // Two calls go out at once with the position: first with setActiveWhenClosed true, then
        // false.
        SpinWait.SpinUntil(() => _server.Records("Notruf").Count == 2, 10000);
        Assert.Contains("\"setActiveWhenClosed\":true,\"longitude\":6.95,\"latitude\":50.93", _server.Records("Notruf pilger")[0]);
        Assert.Contains("\"setActiveWhenClosed\":false,\"longitude\":6.95,\"latitude\":50.93", _server.Records("Notruf pilger")[1]);

        // The follow-up service is scheduled with the alarm manager every minute.
        Assert.Contains((typeof(EmergencyCallService), TimeSpan.FromMinutes(1)), Context.AlarmManager.Scheduled);
        // An alarm sends a third call carrying the newer position.
        phone.Run("gps 50.95 6.97");
        phone.Run("alarm");
        SpinWait.SpinUntil(() => _server.Records("Notruf").Count == 3, 10000);
        var calls = _server.Records("Notruf");
        Assert.Contains("\"setActiveWhenClosed\":false,\"longitude\":6.97,\"latitude\":50.95", calls[2]);
        // Each record's JSON starts at its first brace, and all three records share one
        // emergencyId.
        Assert.Single(calls.Select(c => JsonNode.Parse(c[c.IndexOf('{')..])!["emergencyId"]!.ToString()).Distinct());
        // The granted permission stays with the install: the next call asks only the question.
        Assert.Contains("<Frage: Notruf: Sind", phone.Run("tap Notruf"));

        // Denied, the app explains why it needs the location and still calls, without a position.
        phone = _server.LoggedInPhone();
        // A new phone asks for the location again.
        phone.Run("tap Notruf");
        // no denies the location. The first yes dismisses the notice, and the second confirms a
        // call whose question says the location is not allowed.
        Assert.Contains("<Hinweis: Standort benötigt: Um Ihnen bei Ihrem Notruf besser helfen zu können, benötigen wir Ihren Standort! [OK]>", phone.Run("no"));
        Assert.Contains("<Frage: Notruf: Der Standort Zugriff ist auf Ihrem Gerät nicht erlaubt!", phone.Run("yes"));
        Assert.Contains("<geöffnet: tel:+49 170 1234567>", phone.Run("yes"));
        // The fourth record from this server carries zero coordinates.
        Assert.Contains("\"setActiveWhenClosed\":true,\"longitude\":0,\"latitude\":0", _server.Records("Notruf")[3]);
    }

    [Fact]
    public void Settings_DownloadAllContent_AndManualLogin()
    {
        var phone = _server.Phone();
        // Unregistered, settings opens with the registration form on top, and back returns to the
        // settings page beneath it.
        Assert.Contains("=== Gerät registrieren", phone.Run("tap Einstellungen"));
        phone.Run("back");

        // Not unlocked, the app asks before downloading, and yes starts the download.
        Assert.Contains("<Frage: App nicht freigeschaltet:", phone.Run("tap App Inhalt herunterladen"));
        phone.Run("yes");
        // No loading notice is left at the end. Its history lists the steps in order, down to each
        // gallery picture.
        Assert.Null(phone.Dialogs.LoadingText);
        Assert.Equal(new[] { "Inhalt wird heruntergeladen...", "Inhalt speichern...", "Lade Slider Bilder..." }, phone.Dialogs.LoadingHistory.Take(3));
        Assert.Contains("Lade Galerie 'Galerie' (Bild 4 von 4) ...", phone.Dialogs.LoadingHistory);
        // Full-size gallery pictures are saved under ImageService's cache path.
        var fullSize = new ImageController().GetFullsizeImageUrl(_server.Url + "/images/gallery3.jpg");
        Assert.True(File.Exists(ImageService.CachePath(fullSize)));

        // The downloaded content works without network.
        phone.Run("back");
        phone.Run("offline");
        // Offline, Orte now opens from the downloaded content, where the menu test got a toast.
        Assert.Contains("Karte: Basilika, Zeltlager, Pilgerbüro", phone.Run("tap Orte"));
        phone.Run("online");
        phone.Run("back");

        // Returns to the settings page under the registration form.
        phone.Run("tap Einstellungen");
        phone.Run("back");
        phone.Run("toggle SwitchEditAccount");
        phone.Run("type EditUsername pilger");
        phone.Run("type EditPassword wallfahrt2027");
        // Showing the password puts it on screen in plain text.
        Assert.Contains("EditPassword: wallfahrt2027\nSwitchShowPassword: an", phone.Run("toggle SwitchShowPassword"));
        // Saving logs in: the emergency button joins the toolbar, the internal menu appears and
        // the username is stored.
        Assert.Contains("Toolbar: [Notruf]", phone.Run("tap Speichern"));
        Assert.Contains("| Intern", phone.WaitFor("| Intern"));
        Assert.Equal("pilger", phone.Services.GetRequiredService<ISettingService>().Username);
    }

    [Fact]
    public void Register_SendsTheRegistration_AndTheNextCheckUnlocksTheDevice()
    {
        var folder = Directory.CreateTempSubdirectory("elbenor-phone").FullName;
        var phone = _server.Phone(folder);
        phone.Run("tap Einstellungen");
        // An empty form is refused with a toast.
        Assert.Contains("<Toast: Bitte füllen Sie alle Felder aus!>", phone.Run("tap Registrieren"));

        // Once the form is filled in, the app first shows the privacy page with an agree button.
        phone.Run("type EditFirstname anna");
        phone.Run("type EditLastname MUSTER");
        phone.Run("type EditPhoneSuffix 4711");
        Assert.Contains("Web: https://www.app-host.example/Home/Datenschutz\n[Zustimmen]", phone.Run("tap Registrieren"));
        var screen = phone.Run("tap Zustimmen");
        Assert.Contains("<Toast: Ihre Freischaltung wurde beantragt.>", screen);
        Assert.IsType<MainPage>(phone.Page);
        // The registration sent carries the names with fixed case, plus the OS name.
        Assert.Contains("\"firstname\":\"Anna\",\"lastname\":\"Muster\",\"phoneSuffix\":\"4711\",\"osName\":\"Android\"", Assert.Single(_server.Records("Registrierung")));

        // Restarting on the same folder runs the check, which unlocks the device and stores
        // anna.muster.
        phone = _server.Phone(folder);
        screen = phone.WaitFor("| Intern");
        Assert.Contains("<Toast: Sie sind nun für den internen Bereich freigeschaltet!>", screen);
        Assert.Equal("anna.muster", phone.Services.GetRequiredService<ISettingService>().Username);
    }

    [Fact]
    public void Infos_ShowPrivacyImprintInviteVersionAndLicences()
    {
        var phone = _server.Phone();
        var screen = phone.Run("tap Informationen");
        // Three sections. Each dot in the pattern matches the entry's icon character, whatever it
        // is.
        Assert.Matches("# Rechtliches\n> . \\| Datenschutzerklärung\n> . \\| Impressum\n# Social\n> / \\| Freunde einladen\n# App\n> s \\| Version 1.0.0", screen);

        Assert.Contains("=== Datenschutzerklärung\nWeb: https://www.pilgrim-info.example/Home/Datenschutz", phone.Run("tap Datenschutzerklärung"));
        phone.Run("back");
        Assert.Contains("Web: https://www.pilgrim-info.example/Home/Impressum", phone.Run("tap Impressum"));
        phone.Run("back");
        // Inviting shares a text with a Play Store link.
        Assert.Matches("<geteilt: Hi! Kennst Du schon .* https://play.google.com/store/apps/", phone.Run("tap Freunde einladen"));

        // Licences list each package with its holder, and tapping one shows its licence text.
        Assert.Contains("> Refit | ReactiveUI", phone.Run("tap Lizenzen"));
        Assert.Contains("=== Refit (ReactiveUI)\nMIT License\n\nCopyright (c) ReactiveUI", phone.Run("tap Refit"));
    }

    [Fact]
    public void PushMessage_IsReportedToTheServer_AndOpeningItShowsItsItem()
    {
        var phone = _server.Phone();

        // The push is reported once as received, with its id.
        phone.Run("push id=5;title=Hallo;body=Neue Abfahrtszeit;Type=News;openItem=11");
        Assert.Contains("{\"messageId\":5,\"state\":\"received\"}", Assert.Single(_server.Records("Nachricht")));

        // Opening it goes to the page of openItem 11, titled Anreise.
        phone.Run("open");
        Assert.Contains("Web: Abfahrt um 8 Uhr.", phone.WaitFor("Web: Abfahrt um 8 Uhr."));
        Assert.StartsWith("=== Anreise", phone.Screen());
    }
}
