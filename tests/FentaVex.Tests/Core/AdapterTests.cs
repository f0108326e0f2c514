/*
 * Runs the same checks against each site adapter, with one theory case per name in Adapters.Names.
 * The constructor sends all requests to the sites fixture through sites.Use(). Adapters.Get(name)
 * gives the IRemoteWebsite, and the tests walk from list pages and search to a title's details,
 * its genre and author lists, and its chapters' image addresses and bytes. IronLotusOn finds one
 * known title by search and loads its page, and the detail and chapter tests share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FentaVex.Core.Common;
using FentaVex.Core.Net;
using FentaVex.Core.Remote;

namespace FentaVex.Tests.Core;

/// <summary>Each site adapter reading the sites stand-in's pages.</summary>
public class AdapterTests : IClassFixture<SitesFixture>
{
    // A completed, hot title of the stand-in's catalogue: Action, Fantasy; by Mara Quill, who
    // also wrote Salt and Embers; three chapters, the first of three pages.
    private const string IronLotus = "Iron Lotus";
    /// <summary>
    /// Compared with the first bytes of each downloaded image.
    /// </summary>
    private static readonly byte[] PngSignature = [137, 80, 78, 71, 13, 10, 26, 10];

    public static TheoryData<string> Sites => Adapters.Names;

    /// <summary>
    /// xUnit creates a new instance for each test, so the fixture is put into use before every
    /// test.
    /// </summary>
    public AdapterTests(SitesFixture sites) => sites.Use();

    private static async Task<(IRemoteWebsite Site, FentaVex.Core.Entities.Manga Manga)> IronLotusOn(string name)
    {
        var site = Adapters.Get(name);
        var found = await site.Search(IronLotus);
        // Search must return exactly one result, and its Url loads the full title.
        return (site, await site.GetMangaAsync(Assert.Single(found).Url));
    }

    [Theory, MemberData(nameof(Sites))]
    public async Task List_pages_follow_on_and_end_with_an_empty_page(string name)
    {
        var site = Adapters.Get(name);
        var first = await site.GetListMangaAtPageAsync(site.Website.MangaListUrl, 1);
        var second = await site.GetListMangaAtPageAsync(site.Website.MangaListUrl, 2);

        Assert.NotEmpty(first);
        Assert.NotEmpty(second);
        // Consecutive pages must not repeat a title.
        Assert.Empty(first.Select(m => m.Url).Intersect(second.Select(m => m.Url)));
        Assert.All(first.Concat(second), m =>
        {
            Assert.False(string.IsNullOrWhiteSpace(m.Name));
            Assert.StartsWith("http", m.Url);
            Assert.StartsWith("http", m.Thumbnail);
            Assert.Equal(site.Website.Name, m.Website);
        });
        // Only these sites mark hot titles in their lists.
        Assert.Equal(name is "MangaNato" or "Nettruyen" or "TruyenVN", first.Any(m => m.IsHot));
        // Page 9 is past the end of the list and must come back empty.
        Assert.Empty(await site.GetListMangaAtPageAsync(site.Website.MangaListUrl, 9));
        // OtherMangaLists may be null; each list it names must have a first page.
        foreach (var list in site.Website.OtherMangaLists ?? [])
        {
            Assert.NotEmpty(await site.GetListMangaAtPageAsync(list.Url, 1));
        }
    }

    [Theory, MemberData(nameof(Sites))]
    public async Task Search_finds_titles_by_name(string name)
    {
        // Spaces around the key and lower case still find the one title.
        var found = await Adapters.Get(name).Search(" iron lotus ");

        Assert.Equal(IronLotus, Assert.Single(found).Name);
    }

    [Theory, MemberData(nameof(Sites))]
    public async Task A_genre_of_the_site_lists_only_titles_of_that_genre(string name)
    {
        var site = Adapters.Get(name);
        // The genre list must contain exactly one genre named Action.
        var action = Assert.Single(await site.GetListGenreAsync(), g => g.Name == "Action");

        var listed = await site.GetListMangaAtPageAsync(action.Url, 1);

        Assert.NotEmpty(listed);
        foreach (var manga in listed)
        {
            // Loads each listed title's own page, so the check costs one request per title.
            Assert.Contains((await site.GetMangaAsync(manga.Url)).Genres, g => g.Name == "Action");
        }
    }

    [Theory, MemberData(nameof(Sites))]
    public async Task A_manga_has_its_details_and_chapters_in_reading_order(string name)
    {
        var (site, manga) = await IronLotusOn(name);

        Assert.Equal(IronLotus, manga.Name);
        Assert.Equal(MangaStatus.Completed, manga.Status);
        // MangaReader's adapter reads no view count.
        Assert.InRange(manga.ReadCount, name == "MangaReader" ? 0 : 1_800_000, name == "MangaReader" ? 0 : 1_840_000);
        Assert.Equal(["Action", "Fantasy"], manga.Genres.Select(g => g.Name));
        Assert.All(manga.Genres, g => Assert.StartsWith("http", g.Url));
        Assert.Contains("lotus of iron", manga.Description);
        Assert.StartsWith("http", manga.Thumbnail);
        Assert.Equal(site.Website.Name, manga.Website);
        Assert.Equal(3, manga.ChapterCount);
        // Reading order means indexes 1 to 3, each name ending in its index, and a distinct
        // address per chapter.
        Assert.Equal([1, 2, 3], manga.Chapters.Select(c => c.Index));
        Assert.All(manga.Chapters, c => Assert.EndsWith(c.Index.ToString(), c.Name.Trim()));
        Assert.Equal(3, manga.Chapters.Select(c => c.Url).Distinct().Count());

        // Discover opens an author's link as a list of that author's titles; MangaReader's
        // author row has no links.
        var author = Assert.Single(manga.Authors);
        Assert.Equal("Mara Quill", author.Name);
        if (name == "MangaReader")
        {
            Assert.Null(author.Url);
            return;
        }
        var byAuthor = (await site.GetListMangaAtPageAsync(author.Url, 1)).Select(m => m.Name);
        // Order sorts the names, so the site's own list order does not matter.
        Assert.Equal([IronLotus, "Salt and Embers"], byAuthor.Order());
    }

    [Theory, MemberData(nameof(Sites))]
    public async Task A_chapter_gives_its_image_addresses_which_download(string name)
    {
        var (site, manga) = await IronLotusOn(name);
        var chapterUrl = manga.Chapters[0].Url;

        var urls = await site.GetListImageUrlAsync(chapterUrl);

        // Three distinct addresses for the three pages of chapter 1.
        Assert.Equal(3, urls.Distinct().Count());
        // The single-page way (MangaReader's own; the others count the list) gives the same.
        Assert.Equal(3, await site.GetImageCountAsync(chapterUrl));
        // Page numbers passed to GetChapterImageUrl start at 1.
        for (var i = 1; i <= urls.Count; i++)
        {
            Assert.Equal(urls[i - 1], await site.GetChapterImageUrl(chapterUrl, i));
        }
        foreach (var url in urls)
        {
            Assert.Equal(PngSignature, (await HttpClientHelper.GetImageAsync(url)).Take(PngSignature.Length));
        }
    }

    [Theory, MemberData(nameof(Sites))]
    public async Task A_missing_page_throws_HttpRequestException(string name)
    {
        var site = Adapters.Get(name);

        // TrimEnd keeps the address free of a double slash after the base.
        await Assert.ThrowsAsync<HttpRequestException>(() => site.GetMangaAsync(site.Website.BaseUrl.TrimEnd('/') + "/no/such/title"));
    }
}
