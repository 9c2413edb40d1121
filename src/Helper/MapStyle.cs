namespace Elbenor.Helper;

/// <summary>
/// Look of a map; the app resources hold one for the light (MapStyleLight) and one for the dark
/// (MapStyleDark) setting.
/// </summary>
public class MapStyle
{
}

public static class MapColorExtension
{
    /// <summary>
    /// Converts a System.Drawing colour channel by channel into a Mapsui colour.
    /// </summary>
    public static Mapsui.Styles.Color ToMapsuiColor(this System.Drawing.Color color)
    {
        return new Mapsui.Styles.Color(color.R, color.G, color.B, color.A);
    }
}
