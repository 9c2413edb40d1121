/*
 * Checks SettingService, ImageController and the static text and colour helpers directly, without
 * driving any screen. The two tests that read stored settings or the display start a phone first;
 * the helper test starts none.
 */
using Elbenor.Controller;
using Elbenor.Enums;
using Elbenor.Helper;
using Elbenor.Services;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Elbenor.Tests;

/// <summary>
/// Stored settings, picture sizes from the display, and the text helpers.
/// </summary>
public sealed class HelperTests : IDisposable
{
    private readonly TestServer _server = new();

    public void Dispose() => _server.Dispose();

    [Fact]
    public void SettingService_ReadsMissingAndUnparsableValuesAsTheirDefaults()
    {
        _server.Phone();
        // Nothing is stored yet, so the values read as empty, Guid.Empty, 0 and NoResponse.
        var settings = new SettingService();
        Assert.Equal((string.Empty, Guid.Empty, 0, SecurityResponseState.NoResponse), (settings.Username, settings.EmergencyGuid, settings.LastAnsweredSecurityMessageId, settings.CurrentSecurityResponseState));

        var id = Guid.NewGuid();
        settings.EmergencyGuid = id;
        settings.CurrentSecurityResponseState = SecurityResponseState.NotSafe;
        Assert.Equal((id, SecurityResponseState.NotSafe), (settings.EmergencyGuid, settings.CurrentSecurityResponseState));
        settings.EmergencyGuid = Guid.Empty;
        // An unparsable value under the id's key reads as 0 rather than failing.
        Preferences.Set("settings_lastanswerdsecuritymessageid", "sieben");
        Assert.Equal((Guid.Empty, 0), (settings.EmergencyGuid, settings.LastAnsweredSecurityMessageId));

        // A null password reads back as empty.
        settings.Password = null;
        Assert.Equal(string.Empty, settings.Password);
        // The DeviceId is kept once made, so a second instance reads the same one.
        Assert.Equal(settings.DeviceId, new SettingService().DeviceId);
    }

    [Fact]
    public void ImageController_SizesPicturesFromTheDisplay()
    {
        _server.Phone();
        var images = new ImageController();
        // Landscape fits more and larger thumbnails: three of 128 per row in portrait, five of 137
        // in landscape.
        Assert.Equal((3, 5), (images.GetImagesPerRow(DisplayOrientation.Portrait), images.GetImagesPerRow(DisplayOrientation.Landscape)));
        Assert.Equal((128, 137), (images.GetImageSize(DisplayOrientation.Portrait), images.GetImageSize(DisplayOrientation.Landscape)));
        // Thumbnail urls ask for a square crop at the row size. The full-size url asks for 2792
        // square with mode max.
        Assert.Equal("http://host/a.jpg?width=128&height=128&mode=crop", images.GetMinThumbnailUrl("http://host/a.jpg"));
        Assert.Equal("http://host/a.jpg?width=137&height=137&mode=crop", images.GetMaxThumbnailUrl("http://host/a.jpg"));
        Assert.Equal("http://host/a.jpg?width=2792&height=2792&mode=max", images.GetFullsizeImageUrl("http://host/a.jpg"));
        // A null url gives a null result.
        Assert.Null(images.GetThumbnailUrl(null, 10));
    }

    [Fact]
    public void Functions_DecodeIconsFixNamesAndInvertColours()
    {
        Assert.Equal("\ue019x", Functions.DecodeEncodedNonAsciiCharacters("\\ue019x"));
        Assert.Equal(string.Empty, Functions.DecodeEncodedNonAsciiCharacters(null));
        // Trims the name, then capitalises each part, including the part after the hyphen.
        Assert.Equal("Anna-Lena Muster", Functions.FixNameCases("  aNNA-lena MUSTER "));
        // #FFF is widened to six digits before it is inverted. #12 fits neither form and comes
        // back unchanged.
        Assert.Equal(("#00FFFF", "#000000", "#12"), (Functions.InvertHexColor("#FF0000"), Functions.InvertHexColor("#FFF"), Functions.InvertHexColor("#12")));
        // Inverts colours inside markup. In the mixed case below, #FF0000 and #00FFFF each swap
        // once and not back, while #FFF and #FFFFFF both become #000000.
        Assert.Equal("<p style=\"color:#00FFFF\">", ContentController.InvertColors("<p style=\"color:#FF0000\">"));
        // Each colour once, also beside its own inverse or a short code that starts a longer one.
        Assert.Equal("color:#00FFFF;background:#FF0000;border:#000000 #000000", ContentController.InvertColors("color:#FF0000;background:#00FFFF;border:#FFF #FFFFFF"));
    }
}
