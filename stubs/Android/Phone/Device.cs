// Stand-in for the phone itself: it boots the app as Android does (MainApplication, then the
// launcher activity), shows the screen as text and turns commands into touches and device events.
using System.Collections;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Runtime;
using FFImageLoading.Maui;
using Mapsui.UI.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Handlers;
using Shiny.Push;

namespace Android.Host;

/// <summary>
/// Boots the app's assembly as a phone would and drives it through text commands. The constructor
/// starts a new main thread and installs the folder's data. Then, on that thread, it creates the
/// one application type and the one main-launcher activity and lays out the front page. Run
/// executes a verb and its argument on the main thread, settles, and returns the screen text,
/// prefixed with "?? " when the verb found nothing. Settle polls every 50 ms until there is no
/// main-thread work, HTTP activity, loading dialog or queued pool work and the screen stays
/// unchanged past 400 ms. Screen prints toasts and outside events until a markSeen call counts them
/// as shown.
/// </summary>
public sealed class Device
{
    private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(400);
    private static int _requests;

    static Device()
    {
        // The phone knows its open network requests: the app has not settled while one runs.
        System.Diagnostics.ActivitySource.AddActivityListener(new System.Diagnostics.ActivityListener
        {
            ShouldListenTo = source => source.Name == "System.Net.Http",
            Sample = (ref System.Diagnostics.ActivityCreationOptions<System.Diagnostics.ActivityContext> _) => System.Diagnostics.ActivitySamplingResult.AllData,
            ActivityStarted = _ => Interlocked.Increment(ref _requests),
            ActivityStopped = _ => Interlocked.Decrement(ref _requests)
        });
    }
    private readonly Looper _looper;
    private MauiAppCompatActivity _activity;
    private IDictionary<string, string> _lastPush;
    private int _toastsShown;
    private int _outsideShown;

    /// <summary>Boots the phone with its data in the folder; a new folder is a fresh install.</summary>
    public Device(string folder)
    {
        // The phone's language is German.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("de-DE");
        _looper = Looper.Prepare();
        Context.AlarmManager.Reset();
        Phone.Install(folder);

        var app = Assembly.Load("Elbenor");
        var applicationType = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
        var activityType = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        // Android creates the application itself and, after the activity's OnCreate, goes on to
        // OnStart and OnResume. Here both objects are built by reflection, the application with a
        // zero handle, and only their OnCreate methods run, inside one call on the main thread.
        _looper.Invoke(() =>
        {
            var application = (Android.App.Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer)!;
            application.OnCreate();
            _activity = (MauiAppCompatActivity)Activator.CreateInstance(activityType)!;
            typeof(Activity).GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(_activity, new object[] { null });
            Layout();
        });
        Settle();
    }

    public DialogScreen Dialogs => UserDialogs.Instance as DialogScreen;

    public IServiceProvider Services => IPlatformApplication.Current!.Services;

    /// <summary>The page in front: the top modal, else the navigation's current page.</summary>
    public Page Page => _looper.Invoke(() =>
    {
        var root = ((Window)_activity.MauiWindow).Page!;
        var modal = root.Navigation.ModalStack.LastOrDefault();
        var page = modal ?? root;
        return page is NavigationPage navigation ? navigation.CurrentPage : page;
    });

    /// <summary>Lays the page in front out on the display, in device-independent units.</summary>
    private void Layout()
    {
        var display = Phone.Display;
        var size = new Microsoft.Maui.Graphics.Size(display.Width / display.Density, display.Height / display.Density);
        if (Page is ICrossPlatformLayout page)
        {
            page.CrossPlatformMeasure(size.Width, size.Height);
            page.CrossPlatformArrange(new Microsoft.Maui.Graphics.Rect(Microsoft.Maui.Graphics.Point.Zero, size));
        }
    }

    /// <summary>Runs a command, waits until the app has settled and returns the screen.</summary>
    public string Run(string command)
    {
        var parts = command.Trim().Split(' ', 2);
        var argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        var done = _looper.Invoke(() =>
        {
            var executed = Execute(parts[0], argument);
            Layout();
            return executed;
        });
        Settle();
        return (done ? string.Empty : $"?? {command}\n") + Screen();
    }

    /// <summary>
    /// Waits until the main thread has had nothing to do, no request is open and the screen has
    /// stayed the same for a while.
    /// </summary>
    public void Settle(int timeoutMs = 15000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        var screen = string.Empty;
        var since = DateTime.UtcNow;
        while (DateTime.UtcNow < end)
        {
            Thread.Sleep(50);
            // A loading dialog says the app is still at work, unless a system dialog in front of it
            // waits for the user; so does background work (such as the database's) still waiting
            // for a thread.
            var busy = !_looper.IsIdle || Volatile.Read(ref _requests) > 0 || (Dialogs?.LoadingText != null && PhonePermissions.Dialog == null) || ThreadPool.PendingWorkItemCount > 0;
            var now = busy ? null : Screen(false);
            if (now != screen)
                (screen, since) = (now, DateTime.UtcNow);
            else if (now != null && DateTime.UtcNow - since > Quiet)
                return;
        }
    }

    /// <summary>Waits until the screen shows the text; returns the last screen either way.</summary>
    public string WaitFor(string text, int timeoutMs = 15000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        string screen;
        while (!(screen = Screen(false)).Contains(text, StringComparison.Ordinal) && DateTime.UtcNow < end)
            Thread.Sleep(50);
        return screen;
    }

    private bool Execute(string verb, string argument)
    {
        switch (verb)
        {
            case "tap":
                return Tap(argument);
            case "type":
                var words = argument.Split(' ', 2);
                return Named<Entry>(words[0]) is { } entry && Do(() => entry.Text = words.Length > 1 ? words[1] : string.Empty);
            case "toggle":
                return Named<Switch>(argument) is { } toggle && Do(() => toggle.IsToggled = !toggle.IsToggled);
            case "link":
                return Views(Page).OfType<WebView>().FirstOrDefault(w => w.Handler?.PlatformView is Android.Webkit.WebView) is { } web
                       && Do(() => ((Android.Webkit.WebView)web.Handler!.PlatformView!).LoadUrl(argument));
            case "back":
                if (PhonePermissions.Answer(false) || Dialogs.CancelLoading())
                    return true;
                var navigation = ((Window)_activity.MauiWindow).Page!.Navigation;
                if (navigation.ModalStack.Count > 0)
                    return Do(() => navigation.PopModalAsync());
                return navigation.NavigationStack.Count > 1 && Do(() => navigation.PopAsync());
            case "yes":
            case "no":
                // A system dialog stands in front of the app's own.
                return PhonePermissions.Answer(verb == "yes") || Dialogs.Answer(verb == "yes");
            case "choose":
                return Dialogs.Choose(argument);
            case "refresh":
                return Views(Page).OfType<RefreshView>().FirstOrDefault() is { } refresh && Do(() => refresh.IsRefreshing = true);
            case "rotate":
                return Do(Phone.Rotate);
            case "pin":
                var pin = Views(Page).OfType<MapView>().SelectMany(m => m.InfoFeatures.Select(f => (Map: m, f.Layer, f.Feature)))
                    .FirstOrDefault(p => p.Feature["Name"]?.ToString() == argument);
                return pin.Map != null && Do(() => pin.Map.Tap(pin.Layer, pin.Feature));
            case "push":
                _lastPush = argument.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                    .ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1].Trim() : string.Empty);
                return Do(() => PushManager.Receive(_lastPush));
            case "open":
                return _lastPush != null && Do(() => PushManager.Open(_lastPush));
            case "gps":
                var numbers = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                return Do(() => Phone.Position = new Location(numbers[0], numbers[1]));
            case "offline":
            case "online":
                return Do(() => Phone.Online = verb == "online");
            case "alarm":
                return Do(Context.AlarmManager.FireAll);
            default:
                return false;
        }
    }

    /// <summary>What a touch on a view with a tap gesture raises.</summary>
    private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

    private PushManager PushManager => (PushManager)Services.GetRequiredService<IPushManager>();

    private static bool Do(Action action)
    {
        action();
        return true;
    }

    /// <summary>A toolbar item, button, tappable label or image, or list row with this text.</summary>
    private bool Tap(string text)
    {
        var page = Page;
        var toolbarItem = page.ToolbarItems.FirstOrDefault(t => t.Text == text);
        if (toolbarItem != null)
            return Do(((IMenuItemController)toolbarItem).Activate);

        foreach (var exact in new[] { true, false })
        {
            bool Matches(string value) => value != null && (exact ? value == text : value.Contains(text, StringComparison.Ordinal));

            foreach (var view in Views(page))
            {
                if (view is Button button && button.IsEnabled && Matches(button.Text))
                    return Do(((IButtonController)button).SendClicked);
                var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null && Matches(view is Label label ? label.Text : (view as Image)?.Source?.ToString()))
                    return Do(() => SendTapped.Invoke(tap, new object[] { view, null }));
                if (view is ListView list)
                {
                    var row = Rows(list).FirstOrDefault(r => r.Item != null && r.Texts.Any(Matches));
                    if (row.Item != null)
                        return Do(() => list.SelectedItem = row.Item);
                }
            }
        }
        return false;
    }

    private T Named<T>(string name) where T : class =>
        Page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(Page) as T;

    /// <summary>The visible views of a page, in order; web views get the phone's web view.</summary>
    private IEnumerable<View> Views(Element element)
    {
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
        {
            if (child is VisualElement { IsVisible: false })
                continue;
            if (child is View view)
            {
                if (view is WebView web && web.Handler == null)
                {
                    var handler = new PhoneWebViewHandler();
                    handler.SetMauiContext(new MauiContext(Services));
                    web.Handler = handler;
                }
                yield return view;
            }
            if (child is ListView or CarouselView)
                continue;
            foreach (var inner in Views(child))
                yield return inner;
        }
    }

    /// <summary>The rows of a list: group headings, then their items, each with its texts.</summary>
    private static IEnumerable<(object Item, List<string> Texts)> Rows(ListView list)
    {
        if (list.ItemsSource == null)
            yield break;
        foreach (var entry in list.ItemsSource)
        {
            if (list.IsGroupingEnabled)
            {
                yield return (null, Texts(list.GroupHeaderTemplate, entry));
                foreach (var item in (IEnumerable)entry)
                    yield return (item, Texts(list.ItemTemplate, item));
            }
            else
            {
                yield return (entry, Texts(list.ItemTemplate, entry));
            }
        }
    }

    private static List<string> Texts(DataTemplate template, object item)
    {
        if (template?.CreateContent() is not ViewCell cell)
            return new List<string> { item?.ToString() };
        cell.BindingContext = item;
        var texts = new List<string>();
        Collect(cell.View, texts);
        return texts;
    }

    private static void Collect(Element element, List<string> texts)
    {
        if (element is VisualElement { IsVisible: false })
            return;
        if (element is Label { Text.Length: > 0 } label)
            texts.Add(label.Text);
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            Collect(child, texts);
    }

    /// <summary>The screen as text.</summary>
    public string Screen(bool markSeen = true) => _looper.Invoke(() =>
    {
        var page = Page;
        var names = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .Where(f => typeof(View).IsAssignableFrom(f.FieldType))
            .Select(f => (View: f.GetValue(page), f.Name)).Where(n => n.View != null)
            .GroupBy(n => n.View).ToDictionary(g => g.Key, g => g.First().Name);
        var screen = new StringBuilder();
        screen.AppendLine($"=== {page.Title}{(_activity.Window.HiddenBars != 0 ? " (Vollbild)" : string.Empty)}");
        if (page.ToolbarItems.Count > 0)
            screen.AppendLine("Toolbar: " + string.Join(" ", page.ToolbarItems.Select(t => $"[{t.Text}]")));

        foreach (var view in Views(page))
        {
            switch (view)
            {
                case Label { Text.Length: > 0 } label:
                    screen.AppendLine((label.GestureRecognizers.Count > 0 ? "» " : string.Empty) + label.Text);
                    break;
                case Button { Text.Length: > 0 } button:
                    screen.AppendLine($"[{button.Text}]");
                    break;
                case Entry entry:
                    screen.AppendLine($"{names.GetValueOrDefault(entry)}: {(entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text)}{(entry.IsEnabled ? string.Empty : " (gesperrt)")}");
                    break;
                case Switch toggle:
                    screen.AppendLine($"{names.GetValueOrDefault(toggle)}: {(toggle.IsToggled ? "an" : "aus")}{(toggle.IsEnabled ? string.Empty : " (gesperrt)")}");
                    break;
                case ActivityIndicator { IsRunning: true }:
                    screen.AppendLine("(lädt)");
                    break;
                case Image image when image.Source != null:
                    var size = (image as CachedImage)?.Loaded is { } loaded ? $" ({loaded.OriginalWidth}x{loaded.OriginalHeight})" : string.Empty;
                    screen.AppendLine($"{(image.GestureRecognizers.Count > 0 ? "» " : string.Empty)}Bild: {Source(image.Source)}{size}");
                    break;
                case WebView web:
                    screen.AppendLine("Web: " + WebText(web));
                    break;
                case MapView map:
                    map.Show();
                    screen.AppendLine("Karte: " + string.Join(", ", map.InfoFeatures.Select(f => f.Feature["Name"]).Where(n => n != null)));
                    break;
                case ListView list:
                    if (list.Header is Label header)
                        screen.AppendLine(header.Text);
                    foreach (var row in Rows(list))
                        screen.AppendLine((row.Item == null ? "# " : "> ") + string.Join(" | ", row.Texts));
                    break;
                case CarouselView carousel when carousel.ItemsSource != null:
                    var item = carousel.ItemsSource.Cast<object>().ElementAtOrDefault(carousel.Position);
                    if (carousel.ItemTemplate?.CreateContent() is View slide)
                    {
                        slide.BindingContext = item;
                        foreach (var inner in Views(slide).Prepend(slide))
                        {
                            if (inner is Label { Text.Length: > 0 } caption)
                                screen.AppendLine(caption.Text);
                            else if (inner is Image { Source: not null } picture)
                                screen.AppendLine("Bild: " + Source(picture.Source));
                        }
                    }
                    screen.AppendLine($"({carousel.Position + 1} von {carousel.ItemsSource.Cast<object>().Count()})");
                    break;
            }
        }

        var dialogs = Dialogs;
        if (dialogs.LoadingText != null)
            screen.AppendLine($"<Laden: {dialogs.LoadingText}>");
        if (dialogs.Confirmation is { } confirm)
            screen.AppendLine($"<Frage: {confirm.Title}: {confirm.Message} [{confirm.Ok}] [{confirm.Cancel}]>");
        if (dialogs.Sheet is { } sheet)
            screen.AppendLine($"<Auswahl: {sheet.Title}: {string.Join(" ", sheet.Options.Append(sheet.Cancel).Where(o => o != null).Select(o => $"[{o.Text}]"))}>");
        if (PhonePermissions.Dialog is { } system)
            screen.AppendLine(system.ToString());
        lock (dialogs.Toasts)
        {
            foreach (var toast in dialogs.Toasts.Skip(_toastsShown))
                screen.AppendLine($"<Toast: {toast.Message}>");
            if (markSeen)
                _toastsShown = dialogs.Toasts.Count;
        }
        lock (Phone.Outside)
        {
            foreach (var outside in Phone.Outside.Skip(_outsideShown))
                screen.AppendLine($"<{outside}>");
            if (markSeen)
                _outsideShown = Phone.Outside.Count;
        }
        return screen.ToString();
    });

    private static string Source(ImageSource source) => source switch
    {
        FileImageSource file => Path.GetFileName(file.File),
        UriImageSource uri => uri.Uri.OriginalString,
        _ => source.ToString()
    };

    private static string WebText(WebView web)
    {
        if (web.Handler?.PlatformView is Android.Webkit.WebView { Url: not null } platform && web.Source is not HtmlWebViewSource)
            return platform.Url;
        return web.Source switch
        {
            UrlWebViewSource url => url.Url,
            HtmlWebViewSource html => WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html.Html ?? string.Empty, "<style>.*?</style>|<[^>]+>", " "), @"\s+", " ")).Trim(),
            _ => string.Empty
        };
    }

    /// <summary>
    /// The web view handler of the phone: its platform view is the Android web view, and a URL
    /// source is loaded in it, so the page load goes through the client the app attached.
    /// </summary>
    private sealed class PhoneWebViewHandler : WebViewHandler
    {
        private static readonly PropertyMapper<IWebView, IWebViewHandler> PhoneMapper = new(Mapper)
        {
            [nameof(IWebView.Source)] = (handler, view) =>
            {
                if (view.Source is UrlWebViewSource { Url: not null } url)
                    ((Android.Webkit.WebView)handler.PlatformView).LoadUrl(url.Url);
            }
        };

        public PhoneWebViewHandler() : base(PhoneMapper)
        {
        }

        protected override object CreatePlatformView() => new Android.Webkit.WebView();
    }
}
