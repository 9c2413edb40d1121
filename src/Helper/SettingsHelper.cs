namespace Elbenor.Helper;

/// <summary>
/// Keys of settings that pages read through SettingsHelper.
/// </summary>
public static class SettingConstants
{
    /// <summary>
    /// "true" shows maps in the light style, "false" in the dark style.
    /// </summary>
    public const string SwitchMap = "settings_switchmap";
}

public static class SettingsHelper
{
    /// <summary>
    /// Reads a stored setting; a setting that was never stored gives the default value.
    /// </summary>
    public static string GetSetting(string key, string defaultValue)
    {
        return Preferences.Get(key, defaultValue);
    }
}
