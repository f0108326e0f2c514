/*
 * Drives the browsing screens through their view models and commands on the app's UI loop, then
 * checks what Discover lists, what the phone's output records and what the toolbar shows. Each
 * test starts from Discover's first page, which the refresh checks expect to hold five titles from
 * the site Discover starts on, MangaNato. Several tests replace
 * HttpClientHelper.HttpClientHandler, either to point requests at an address with no sites behind
 * it or to hold them, and then restore it or release them. Every wait goes through Until, which
 * fails with the phone's output when its condition never holds.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FentaVex.Core.Net;
using FentaVex.Host;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.ViewModels;
using FentaVex.Mobile.Views;
using FentaVex.Sites;
using FentaVex.Tests.Core;
using Prism.Navigation;
using Xamarin.Forms;

namespace FentaVex.Tests.App;

/// <summary>The menu, Discover's lists, website switch, search and filters.</summary>
public class BrowseTests(SitesFixture sites) : AppTest(sites)
{
    /// <summary>
    /// Read anew on each use, so it is null while another page is on top; conditions that run
    /// across navigation use Discover?. for that reason.
    /// </summary>
    private DiscoverPageViewModel Discover => Shown<DiscoverPageViewModel>();

    /// <summary>
    /// Titles of Discover's current list in the order shown, for order-sensitive equality checks.
    /// </summary>
    private string[] Names => Discover.Mangas.Select(x => x.Name).ToArray();

    /// <summary>
    /// Counts a literal line in the phone's output; Regex.Escape makes characters such as '[' or
    /// '.' match themselves, so three logged 'discover_load_more' lines give 3.
    /// </summary>
    private int Count(string line) => Regex.Matches(Output.ToString(), Regex.Escape(line)).Count;

    [Fact]
    public async Task Menu_items_open_their_pages_in_the_detail_and_rate_app_opens_the_store()
    {
        // The main page and its flyout belong to the UI, so they are read through Ui, on the app's
        // loop.
        var main = await Ui(() => (MainPage)Phone.App.MainPage);
        var items = await Ui(() => Descendants(main.Flyout).OfType<Mobile.Views.Controls.NavigationItem>().ToList());
        var opened = new System.Collections.Generic.List<string>();
        // Only items whose command is NavigateTo markup are navigated here; the Rate app item has
        // another command and is run on its own afterwards.
        foreach (var item in items.Where(x => x.Command is Prism.Navigation.Xaml.NavigateToExtension))
        {
            await Run(item.Command);
            // Waits for the flyout to close and for the detail's root page type to equal the part
            // of the item's navigation name after its first '/', so a name 'A/DiscoverPage' waits
            // for DiscoverPage.
            await Until(() => !main.IsPresented && ((NavigationPage)main.Detail).RootPage.GetType().Name == ((Prism.Navigation.Xaml.NavigateToExtension)item.Command).Name.Split('/')[1]);
            opened.Add(((NavigationPage)main.Detail).RootPage.GetType().Name);
        }
        await Run(items.Single(x => x.Title == "Rate app").Command);

        // The expected order follows the order of the items in the flyout.
        Assert.Equal(["DiscoverPage", "DownloadedPage", "BookmarkPage", "HistoryPage", "SettingPage"], opened);
        // Opening the store leaves a '[store]' line with its address in the output.
        Assert.Contains($"[store] {ApplicationServiceStandIn.StoreAddress}", Output.ToString());
    }

    [Fact]
    public async Task Discover_pages_on_until_an_empty_page_and_refresh_goes_back_to_the_first()
    {
        // Starting from the first page's 5 titles, the next three pages add 5, 2 and 0, so the
        // count goes 10, 12, 12; the third load more ends on an empty page.
        foreach (var count in new[] { 10, 12, 12 })
        {
            await Run(Discover.LoadMoreCommand);
            await Until(() => !Discover.IsLoadingMore && Discover.Mangas.Count == count);
        }
        // After the empty page this load more must not ask the site again, and the refresh that
        // follows resets the list to the first page's five titles.
        await Run(Discover.LoadMoreCommand);
        await Run(Discover.RefreshCommand);
        await Until(() => !Discover.IsRefreshing && Discover.Mangas?.Count == 5);

        // The empty fourth page ended the paging: the fourth load more asked for nothing.
        Assert.Equal(3, Count("discover_load_more"));
    }

    [Fact]
    public async Task A_site_error_shows_the_error_view_and_retry_loads_again()
    {
        // Sends every site request to a local port the test expects no server on, so the refresh
        // fails and ends in the error state.
        HttpClientHelper.HttpClientHandler = new SitesHandler("http://127.0.0.1:9");
        await Run(Discover.RefreshCommand);
        await Until(() => Discover.IsError && !Discover.IsLoading);
        // A failed refresh leaves an empty list rather than the previous titles.
        Assert.Empty(Discover.Mangas);

        // Putting back a handler for the shared sites lets a retry fill the first page again.
        HttpClientHelper.HttpClientHandler = new SitesHandler(SitesUrl);
        await Run(Discover.RefreshCommand);
        await Until(() => !Discover.IsError && Discover.Mangas?.Count == 5);
    }

    [Fact]
    public async Task Switching_website_loads_it_saves_it_as_default_and_shows_its_quick_lists()
    {
        // The command sets the popup flag itself, so it is checked without waiting.
        await Run(Discover.ShowWebsiteListPopupCommand);
        Assert.True(Discover.IsWebsiteListPopupVisible);
        await Run(Discover.ShowWebsiteCommand, Discover.Websites.Single(x => x.Name == "Nettruyen"));
        // The first title's Website tells when Nettruyen's list has replaced MangaNato's.
        await Until(() => Discover.Mangas?.FirstOrDefault()?.Website == "Nettruyen");

        Assert.False(Discover.IsWebsiteListPopupVisible);
        Assert.Equal("Nettruyen", AppSettings.DefaultWebsite);
        // Secondary toolbar items are the site's quick lists in their listed order; the others are
        // the web, search and filter buttons, told apart by icon file.
        var quickLists = await Ui(() => Phone.ShownPage.ToolbarItems.Where(x => x.Order == ToolbarItemOrder.Secondary).Select(x => x.Text).ToArray());
        Assert.Equal(["Hot", "Top All", "Top Tháng", "Top Tuần", "Top Ngày", "Truyện Full", "Yêu Thích"], quickLists);
        var icons = await Ui(() => Phone.ShownPage.ToolbarItems.Where(x => x.Order != ToolbarItemOrder.Secondary).Select(x => ((FileImageSource)x.IconImageSource).File).ToArray());
        Assert.Equal(["ic_web", "ic_search", "ic_filter"], icons);
    }

    [Fact]
    public async Task Pages_of_a_list_that_was_replaced_while_they_loaded_are_dropped()
    {
        // Holds every request to manganato.com, so MangaNato's load more and refresh stay in
        // flight while the switch to Nettruyen completes.
        var held = new HeldRequests(SitesUrl, x => x.Host == "manganato.com");
        HttpClientHelper.HttpClientHandler = held;
        await Run(Discover.LoadMoreCommand);
        await Run(Discover.RefreshCommand);
        await Run(Discover.ShowWebsiteCommand, Discover.Websites.Single(x => x.Name == "Nettruyen"));
        await Until(() => Discover.Mangas?.FirstOrDefault()?.Website == "Nettruyen");
        // Every site lists the same titles, so the addresses tell the sites apart.
        var shown = Discover.Mangas.Select(x => x.Url).ToArray();
        // Releasing lets the held MangaNato requests finish after Nettruyen's list is shown; their
        // pages must not be added to it.
        held.Release.SetResult();
        await Until(() => !Discover.IsLoadingMore);
        // The extra half second gives a late result time to land before the list is compared.
        await Task.Delay(500);

        Assert.Equal(shown, Discover.Mangas.Select(x => x.Url));
        Assert.False(Discover.IsLoading);
        // Loading more afterwards still extends the new list and adds no title twice.
        await Run(Discover.LoadMoreCommand);
        await Until(() => !Discover.IsLoadingMore && Discover.Mangas.Count > shown.Length);
        Assert.Equal(Names.Length, Names.Distinct().Count());
    }

    [Fact]
    public async Task A_quick_list_loads_under_its_name_and_clearing_returns_to_the_site_list()
    {
        // The selected site's extra lists; 'Completed Manga' holds the four titles checked below,
        // in that order.
        await Run(Discover.OpenQuickUrlCommand, Discover.SelectedWebsite.OtherMangaLists.Single(x => x.Name == "Completed Manga"));
        await Until(() => Discover.Mangas?.Count == 4);
        Assert.Equal("Completed Manga", Discover.FilterMessage);
        Assert.Equal(["Iron Lotus", "Midnight Archive", "Salt and Embers", "Hollow Orchard"], Names);

        // Clearing drops the message and reloads the site's first page of five.
        await Run(Discover.ClearFilterCommand);
        await Until(() => Discover.Mangas?.Count == 5);
        Assert.Null(Discover.FilterMessage);
    }

    [Fact]
    public async Task Search_finds_the_sites_matches_sends_no_blank_key_and_opens_a_result()
    {
        await Run(Discover.SearchCommand);
        await Until(() => Shown<SearchPageViewModel>()?.Title == "MangaNato");
        var search = Shown<SearchPageViewModel>();

        // A blank key gets no search: SearchResult is checked right after the command, without a
        // wait.
        await Ui(() => search.SearchKey = "  ");
        await Run(search.SearchCommand);
        Assert.Null(search.SearchResult);
        await Ui(() => search.SearchKey = "lotus");
        await Run(search.SearchCommand);
        await Until(() => search.SearchResult != null);
        // Assert.Single also checks that 'lotus' matched exactly one title.
        await Run(search.ShowMangaCommand, Assert.Single(search.SearchResult));

        await Until(() => Shown<MangaPageViewModel>()?.Manga.Name == "Iron Lotus");
    }

    [Fact]
    public async Task Picking_a_genre_goes_back_to_Discover_listing_that_genre()
    {
        await Run(Discover.FilterCommand);
        await Until(() => Shown<FilterPageViewModel>()?.Genres != null);
        var filter = Shown<FilterPageViewModel>();
        await Run(filter.FilterCommand, filter.Genres.Single(x => x.Name == "Romance"));

        // Discover?. because Shown gives null while the filter page is still on top.
        await Until(() => Discover?.FilterMessage == "Genre: Romance" && Discover.Mangas?.Count == 3);
        Assert.Equal(["Paper Moon Bakery", "Garden of Second Chances", "Salt and Embers"], Names);
    }

    [Fact]
    public async Task NetTruyen_advanced_filter_lists_the_titles_its_choices_select()
    {
        await Run(Discover.ShowWebsiteCommand, Discover.Websites.Single(x => x.Name == "Nettruyen"));
        await Until(() => Discover.Mangas?.FirstOrDefault()?.Website == "Nettruyen");
        await Run(Discover.FilterCommand);
        await Until(() => Shown<NettruyenFilterPageViewModel>()?.Genres != null);
        var touchscreen = new Touchscreen(Phone);
        // Romance included; Comedy tapped twice, so excluded; completed titles only.
        foreach (var line in new[] { "tap Romance", "tap Comedy", "tap Comedy", "pick Đã hoàn thành", "tap Tìm kiếm" })
        {
            // Lines run one at a time, in order, since the second Comedy tap depends on the first
            // having taken effect.
            await touchscreen.RunAsync(line);
        }

        await Until(() => Discover?.FilterMessage == "Advanced filter" && Discover.Mangas?.Count == 1);
        Assert.Equal(["Salt and Embers"], Names);
    }

    [Fact]
    public async Task MangaReader_advanced_filter_hands_its_search_url_back()
    {
        // MangaReader's filter page is opened by name, without switching Discover's site first.
        await Navigate("MangaReaderFilterPage");
        await Until(() => Shown<MangaReaderFilterPageViewModel>()?.Genres != null);
        var filter = Shown<MangaReaderFilterPageViewModel>();
        // Genre 0 is stepped once, genre 1 not at all and genre 2 twice; SortBy takes the third
        // sort option.
        await Ui(() =>
        {
            filter.SearchKey = " iron lotus ";
            filter.Genres[0].NextSelectionStatus();
            filter.Genres[2].NextSelectionStatus();
            filter.Genres[2].NextSelectionStatus();
            filter.SortBy = filter.ListSortBy[2];
        });
        await Run(filter.FilterCommand);
        await Until(() => Discover?.FilterMessage == "Advanced filter" && !Discover.IsLoading);
        await Run(Discover.ShowWebViewCommand);

        // Read against the choices above: the key is trimmed and its space becomes '+', order is
        // 2, and the genre digits start 1, 0, 2 for genres 0 to 2 with the rest left at 0.
        await Until(() => Shown<WebViewPageViewModel>()?.Url ==
            "https://www.mangareader.net/search/?w=iron+lotus&rd=0&status=0&order=2&genre=102" + new string('0', 34));
    }
}
