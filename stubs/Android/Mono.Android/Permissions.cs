// Stand-in for Android's permission system and for the Android alert dialog a page's DisplayAlert
// shows in. MAUI's net10.0 build answers neither and has no hook for them, so both are patched in
// with Harmony: a permission never asked checks as denied, a request shows Android's prompt on the
// phone's screen, and the answer stays with the install, as Android keeps it per app.
using HarmonyLib;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Android.Host;

/// <summary>A dialog of the system on the phone's screen, in front of the app's own dialogs.</summary>
public sealed record SystemDialog(string Kind, string Title, string Message, string[] Buttons)
{
    internal TaskCompletionSource<bool> Answer { get; } = new();

    public override string ToString() => $"<{Kind}: {Title}: {Message} {string.Join(" ", Buttons.Select(b => $"[{b}]"))}>";
}

public static class PhonePermissions
{
    // Android groups both location permissions as "Standort"; the app asks for no other.
    private static readonly Dictionary<string, string> Groups = new() { ["LocationWhenInUse"] = "Standort", ["LocationAlways"] = "Standort" };
    private static Harmony _harmony;
    private static Phone.StoredValues _granted;

    /// <summary>The open system dialog, or null.</summary>
    public static SystemDialog Dialog { get; private set; }

    /// <summary>Answers the open system dialog with its first button or not; false when none is open.</summary>
    public static bool Answer(bool yes)
    {
        var dialog = Dialog;
        Dialog = null;
        dialog?.Answer.SetResult(yes);
        return dialog != null;
    }

    internal static void Install(string folder)
    {
        Dialog = null;
        _granted = new Phone.StoredValues(Path.Combine(folder, "permissions.json"));
        if (_harmony != null)
            return;
        _harmony = new Harmony("android.host");
        var platform = typeof(Permissions.BasePlatformPermission);
        _harmony.Patch(platform.GetMethod(nameof(Permissions.BasePermission.CheckStatusAsync)), new HarmonyMethod(typeof(PhonePermissions), nameof(CheckStatus)));
        _harmony.Patch(platform.GetMethod(nameof(Permissions.BasePermission.RequestAsync)), new HarmonyMethod(typeof(PhonePermissions), nameof(Request)));
        _harmony.Patch(typeof(Page).GetMethod(nameof(Page.DisplayAlertAsync), new[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(FlowDirection) }),
            new HarmonyMethod(typeof(PhonePermissions), nameof(DisplayAlert)));
    }

    private static PermissionStatus Status(Permissions.BasePermission permission) =>
        _granted.Get(permission.GetType().Name, false) ? PermissionStatus.Granted : PermissionStatus.Denied;

    private static Task<bool> Show(string kind, string title, string message, params string[] buttons)
    {
        Dialog = new SystemDialog(kind, title, message, buttons);
        return Dialog.Answer.Task;
    }

    private static bool CheckStatus(Permissions.BasePermission __instance, ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(Status(__instance));
        return false;
    }

    private static bool Request(Permissions.BasePermission __instance, ref Task<PermissionStatus> __result)
    {
        __result = Status(__instance) == PermissionStatus.Granted ? Task.FromResult(PermissionStatus.Granted) : Ask(__instance.GetType().Name);
        return false;
    }

    private static async Task<PermissionStatus> Ask(string permission)
    {
        var group = Groups.GetValueOrDefault(permission, permission);
        var granted = await Show("Frage", group, $"{AppInfo.Current.Name} den Zugriff auf den {group} erlauben?", "Zulassen", "Ablehnen");
        _granted.Set(permission, granted);
        return granted ? PermissionStatus.Granted : PermissionStatus.Denied;
    }

    private static bool DisplayAlert(string title, string message, string accept, string cancel, ref Task<bool> __result)
    {
        __result = Alert(title, message, accept, cancel);
        return false;
    }

    /// <summary>True only when the alert has an accept button and it was chosen.</summary>
    private static async Task<bool> Alert(string title, string message, string accept, string cancel) =>
        await Show("Hinweis", title, message, new[] { accept, cancel }.Where(b => b != null).ToArray()) && accept != null;
}
