/*
 * Exposes MAUI Preferences and SecureStorage as typed properties under fixed keys, and every read
 * goes straight to the platform store with no cache. A missing entry falls back to an empty
 * string, DateTime.MinValue, Guid.Empty, 0 or NoResponse. The static helpers write the same keys
 * as the instance properties, so each path sees the other's changes.
 */
namespace Elbenor.Services;

public class SettingService : ISettingService
{
    /// <summary>
    /// Missing string entries read as an empty string, not null.
    /// </summary>
    private static readonly string SettingsDefault = string.Empty;

    /// <summary>
    /// These strings are the stored key names, so renaming one leaves earlier values unreadable.
    /// </summary>
    private const string SettingsKeyDeviceId = "settings_deviceid";
    private const string SettingsKeyRegisterGuid = "settings_registerguid";
    private const string SettingsKeyPushToken = "settings_pushtoken";
    private const string SettingsKeyAppVersion = "settings_appversion";
    private const string SettingsKeyUsername = "settings_username";
    private const string SettingsKeyPassword = "settings_password";
    private const string SettingsKeyEmergencyGuid = "settings_emergencyguid";
    private const string SettingsKeyEmergencyTime = "settings_emergencytime";
    private const string SettingsKeyPhoneContactPerson = "settings_phonecontactperson";
    private const string SettingsKeyLastAnsweredSecurityMessageId = "settings_lastanswerdsecuritymessageid";
    private const string SettingsKeyCurrentSecurityResponseState = "settings_currentsecurityreponsestate";
    private const string SettingsKeyLastSliderUpdate = "settings_lastsliderupdate";

    /// <summary>
    /// Reading this property can create and save a new ID the first time it is used.
    /// </summary>
    public string DeviceId => GetDeviceId();

    public string RegisterGuid
    {
        get => Preferences.Get(SettingsKeyRegisterGuid, SettingsDefault);
        set => Preferences.Set(SettingsKeyRegisterGuid, value);
    }

    public string PushToken
    {
        get => Preferences.Get(SettingsKeyPushToken, SettingsDefault);
        set => Preferences.Set(SettingsKeyPushToken, value);
    }

    public string? Username
    {
        get => Preferences.Get(SettingsKeyUsername, SettingsDefault);
        set => Preferences.Set(SettingsKeyUsername, value);
    }

    public string? Password
    {
        // Blocks on the async secure-storage read through Result; an unset value comes back as
        // null.
        get => SecureStorage.Default.GetAsync(SettingsKeyPassword).Result;
        // Null is stored as an empty string, and the write is started without being awaited.
        set => SecureStorage.Default.SetAsync(SettingsKeyPassword, value ?? string.Empty);
    }

    public Guid EmergencyGuid
    {
        get
        {
            // Values are stored as 32 hex digits without hyphens; an empty or unparsable entry
            // gives Guid.Empty.
            if (Guid.TryParse(Preferences.Get(SettingsKeyEmergencyGuid, SettingsDefault), out var output))
                return output;
            return Guid.Empty;
        }
        set
        {
            // Assigning Guid.Empty stores an empty string, which the getter reads back as
            // Guid.Empty.
            var val = value == Guid.Empty ? string.Empty : value.ToString("N");
            Preferences.Set(SettingsKeyEmergencyGuid, val);
        }
    }

    public DateTime EmergencyTime
    {
        // An unset time reads as DateTime.MinValue, so any age check treats it as long past.
        get => Preferences.Get(SettingsKeyEmergencyTime, DateTime.MinValue);
        set => Preferences.Set(SettingsKeyEmergencyTime, value);
    }

    public string? PhoneContactPerson
    {
        get => SecureStorage.Default.GetAsync(SettingsKeyPhoneContactPerson).Result;
        set => SecureStorage.Default.SetAsync(SettingsKeyPhoneContactPerson, value ?? string.Empty);
    }

    public string? AppVersion
    {
        get => Preferences.Get(SettingsKeyAppVersion, SettingsDefault);
        set => Preferences.Set(SettingsKeyAppVersion, value);
    }

    public int LastAnsweredSecurityMessageId
    {
        get
        {
            // The ID is stored as text, and a missing or non-numeric entry gives 0.
            if (int.TryParse(Preferences.Get(SettingsKeyLastAnsweredSecurityMessageId, SettingsDefault), out var output))
              return output;
            return 0;
        }
        set {
            var val = value.ToString();
            Preferences.Set(SettingsKeyLastAnsweredSecurityMessageId, val);
        } 
    }
  
    public Enums.SecurityResponseState CurrentSecurityResponseState
    {
        get {
            // The stored text is matched against the enum names the setter writes; anything else,
            // including no entry, reads as NoResponse.
            switch(Preferences.Get(SettingsKeyCurrentSecurityResponseState, SettingsDefault))
            {
                case "Safe":
                    return Enums.SecurityResponseState.Safe;
                case "NotSafe":
                    return Enums.SecurityResponseState.NotSafe;
                default:
                    return Enums.SecurityResponseState.NoResponse;
            }
        }
        set {
            var val = value.ToString();
            Preferences.Set(SettingsKeyCurrentSecurityResponseState, val);
        } 
    }

    public DateTime LastSliderUpdate
    {
        get => Preferences.Get(SettingsKeyLastSliderUpdate, DateTime.MinValue);
        set => Preferences.Set(SettingsKeyLastSliderUpdate, value);
    }

    /// <summary>
    /// Writes the same key as PushToken without needing an instance, as in the push permission
    /// flow.
    /// </summary>
    public static void SetPushToken(string token)
    {
        Preferences.Set(SettingsKeyPushToken, token);
    }

    public static void SetAppVersion(string version)
    {
        Preferences.Set(SettingsKeyAppVersion, version);
    }

    public static string GetAppVersion()
    {
        return Preferences.Get(SettingsKeyAppVersion, string.Empty);
    }

    /// <summary>
    /// Returns the stored ID, or, if it is missing or blank, generates a GUID, saves it and returns
    /// it, so later calls get the same value.
    /// </summary>
    public static string GetDeviceId()
    {
        var settingsValue = Preferences.Get(SettingsKeyDeviceId, SettingsDefault);

        if (string.IsNullOrWhiteSpace(settingsValue))
        {
            var newDeviceId = Guid.NewGuid().ToString();
            Preferences.Set(SettingsKeyDeviceId, newDeviceId);

            return newDeviceId;
        }

        return settingsValue;
    }
}
