// Stand-in for the device behind the real Microsoft.Maui.Essentials (not a MAUI part):
// preferences and secure storage kept as files under one data folder, that folder for FileSystem,
// always online, a WinUI desktop, a main thread that is the stand-in's UI thread; the browser and the
// launcher only note the address (Opened), the file picker asks for a path through Dialogs.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Hosting
{
    public static class DeviceStandIn
    {
        public static string DataFolder { get; private set; }

        // What the app opened in the browser or the launcher, the newest last
        public static List<Uri> Opened { get; } = new List<Uri>();

        // Installs the stand-ins; data lives under dataFolder (preferences.json, secure.json, AppData/, Cache/)
        public static void Install(string dataFolder)
        {
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            Preferences.SetDefault(new FilePreferences(Path.Combine(dataFolder, "preferences.json")));
            SecureStorage.SetDefault(new FileSecureStorage(Path.Combine(dataFolder, "secure.json")));
            FileSystem.SetCurrent(new FolderFileSystem(dataFolder));
            Connectivity.SetCurrent(new OnlineConnectivity());
            DeviceInfo.SetCurrent(new DesktopDeviceInfo());
            AppInfo.SetCurrent(new DesktopAppInfo());
            Launcher.SetDefault(new NotingLauncher());
            Browser.SetDefault(new NotingLauncher());
            FilePicker.SetDefault(new AskingFilePicker());
            AppHost.UseUiThread();
        }
    }

    class JsonFileStore
    {
        readonly string _path;
        readonly ConcurrentDictionary<string, string> _values;

        public JsonFileStore(string path)
        {
            _path = path;
            _values = File.Exists(path)
                ? new ConcurrentDictionary<string, string>(JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)))
                : new ConcurrentDictionary<string, string>();
        }

        public bool TryGet(string key, out string value) => _values.TryGetValue(key, out value);

        public void Set(string key, string value)
        {
            _values[key] = value;
            Save();
        }

        public bool Remove(string key)
        {
            bool removed = _values.TryRemove(key, out _);
            Save();
            return removed;
        }

        public void Clear()
        {
            _values.Clear();
            Save();
        }

        void Save()
        {
            lock (this)
            {
                File.WriteAllText(_path, JsonSerializer.Serialize(_values));
            }
        }
    }

    class FilePreferences : IPreferences
    {
        readonly JsonFileStore _store;

        public FilePreferences(string path)
        {
            _store = new JsonFileStore(path);
        }

        static string Key(string key, string sharedName) => sharedName == null ? key : sharedName + "/" + key;

        public bool ContainsKey(string key, string sharedName = null) => _store.TryGet(Key(key, sharedName), out _);

        public void Remove(string key, string sharedName = null) => _store.Remove(Key(key, sharedName));

        /// <summary>
        /// sharedName is ignored and every stored key is removed, whereas MAUI's Clear(sharedName)
        /// empties only that shared container.
        /// </summary>
        public void Clear(string sharedName = null) => _store.Clear();

        /// <summary>
        /// Any T is turned into text with Convert.ToString here, whereas MAUI's Preferences throws
        /// NotSupportedException for a type it does not store.
        /// </summary>
        public void Set<T>(string key, T value, string sharedName = null)
        {
            string text = value is DateTime dateTime ? dateTime.ToBinary().ToString() : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            _store.Set(Key(key, sharedName), text);
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            if (!_store.TryGet(Key(key, sharedName), out string text))
            {
                return defaultValue;
            }
            if (typeof(T) == typeof(DateTime))
            {
                return (T)(object)DateTime.FromBinary(long.Parse(text));
            }
            return (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Values go into the JSON file as plain text, whereas MAUI's SecureStorage encrypts them with
    /// the platform's protected storage.
    /// </summary>
    class FileSecureStorage : ISecureStorage
    {
        readonly JsonFileStore _store;

        public FileSecureStorage(string path)
        {
            _store = new JsonFileStore(path);
        }

        public Task<string> GetAsync(string key) => Task.FromResult(_store.TryGet(key, out string value) ? value : null);

        /// <summary>
        /// A null value is stored and read back as null here, whereas MAUI's SetAsync throws
        /// ArgumentNullException.
        /// </summary>
        public Task SetAsync(string key, string value)
        {
            _store.Set(key, value);
            return Task.CompletedTask;
        }

        public bool Remove(string key) => _store.Remove(key);

        public void RemoveAll() => _store.Clear();
    }

    class FolderFileSystem : IFileSystem
    {
        public FolderFileSystem(string folder)
        {
            AppDataDirectory = Directory.CreateDirectory(Path.Combine(folder, "AppData")).FullName;
            CacheDirectory = Directory.CreateDirectory(Path.Combine(folder, "Cache")).FullName;
        }

        public string CacheDirectory { get; }

        public string AppDataDirectory { get; }

        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    class OnlineConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.Ethernet };

        public NetworkAccess NetworkAccess => NetworkAccess.Internet;

        /// <summary>
        /// Handlers are dropped and the event never fires; MAUI raises it when the network state
        /// changes.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    class DesktopDeviceInfo : IDeviceInfo
    {
        public string Model => "Console";
        public string Manufacturer => "JalsaLor";
        public string Name => Environment.MachineName;
        public string VersionString => Environment.OSVersion.VersionString;
        public Version Version => Environment.OSVersion.Version;
        public DevicePlatform Platform => DevicePlatform.WinUI;
        public DeviceIdiom Idiom => DeviceIdiom.Desktop;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    class DesktopAppInfo : IAppInfo
    {
        public string PackageName => "JalsaLor.Maui";
        public string Name => "JalsaLor";
        public string VersionString => "1.0";
        public Version Version => new Version(1, 0);
        public string BuildString => "1";
        public void ShowSettingsUI() { }
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    class NotingLauncher : ILauncher, IBrowser
    {
        static bool Note(Uri uri)
        {
            lock (DeviceStandIn.Opened)
            {
                DeviceStandIn.Opened.Add(uri);
            }
            Console.Out.WriteLine("(browser) " + uri);
            return true;
        }

        /// <summary>
        /// Every address counts as openable here, whereas MAUI asks the platform whether some app
        /// handles the URI's scheme.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri) => Task.FromResult(Note(uri));

        public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(Note(new Uri(request.File.FullPath)));

        public Task<bool> TryOpenAsync(Uri uri) => Task.FromResult(Note(uri));

        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Task.FromResult(Note(uri));
    }

    class AskingFilePicker : IFilePicker
    {
        public async Task<FileResult> PickAsync(PickOptions options = null)
        {
            string path = await Microsoft.Maui.Controls.Dialogs.Show(options?.PickerTitle ?? "Pick a file", "Type the file's path", "Cancel");
            return string.IsNullOrWhiteSpace(path) || path == "Cancel" ? null : new FileResult(Path.GetFullPath(path));
        }

        public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
        {
            FileResult file = await PickAsync(options);
            return file == null ? Array.Empty<FileResult>() : new[] { file };
        }
    }
}
