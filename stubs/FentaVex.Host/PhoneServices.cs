// Part of the host, the stand-in for the phone: the services the phone head hands the app through
// its platform initializer. Plain stand-ins: they print what a phone would show and do no more.
using FentaVex.Core.Net;
using FentaVex.Mobile.Services;
using FentaVex.Mobile.Views.Controls;
using Prism.Ioc;

namespace FentaVex.Host;

internal sealed class PlatformInitializer(Phone phone) : IPlatformInitializer
{
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterInstance<IApplicationService>(phone.ApplicationService);
        containerRegistry.RegisterInstance<IAdsService>(phone.AdsService);
        containerRegistry.RegisterInstance<IAnalyticsService>(new AnalyticsServiceStandIn(phone));
        containerRegistry.RegisterInstance<ICacheService>(new CacheServiceStandIn(phone));
    }
}

public sealed class ApplicationServiceStandIn(Phone phone) : IApplicationService
{
    public const string StoreAddress = "market://details?id=com.fentavex.mobile";

    public bool IsSystemUiVisible { get; private set; } = true;

    public void ExitApp() => phone.Stop();

    public void OpenStore() => phone.Print($"[store] {StoreAddress}");

    public void OpenMangaReactStore() => phone.Print("[store] market://search?q=MangaReact");

    public void ShowShortTimeToast(string text) => phone.Print($"[toast] {text}");

    public void ShowLongTimeToast(string text) => phone.Print($"[toast] {text}");

    public void HideSystemUI() => IsSystemUiVisible = false;

    public void ShowSystemUI() => IsSystemUiVisible = true;

    /// <summary>
    /// Empties the image cache folder.
    /// </summary>
    public void ClearCache()
    {
        if (Directory.Exists(phone.ImageCacheFolder))
        {
            Directory.Delete(phone.ImageCacheFolder, true);
        }
    }
}

/// <summary>
/// There is never an ad to show: interstitials are not shown, banners are only recorded, and a
/// reward ad counts as an empty ad watched to the end.
/// </summary>
public sealed class AdsServiceStandIn(Phone phone) : IAdsService
{
    public List<AdsView.Sizes> PreloadedBanners { get; } = new();

    public void PreloadBanner(AdsView.Sizes size) => PreloadedBanners.Add(size);

    public void ClearPreloadedBanner() => PreloadedBanners.Clear();

    public bool ShowInterstitialAd() => false;

    public bool ShowRewardAd(Action onEarnedReward)
    {
        phone.Print("[ad] reward ad watched");
        onEarnedReward();
        return true;
    }
}

internal sealed class AnalyticsServiceStandIn(Phone phone) : IAnalyticsService
{
    public void LogEvent(string eventName, string value = null) =>
        phone.Print(value == null ? $"[analytics] {eventName}" : $"[analytics] {eventName}: {value}");
}

/// <summary>
/// Downloads an image through the app's HTTP client into the image cache folder, in the
/// background.
/// </summary>
internal sealed class CacheServiceStandIn(Phone phone) : ICacheService
{
    public void CacheImage(string url) => _ = Task.Run(async () =>
    {
        try
        {
            var image = await HttpClientHelper.GetImageAsync(url);
            Directory.CreateDirectory(phone.ImageCacheFolder);
            await File.WriteAllBytesAsync(Path.Combine(phone.ImageCacheFolder, phone.Platform.GetMD5Hash(url)), image);
        }
        catch (Exception e)
        {
            phone.Print($"[cache] {url} failed: {e.Message}");
        }
    });
}
