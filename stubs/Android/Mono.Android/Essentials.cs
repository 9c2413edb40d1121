// Stand-in for the Essentials implementations that MAUI's Android build brings: the phone's
// preferences, secure storage, network, device and display facts, files, GPS and the apps that
// links, maps, shares and the clipboard go to. Installed through each class's internal
// SetDefault/SetCurrent hook, as a platform build has them built in.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Android.Host;

/// <summary>The phone's own state: its folder, network, GPS, display and what other apps got.</summary>
public static class Phone
{
    private static DisplayInfo _display;

    public static string Folder { get; private set; }

    public static bool Online { get; set; } = true;

    /// <summary>The GPS position; null when the phone has no fix.</summary>
    public static Location Position { get; set; }

    /// <summary>What was opened in, shared with or copied to other apps, newest last.</summary>
    public static List<string> Outside { get; } = new();

    public static DisplayInfo Display => _display;

    public static event EventHandler<DisplayInfoChangedEventArgs> DisplayChanged;

    /// <summary>Installs the Essentials implementations for a phone that keeps its data in the folder.</summary>
    public static void Install(string folder)
    {
        Folder = folder;
        Directory.CreateDirectory(folder);
        // .NET reads the application data folder from XDG_CONFIG_HOME on Linux, if it exists.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(folder, "config")).FullName);
        Online = true;
        Position = null;
        Outside.Clear();
        _display = new DisplayInfo(1080, 1920, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);

        var apps = new OutsideApps();
        SetHook(typeof(Preferences), new StoredValues(Path.Combine(folder, "preferences.json")));
        SetHook(typeof(SecureStorage), new StoredValues(Path.Combine(folder, "secure.json")));
        SetHook(typeof(Connectivity), new PhoneConnectivity());
        SetHook(typeof(DeviceInfo), new PhoneInfo());
        SetHook(typeof(DeviceDisplay), new PhoneDisplay());
        SetHook(typeof(AppInfo), new PhoneAppInfo());
        SetHook(typeof(FileSystem), new PhoneFileSystem(folder));
        SetHook(typeof(Geolocation), new PhoneGeolocation());
        SetHook(typeof(Launcher), apps);
        SetHook(typeof(Browser), apps);
        SetHook(typeof(Map), apps);
        SetHook(typeof(Share), apps);
        SetHook(typeof(Clipboard), apps);
        PhonePermissions.Install(folder);
    }

    /// <summary>Turns the phone: width and height swap and the display change is reported.</summary>
    public static void Rotate()
    {
        var portrait = _display.Orientation != DisplayOrientation.Landscape;
        _display = new DisplayInfo(_display.Height, _display.Width, _display.Density,
            portrait ? DisplayOrientation.Landscape : DisplayOrientation.Portrait,
            portrait ? DisplayRotation.Rotation90 : DisplayRotation.Rotation0);
        DisplayChanged?.Invoke(null, new DisplayInfoChangedEventArgs(_display));
    }

    private static void SetHook(Type essentials, object implementation)
    {
        var hook = essentials.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic)
                   ?? essentials.GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic);
        hook!.Invoke(null, new[] { implementation });
    }

    /// <summary>Values kept as text in a JSON file, as preferences and secure storage keep them on the phone.</summary>
    internal sealed class StoredValues : IPreferences, ISecureStorage
    {
        private readonly string _file;
        private readonly Dictionary<string, string> _values;

        public StoredValues(string file)
        {
            _file = file;
            _values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();
        }

        private void Save()
        {
            lock (_values)
                File.WriteAllText(_file, JsonSerializer.Serialize(_values));
        }

        public bool ContainsKey(string key, string sharedName = null)
        {
            lock (_values)
                return _values.ContainsKey(key);
        }

        public void Remove(string key, string sharedName = null)
        {
            lock (_values)
                _values.Remove(key);
            Save();
        }

        public void Clear(string sharedName = null)
        {
            lock (_values)
                _values.Clear();
            Save();
        }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            lock (_values)
            {
                if (value == null)
                    _values.Remove(key);
                else
                    _values[key] = value is DateTime date ? date.ToBinary().ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            Save();
        }

        /// <summary>
        /// The sharedName argument is ignored, so every shared container reads and writes the one
        /// file, unlike MAUI, which keeps each named container apart.
        /// </summary>
        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            string text;
            lock (_values)
            {
                if (!_values.TryGetValue(key, out text))
                    return defaultValue;
            }
            if (typeof(T) == typeof(DateTime))
                return (T)(object)DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        public Task<string> GetAsync(string key) => Task.FromResult(Get<string>(key, null));

        /// <summary>
        /// Values are written unencrypted to the JSON file, unlike MAUI's Android secure storage,
        /// which encrypts them.
        /// </summary>
        public Task SetAsync(string key, string value)
        {
            Set(key, value);
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            var had = ContainsKey(key);
            Remove(key, null);
            return had;
        }

        public void RemoveAll() => Clear();
    }

    private sealed class PhoneConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => Online ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();
        /// <summary>
        /// Changing Online never raises ConnectivityChanged in this stub, while MAUI raises it when
        /// the network changes.
        /// </summary>
        public NetworkAccess NetworkAccess => Online ? NetworkAccess.Internet : NetworkAccess.None;
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    private sealed class PhoneInfo : IDeviceInfo
    {
        public string Model => "Pixel 7";
        public string Manufacturer => "Google";
        public string Name => "Pixel 7";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Physical;
    }

    private sealed class PhoneDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => Display;

        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged
        {
            add => DisplayChanged += value;
            remove => DisplayChanged -= value;
        }
    }

    private sealed class PhoneAppInfo : IAppInfo
    {
        private static Version AppVersion => Assembly.Load("Elbenor").GetName().Version;

        /// <summary>
        /// Does nothing in this stub; on Android it opens the app's settings page.
        /// </summary>
        public void ShowSettingsUI()
        {
        }

        public string PackageName => "de.elbenor.app";
        public string Name => "Elbenor";
        public string VersionString => AppVersion.ToString(3);
        public Version Version => AppVersion;
        /// <summary>
        /// Taken from the assembly's revision number, while on Android it is the package's version
        /// code.
        /// </summary>
        public string BuildString => AppVersion.Revision.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Always Light in this stub, whereas MAUI reports the system's light or dark setting.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    private sealed class PhoneFileSystem : IFileSystem
    {
        public PhoneFileSystem(string folder)
        {
            AppDataDirectory = Directory.CreateDirectory(Path.Combine(folder, "files")).FullName;
            CacheDirectory = Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName;
        }

        public string CacheDirectory { get; }
        public string AppDataDirectory { get; }

        /// <summary>The app package's files are the ones its build put beside the app.</summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    private sealed class PhoneGeolocation : IGeolocation
    {
        public Task<Location> GetLastKnownLocationAsync() => Located();
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Located();

        /// <summary>As on Android, the location permission is requested first and the position given only once it is granted.</summary>
        private static async Task<Location> Located()
        {
            var status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
                throw new PermissionException($"LocationWhenInUse permission was not granted: {status}");
            return Position;
        }

        /// <summary>
        /// Gives false and never raises LocationChanged, whereas MAUI starts listening and reports
        /// new positions.
        /// </summary>
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);

        public void StopListeningForeground()
        {
        }

        public bool IsListeningForeground => false;
        public bool IsEnabled => true;
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed;
    }

    /// <summary>The phone's other apps: each keeps what it was handed, for the screen to show.</summary>
    private sealed class OutsideApps : ILauncher, IBrowser, IMap, IShare, IClipboard
    {
        private static readonly string[] Schemes = { "http", "https", "mailto", "tel", "geo" };
        private string _clipboard;

        private static Task<bool> Hand(string what)
        {
            lock (Outside)
                Outside.Add(what);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Only the listed schemes count as openable here; Android asks whether any installed app
        /// handles the URI.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(Schemes.Contains(uri.Scheme));
        public Task<bool> OpenAsync(Uri uri) => Hand("geöffnet: " + uri.OriginalString);
        public Task<bool> OpenAsync(OpenFileRequest request) => Hand($"geöffnet: {request.File.FullPath} ({request.Title})");
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Hand("Browser: " + uri.OriginalString);

        public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options) =>
            Hand(string.Create(CultureInfo.InvariantCulture, $"Karte: {options?.Name} {latitude:0.#####},{longitude:0.#####} ({options?.NavigationMode})"));

        public Task OpenAsync(Placemark placemark, MapLaunchOptions options) => Hand($"Karte: {options?.Name} {placemark.Thoroughfare}");
        public Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options) => OpenAsync(latitude, longitude, options).ContinueWith(_ => true);
        public Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options) => OpenAsync(placemark, options).ContinueWith(_ => true);
        public Task RequestAsync(ShareTextRequest request) => Hand("geteilt: " + request.Text);
        public Task RequestAsync(ShareFileRequest request) => Hand("geteilt: " + request.File.FullPath);
        public Task RequestAsync(ShareMultipleFilesRequest request) => Hand("geteilt: " + string.Join(", ", request.Files.Select(f => f.FullPath)));

        public Task SetTextAsync(string text)
        {
            _clipboard = text;
            return Hand("kopiert: " + text);
        }

        public Task<string> GetTextAsync() => Task.FromResult(_clipboard);
        public bool HasText => _clipboard != null;
        /// <summary>
        /// Never raised in this stub, although MAUI raises it when the clipboard content changes.
        /// </summary>
        public event EventHandler<EventArgs> ClipboardContentChanged;
    }
}
