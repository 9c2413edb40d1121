using System.Globalization;

namespace Elbenor.Converter;

public class InvertedBoolConverter : IValueConverter
{
    /// <summary>
    /// Kehrt einen booleschen Wert um; alles andere als true ergibt true.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is not true;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is not true;
    }
}
