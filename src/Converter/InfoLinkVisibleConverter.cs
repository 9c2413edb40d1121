using System;
using System.Globalization;

namespace Elbenor.Converter;

public class InfoLinkVisibleConverter : Microsoft.Maui.Controls.IValueConverter
{
    /// <summary>
    /// Konvertiert einen Wert anhand der uebereigebenenen Parameter
    /// </summary>
    /// <param name="value">Der zu konvertierende Wert</param>
    /// <param name="targetType">Zieltyp</param>
    /// <param name="parameter">Parameter</param>
    /// <param name="culture">Aktuelle Sprache</param>
    /// <returns>Der Konvertierte Wert</returns>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A non-int, non-null value makes this cast throw.
        int? navId = (int?)value;

        // Null, zero and negative ids all hide the link; only a positive id shows it.
        if (navId is > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Konvertiert einen Wert anhand der uebereigebenenen Parameter
    /// </summary>
    /// <param name="value">Der zu konvertierende Wert</param>
    /// <param name="targetType">Zieltyp</param>
    /// <param name="parameter">Parameter</param>
    /// <param name="culture">Aktuelle Sprache</param>
    /// <returns>Der Konvertierte Wert</returns>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // One-way converter; converting back always yields null.
        return null;
    }
}
