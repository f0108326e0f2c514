// Part of the host, the stand-in for the phone: what Xamarin.Forms asks of a platform, with no
// renderer behind it. Pages and bindings work; nothing is drawn or laid out.
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using FentaVex.Core.Net;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FentaVex.Host;

internal sealed class PlatformServices : IPlatformServices
{
    public const double ScreenWidth = 392;
    public const double ScreenHeight = 800;

    /// <summary>
    /// The UI loop of the phone running now.
    /// </summary>
    public UiLoop Loop { get; set; }

    public Action<string> Print { get; set; }

    public bool IsInvokeRequired => !Loop.IsOnLoop;

    public string RuntimePlatform => Device.Android;

    /// <summary>
    /// Always Light here, unlike Xamarin.Forms on Android, where the requested theme follows the
    /// device's dark or light setting.
    /// </summary>
    public OSAppTheme RequestedTheme => OSAppTheme.Light;

    public void BeginInvokeOnMainThread(Action action) => Loop.Post(_ => action(), null);

    public Ticker CreateTicker() => new LoopTicker(this);

    public Assembly[] GetAssemblies()
    {
        // Merged resource dictionaries are found through the XAML assembly.
        _ = typeof(Xamarin.Forms.Xaml.Extensions).Assembly;
        return AppDomain.CurrentDomain.GetAssemblies();
    }

    public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small or NamedSize.Caption => 12,
        NamedSize.Medium or NamedSize.Subtitle => 16,
        NamedSize.Large => 20,
        NamedSize.Title => 22,
        NamedSize.Header => 24,
        _ => 14
    };

    public Color GetNamedColor(string name) => Color.Default;

    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
        HttpClientHelper.HttpClient.GetStreamAsync(uri, cancellationToken);

    public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

    /// <summary>
    /// Only prints the address, where Xamarin.Forms on a phone hands it to the system to open in a
    /// browser or another app.
    /// </summary>
    public void OpenUriAction(Uri uri) => Print($"[browser] {uri}");

    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => Loop.Post(__ =>
        {
            if (!callback())
            {
                timer.Dispose();
            }
        }, null), null, interval, interval);
    }

    public void QuitApplication() => Loop.Stop();

    /// <summary>
    /// Every view measures 40 high and at most the screen's width here, whatever its content, where
    /// Xamarin.Forms measures the native view.
    /// </summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
        new SizeRequest(new Size(Math.Min(widthConstraint, ScreenWidth), 40));

    /// <summary>
    /// Animation frames, about 60 a second, on the UI loop.
    /// </summary>
    private sealed class LoopTicker(PlatformServices services) : Ticker
    {
        private Timer _timer;

        protected override void EnableTimer() =>
            _timer = new Timer(_ => services.Loop.Post(__ => SendSignals(), null), null, 0, 16);

        protected override void DisableTimer() => _timer?.Dispose();
    }
}

/// <summary>
/// The app's own storage, where Xamarin.Forms caches downloaded images: a folder in its data folder.
/// </summary>
internal sealed class IsolatedStorage : IIsolatedStorageFile
{
    private static string PathOf(string path) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "isolated", path);

    public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(PathOf(path)));

    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
        Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
}

internal sealed class SystemResourcesProvider : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

internal sealed class PhoneDeviceInfo : DeviceInfo
{
    public override Size PixelScreenSize => new(PlatformServices.ScreenWidth * ScalingFactor, PlatformServices.ScreenHeight * ScalingFactor);

    public override Size ScaledScreenSize => new(PlatformServices.ScreenWidth, PlatformServices.ScreenHeight);

    public override double ScalingFactor => 2.75;
}
