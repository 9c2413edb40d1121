using Elbenor.Services;
using Elbenor.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Elbenor.Tests;

/// <summary>
/// The checks of the settings and registration pages: empty fields, wrong or refused logins, no
/// network and a declined privacy notice.
/// </summary>
public sealed class PageTests : IDisposable
{
    private readonly TestServer _server = new();

    public void Dispose() => _server.Dispose();

    [Fact]
    public void Settings_RefuseEmptyFieldsAndAWrongPassword_AndOfferToRemoveARefusedLogin()
    {
        var folder = Directory.CreateTempSubdirectory("elbenor-phone").FullName;
        var phone = _server.Phone(folder);
        phone.Run("tap Einstellungen");
        phone.Run("back");
        phone.Run("toggle SwitchEditAccount");
        Assert.Contains("<Toast: Bitte füllen Sie alle Felder aus!>", phone.Run("tap Speichern"));
        phone.Run("type EditUsername pilger");
        phone.Run("type EditPassword falsch");
        Assert.Contains("<Toast: Login nicht erfolgreich. Sie konnten nicht verifiziert werden. Bitte überprüfen Sie Benutzername und Passwort.>", phone.Run("tap Speichern"));
        Assert.IsType<EditSettings>(phone.Page);

        phone.Run("offline");
        Assert.Contains("<Toast: Es kann keine Verbindung zum Internet hergestellt werden.>", phone.Run("tap App Inhalt herunterladen"));

        var settings = phone.Services.GetRequiredService<ISettingService>();
        settings.Username = "pilger";
        settings.Password = "veraltet";
        settings.RegisterGuid = "manuell";
        phone = _server.Phone(folder);
        Assert.Contains("<Frage: Hinweis: Ihre Anmeldedaten scheinen nicht mehr gültig zu sein. Möchten Sie diese entfernen? [Ja] [Nein]>", phone.Run("tap Einstellungen"));
        phone.Run("yes");
        settings = phone.Services.GetRequiredService<ISettingService>();
        Assert.Equal((string.Empty, string.Empty), (settings.Username, settings.RegisterGuid));
    }

    [Fact]
    public void Register_SendsNothingWhenThePrivacyNoticeIsDeclinedOrTheNetworkIsGone()
    {
        var phone = _server.Phone();
        phone.Run("tap Einstellungen");
        phone.Run("type EditFirstname Anna");
        phone.Run("type EditLastname Muster");
        phone.Run("type EditPhoneSuffix 4711");
        phone.Run("tap Registrieren");
        phone.Run("tap Abbrechen");
        Assert.IsType<Register>(phone.Page);

        phone.Run("offline");
        Assert.Contains("<Toast: Bitte überprüfen Sie Ihre Internet Verbindung.>", phone.Run("tap Registrieren"));
        Assert.Empty(_server.Records("Registrierung"));
    }
}
