/*
 * Covers the settings page, the license web view and the ads page on the same phone host as the
 * other app tests. OpenSettings navigates by page name and waits for the settings view model. The
 * tests then change a setting on the UI thread and check both AppSettings and what the shown page
 * displays.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using FentaVex.Mobile.ViewModels;
using FentaVex.Mobile.Views;
using FentaVex.Mobile.Views.Controls;
using FentaVex.Tests.Core;
using Xamarin.Forms;

namespace FentaVex.Tests.App;

/// <summary>Settings and language, web view, ads page.</summary>
public class SettingTests(SitesFixture sites) : AppTest(sites)
{
    private async Task<SettingPageViewModel> OpenSettings()
    {
        await Navigate("SettingPage");
        await Until(() => Shown<SettingPageViewModel>() != null);
        return Shown<SettingPageViewModel>();
    }

    [Fact]
    public async Task Choosing_a_language_stores_it_and_rebuilds_the_stack_in_its_strings()
    {
        var settings = await OpenSettings();
        // Picking a language rebuilds the navigation, so the test waits for a new settings page
        // with the translated title and a stack of just that page.
        await Ui(() => settings.SelectedLanguage = settings.Languages.Single(x => x.Language == Language.VI));
        await Until(() => Phone.ShownPage is SettingPage { Title: "Cài đặt" } && ((NavigationPage)((MainPage)Phone.App.MainPage).Detail).Navigation.NavigationStack.Count == 1);
        Assert.Equal(Language.VI, AppSettings.Language);

        // The rebuild created a new view model, so the old reference no longer belongs to the
        // shown page.
        settings = Shown<SettingPageViewModel>();
        await Ui(() => settings.SelectedLanguage = settings.Languages.Single(x => x.Language == Language.System));
        await Until(() => Shown<SettingPageViewModel>() != settings);
        // System follows the installed UI culture: a Vietnamese culture gives the Vietnamese
        // title, and any other gives the English one.
        var system = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName == "vi" ? "Cài đặt" : "Settings";
        Assert.Equal(system, await Ui(() => Phone.ShownPage.Title));
    }

    [Fact]
    public async Task Preload_mode_is_stored_and_clear_cache_empties_the_image_cache_with_a_toast()
    {
        var settings = await OpenSettings();
        await Ui(() => settings.PreloadMode = PreloadMode.Always);
        Directory.CreateDirectory(Phone.ImageCacheFolder);
        // A one-byte file, so the cache has something to clear.
        File.WriteAllBytes(Path.Combine(Phone.ImageCacheFolder, "image"), [1]);
        await Run(settings.ClearCacheCommand);

        await Until(() => Output.ToString().Contains("[toast] Cache cleared"));
        // Clearing removes the cache folder itself, not only its files, and leaves the preload
        // mode as it was.
        Assert.False(Directory.Exists(Phone.ImageCacheFolder));
        Assert.Equal(PreloadMode.Always, AppSettings.PreloadMode);
    }

    [Fact]
    public async Task License_opens_the_web_view_on_its_address()
    {
        await OpenSettings();
        // The toolbar item is activated the way a tap would activate it.
        await Ui(() => ((IMenuItemController)Phone.ShownPage.ToolbarItems.Single(x => x.Text == "License")).Activate());
        await Until(() => Phone.ShownPage is WebViewPage);

        var source = await Ui(() => ((WebView)((ContentPage)Phone.ShownPage).Content).Source);
        Assert.Equal("https://app.example/license", ((UrlWebViewSource)source).Url);
    }

    [Fact]
    public async Task Ads_page_shows_one_banner_per_size()
    {
        await Navigate("AdsPage");
        await Until(() => Phone.ShownPage is AdsPage);

        // The ads page should hold eight banners, in the order of the list below, and the last
        // three are the same size.
        var sizes = await Ui(() => Descendants(Phone.ShownPage).OfType<AdsView>().Select(x => x.Size).ToArray());
        Assert.Equal([AdsView.Sizes.Standardbanner, AdsView.Sizes.LargeBanner, AdsView.Sizes.MediumRectangle, AdsView.Sizes.FullBanner,
            AdsView.Sizes.Leaderboard, AdsView.Sizes.SmartBannerPortrait, AdsView.Sizes.SmartBannerPortrait, AdsView.Sizes.SmartBannerPortrait], sizes);
    }
}
