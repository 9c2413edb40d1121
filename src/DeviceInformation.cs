/*
 * Exposes device and app details as read-only properties that read platform values on each access.
 * A static helper gives the display's long and short side.
 */
using Elbenor.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Elbenor;

public class DeviceInformation
{
    public string DeviceId 
    { 
        get
        {
            return SettingService.GetDeviceId();
        }
    }

    public string AppVersion 
    { 
        get
        {
            return AppInfo.VersionString;
        }
    }

    public string DeviceManufacturer
    { 
        get
        {
            return DeviceInfo.Manufacturer;
        }
    }

    public string DeviceModel
    { 
        get
        {
            return DeviceInfo.Model;
        }
    }

    public string OsName
    { 
        get
        {
            return DeviceInfo.Platform.ToString();
        }
    }

    public string OsVersion
    { 
        get
        {
            return DeviceInfo.VersionString;
        }
    }

    /// <summary>
    /// Gets the maximum display size (width or height, depending on the orientation).
    /// </summary>
    /// <param name="minSize">Minimum size (width or height).</param>
    /// <param name="useDensity">Divide the pixel sizes by the display density (dp).</param>
    public static int GetMaximumDisplaySize(out int minSize, bool useDensity = true)
    {
        var display = DeviceDisplay.MainDisplayInfo;
        int maxSize;
        // With useDensity false, the raw pixel values are used.
        double density = useDensity ? display.Density : 1;

        // Example: 1080 x 2400 px at density 2.75 gives 2400 / 2.75 = 872 and 1080 / 2.75 = 392
        // after truncation, so 872 is returned and minSize is 392. A square display takes the else
        // branch, where both results are equal.
        if (display.Width > display.Height)
        {
            maxSize = (int)(display.Width / density);
            minSize = (int)(display.Height / density);
        }
        else
        {
            maxSize = (int)(display.Height / density);
            minSize = (int)(display.Width / density);
        }
        
        return maxSize;
    }
}
