using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Elbenor.Helper;

public class Functions
{
    public static string DecodeEncodedNonAsciiCharacters(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            return Regex.Replace(value, @"\\u(?<Value>[a-zA-Z0-9]{4})", m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
        }

        return string.Empty;
    }

    public static string FixNameCases(string name)
    {
        if (!string.IsNullOrEmpty(name))
            name = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name.ToLower().Trim());
        return name;
    }

    public static string InvertHexColor(string hexColor)
    {
        try
        {
            var color = hexColor.TrimStart('#');
            int r, g, b;

            if (color.Length == 3) // Short form (e.g., #FFF)
            {
                // Each shorthand digit is doubled, so #FA0 is read as FF, AA, 00.
                r = Convert.ToInt32(color[0].ToString() + color[0], 16);
                g = Convert.ToInt32(color[1].ToString() + color[1], 16);
                b = Convert.ToInt32(color[2].ToString() + color[2], 16);
            }
            else if (color.Length == 6) // Standard form (e.g., #FFFFFF)
            {
                r = Convert.ToInt32(color.Substring(0, 2), 16);
                g = Convert.ToInt32(color.Substring(2, 2), 16);
                b = Convert.ToInt32(color.Substring(4, 2), 16);
            }
            else
            {
                return hexColor; // Return the original color if the format is invalid
            }

            // Subtracting from 255 flips each channel, so #1E90FF gives E1, 6F, 00, which is
            // #E16F00.
            r = 255 - r;
            g = 255 - g;
            b = 255 - b;

            var invertedColor = r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
            return "#" + invertedColor;
        }
        catch (Exception ex)
        {
            // A null input or non-hex digits throw; the exception is traced and the input is
            // returned unchanged.
            Trace.WriteLine(ex);
        }

        return hexColor;
    }
}
