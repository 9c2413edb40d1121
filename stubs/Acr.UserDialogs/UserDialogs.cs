// Stand-in for Acr.UserDialogs: loading dialogs, toasts, confirmations and action sheets, with only
// the members the app calls. Nothing is drawn; the dialogs keep what they show so the phone's
// screen can print it, and confirmations and action sheets wait for the phone's answer.
namespace Acr.UserDialogs;

public enum ToastPosition
{
    Bottom,
    Top
}

public class ToastConfig
{
    public ToastConfig(string message)
    {
        Message = message;
    }

    public string Message { get; }
    public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);
    public ToastPosition Position { get; set; }

    /// <summary>Null keeps the default colour.</summary>
    public System.Drawing.Color? BackgroundColor { get; set; }
}

public class ActionSheetOption
{
    public ActionSheetOption(string text, Action action = null)
    {
        Text = text;
        Action = action;
    }

    public string Text { get; }
    public Action Action { get; }
}

public class ActionSheetConfig
{
    public string Title { get; set; }
    public string Message { get; set; }
    public ActionSheetOption Cancel { get; set; }
    public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
}

public interface IProgressDialog
{
    void Hide();
}

public interface IUserDialogs
{
    IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true);
    void ShowLoading(string title = null);
    void HideLoading();
    IDisposable Toast(ToastConfig config);
    Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
    IDisposable ActionSheet(ActionSheetConfig config);
}

public static class UserDialogs
{
    /// <summary>Null until Init has run.</summary>
    public static IUserDialogs Instance { get; private set; }

    /// <summary>Called when the Android application is created.</summary>
    public static void Init(Android.App.Application application)
    {
        Instance = new DialogScreen();
    }
}

/// <summary>What the dialogs show right now, and the answers the user gives.</summary>
public class DialogScreen : IUserDialogs
{
    private readonly object _lock = new();
    private TaskCompletionSource<bool> _confirm;
    private ActionSheetConfig _sheet;
    private Action _cancelLoading;

    /// <summary>The loading text, or null while no loading dialog shows.</summary>
    public string LoadingText { get; private set; }

    public List<ToastConfig> Toasts { get; } = new();

    /// <summary>Every loading text shown, oldest first.</summary>
    public List<string> LoadingHistory { get; } = new();

    /// <summary>The open confirmation (title, message, yes and no text), or null.</summary>
    public (string Title, string Message, string Ok, string Cancel)? Confirmation { get; private set; }

    public ActionSheetConfig Sheet => _sheet;

    private sealed class ProgressDialog : IProgressDialog
    {
        private readonly DialogScreen _screen;

        public ProgressDialog(DialogScreen screen)
        {
            _screen = screen;
        }

        public void Hide() => _screen.HideLoading();
    }

    public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true)
    {
        if (show)
        {
            LoadingText = title ?? "Lade...";
            LoadingHistory.Add(LoadingText);
            _cancelLoading = onCancel;
        }
        return new ProgressDialog(this);
    }

    public void ShowLoading(string title = null) => Loading(title);

    public void HideLoading()
    {
        LoadingText = null;
        _cancelLoading = null;
    }

    /// <summary>Cancels a cancellable loading dialog; false when none shows.</summary>
    public bool CancelLoading()
    {
        var cancel = _cancelLoading;
        cancel?.Invoke();
        return cancel != null;
    }

    public IDisposable Toast(ToastConfig config)
    {
        lock (Toasts)
            Toasts.Add(config);
        return new CancellationTokenSource();
    }

    public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
    {
        lock (_lock)
        {
            Confirmation = (title, message, okText ?? "OK", cancelText ?? "Abbrechen");
            _confirm = new TaskCompletionSource<bool>();
            return _confirm.Task;
        }
    }

    /// <summary>Answers the open confirmation; false when none is open.</summary>
    public bool Answer(bool yes)
    {
        TaskCompletionSource<bool> confirm;
        lock (_lock)
        {
            confirm = _confirm;
            _confirm = null;
            Confirmation = null;
        }
        confirm?.SetResult(yes);
        return confirm != null;
    }

    public IDisposable ActionSheet(ActionSheetConfig config)
    {
        _sheet = config;
        return new CancellationTokenSource();
    }

    /// <summary>Chooses an option (or the cancel option) of the open action sheet by its text.</summary>
    public bool Choose(string text)
    {
        var sheet = _sheet;
        var option = sheet?.Options.Append(sheet.Cancel).FirstOrDefault(o => o != null && o.Text == text);
        if (option == null)
            return false;
        _sheet = null;
        option.Action?.Invoke();
        return true;
    }
}
