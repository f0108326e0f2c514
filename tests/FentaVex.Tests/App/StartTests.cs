/*
 * Checks the app right after the phone host starts it and when it goes to sleep: the flyout main
 * page with Discover as its only detail page, a saved language applied before the first page is
 * built, and cookies written on sleep.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FentaVex.Core.Net;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using FentaVex.Mobile.ViewModels;
using FentaVex.Mobile.Views;
using FentaVex.Tests.Core;
using Xamarin.Forms;

namespace FentaVex.Tests.App;

/// <summary>The start, and the app going to sleep.</summary>
public class StartTests(SitesFixture sites) : AppTest(sites)
{
    [Fact]
    public async Task Start_opens_Discover_in_the_flyout_on_the_default_sites_first_page()
    {
        // The page tree is read on the UI thread.
        var (flyout, detail, discover) = await Ui(() =>
        {
            var main = (MainPage)Phone.App.MainPage;
            var navigation = (NavigationPage)main.Detail;
            return (main, navigation, (DiscoverPage)navigation.CurrentPage);
        });
        var viewModel = (DiscoverPageViewModel)discover.BindingContext;

        Assert.Equal("MangaNato", viewModel.SelectedWebsite.Name);
        // The default site's first list page, in the site's order.
        Assert.Equal(["Blade of the Quiet River", "Paper Moon Bakery", "Starfall Courier", "The Ninth Lighthouse", "Red Comet Academy"],
            viewModel.Mangas.Select(x => x.Name));
        Assert.Equal("1.0.0", ((MainPageViewModel)flyout.BindingContext).AppVersion);
        Assert.Single(detail.Navigation.NavigationStack);
    }

    [Fact]
    public async Task Saved_language_is_applied_before_the_first_page()
    {
        AppSettings.Language = Language.VI;
        // Restarting the host makes the startup read the language saved just above.
        Phone.Stop();
        await InitializeAsync();

        // The menu titles of the flyout, in layout order.
        var menu = await Ui(() => Descendants(((MainPage)Phone.App.MainPage).Flyout).OfType<Mobile.Views.Controls.NavigationItem>().Select(x => x.Title).ToList());
        Assert.Equal(["Khám phá", "Đã tải", "Theo dõi", "Lịch sử", "Đánh giá ứng dụng", "Cài đặt"], menu);
    }

    [Fact]
    public async Task Sleep_saves_the_cookies_of_the_http_handler()
    {
        await Ui(() => Phone.App.SendSleep());

        var saved = File.ReadAllText(CookieContainterHelper.FilePath);
        // The saved file holds a cookie named session.
        Assert.Contains("\"Name\":\"session\"", saved);
    }
}
