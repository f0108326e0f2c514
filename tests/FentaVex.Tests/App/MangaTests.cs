/*
 * Opens titles from Discover's first page and drives the manga, chapter list, bookmark and history
 * pages through their view models, checking both what they show and what ILocalService stores.
 * Confirmations are answered by Phone.AnswerAlert, which the tests set to refuse and then to
 * accept; after refusing they wait for '-> Cancel' in the output before changing the answer.
 * Failures come from pointing the HTTP handler at a local address with no sites behind it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FentaVex.Core.Entities;
using FentaVex.Core.Net;
using FentaVex.Mobile.Services;
using FentaVex.Mobile.ViewModels;
using FentaVex.Sites;
using FentaVex.Tests.Core;

namespace FentaVex.Tests.App;

/// <summary>Manga details, bookmarks and their sync, chapter list, history.</summary>
public class MangaTests(SitesFixture sites) : AppTest(sites)
{
    [Fact]
    public async Task Details_and_chapters_are_read_from_the_site_and_stored_in_history()
    {
        var manga = (await OpenManga("Starfall Courier")).Manga;

        Assert.Equal(["Lio Park", "Dana Ruiz"], manga.Authors.Select(x => x.Name));
        Assert.Equal(["Chapter 1", "Chapter 2", "Chapter 3"], manga.Chapters.Select(x => x.Name));
        // Opening a manga is enough to write one history entry, under the manga's address.
        Assert.Equal(manga.Url, Assert.Single(Resolve<ILocalService>().GetHistory()).Url);
    }

    [Fact]
    public async Task Author_and_genre_open_Discover_filtered_by_them_and_the_web_view_the_manga()
    {
        var page = await OpenManga("Starfall Courier");
        // The first author is Lio Park, who has two titles on the sites.
        await Run(page.ShowAuthorCommand, page.Manga.Authors[0]);
        await Until(() => Shown<DiscoverPageViewModel>() is { FilterMessage: "Author: Lio Park", Mangas.Count: 2 });
        // Pops the filtered Discover so that the manga page is shown again before its next
        // command.
        await Ui(() => Phone.ShownPage.Navigation.PopAsync());
        await Run(page.ShowGenreCommand, page.Manga.Genres[0]);
        await Until(() => Shown<DiscoverPageViewModel>() is { FilterMessage: "Genre: Sci-Fi", Mangas.Count: 3 });
        await Ui(() => Phone.ShownPage.Navigation.PopAsync());
        // A genre the site doesn't list gives a 'Not supported' alert instead of a filtered
        // Discover; the output is checked for it at the end.
        await Run(page.ShowGenreCommand, new Genre { Name = "Unlisted" });
        await Run(page.ShowWebViewCommand);

        await Until(() => Shown<WebViewPageViewModel>()?.Url == page.Manga.Url);
        Assert.Contains("[alert] Not supported:", Output.ToString());
    }

    [Fact]
    public async Task Bookmarks_are_stored_listed_by_site_survive_a_restart_and_toggle_from_the_popup()
    {
        await Run((await OpenManga("Starfall Courier")).BookmarkCommand);
        // Stop ends the first app and InitializeAsync starts another on the same data folder, so
        // the first bookmark has to come back from storage.
        Phone.Stop();
        await InitializeAsync();
        await Run((await OpenManga("Paper Moon Bakery")).BookmarkCommand);
        await Navigate("BookmarkPage");
        await Until(() => Shown<BookmarkPageViewModel>() is { IsLoading: false, MangaGroups.Count: 1 });
        var bookmarks = Shown<BookmarkPageViewModel>();

        // Both bookmarks, from before and after the restart, fall in the single MangaNato group.
        var group = Assert.Single(bookmarks.MangaGroups);
        Assert.Equal("MangaNato", group.Name);
        Assert.Equal(["Paper Moon Bakery", "Starfall Courier"], group.Select(x => x.Name));
        // group[1] is Starfall Courier; toggling its bookmark from the popup removes it from
        // storage.
        await Run(bookmarks.ShowMangaPopupCommand, group[1]);
        Assert.True(bookmarks.IsMangaPopupVisible);
        await Run(bookmarks.ToogleBookmarkCommand, bookmarks.SelectedManga);
        Assert.Equal(["Paper Moon Bakery"], Resolve<ILocalService>().GetListBookmark().Select(x => x.Name));
    }

    [Fact]
    public async Task Sync_all_rereads_every_bookmark_from_its_site_after_OK_and_cancel_does_nothing()
    {
        var manga = (await OpenManga("Starfall Courier")).Manga;
        await Run(Shown<MangaPageViewModel>().BookmarkCommand);
        var local = Resolve<ILocalService>();
        // Makes the stored bookmark stale, with an old description and its third chapter dropped,
        // so only a real sync restores both.
        var stale = local.GetListBookmark()[0];
        stale.Description = "old";
        stale.Chapters.RemoveAt(2);
        local.Bookmark(stale);
        await Navigate("BookmarkPage");
        await Until(() => Shown<BookmarkPageViewModel>() is { IsLoading: false, MangaGroups.Count: 1 });
        var bookmarks = Shown<BookmarkPageViewModel>();

        // Refused first: the sync must leave the stale description in place.
        Phone.AnswerAlert = _ => false;
        await Run(bookmarks.SyncAllCommand);
        await Until(() => Output.ToString().Contains("-> Cancel"));
        Assert.Equal("old", local.GetListBookmark()[0].Description);
        Phone.AnswerAlert = _ => true;
        await Run(bookmarks.SyncAllCommand);

        // The list's first title takes the site's description again, and storage holds all three
        // chapters once more.
        await Until(() => bookmarks.MangaGroups[0][0].Description == manga.Description);
        Assert.Equal(3, local.GetListBookmark()[0].Chapters.Count);
    }

    [Fact]
    public async Task Chapter_list_marks_the_last_read_reverses_syncs_and_opens_the_reader()
    {
        var page = await OpenManga("Starfall Courier");
        // Marks the manga and its second chapter as read now, on the UI loop, so the chapter list
        // selects Chapter 2 as the last read.
        await Ui(() => page.Manga.ReadedAt = page.Manga.Chapters[1].ReadedAt = DateTime.UtcNow);
        await Run(page.ShowChapterListCommand);
        await Until(() => Shown<ChapterListPageViewModel>()?.SelectedChapter != null);
        var list = Shown<ChapterListPageViewModel>();
        Assert.Equal("Chapter 2", list.SelectedChapter.Name);

        // The order stays reversed after the sync, so the list now runs 3, 2, 1.
        await Run(list.ReverseChapterCommand);
        await Run(list.SyncCommand);
        await Until(() => !list.IsSyncing);
        Assert.Equal(["Chapter 3", "Chapter 2", "Chapter 1"], list.Chapters.Select(x => x.Name));
        // After the reversal, Chapters[2] is Chapter 1.
        await Run(list.ReadChaptercommand, list.Chapters[2]);
        await Until(() => Shown<ReadMangaPageViewModel>()?.CurrentChapter?.Name == "Chapter 1");
    }

    [Fact]
    public async Task A_failed_chapter_sync_shows_the_error_message()
    {
        await Run((await OpenManga("Starfall Courier")).ShowChapterListCommand);
        await Until(() => Shown<ChapterListPageViewModel>() != null);
        // The handler is replaced only after the list is shown, so just the sync fails.
        HttpClientHelper.HttpClientHandler = new SitesHandler("http://127.0.0.1:9");
        await Run(Shown<ChapterListPageViewModel>().SyncCommand);

        await Until(() => Output.ToString().Contains("[alert] Error:"));
        // A failed sync keeps the three chapters already listed.
        Assert.Equal(3, Shown<ChapterListPageViewModel>().Chapters.Count);
    }

    [Fact]
    public async Task History_lists_newest_read_first_and_deletes_only_after_confirmation()
    {
        var local = Resolve<ILocalService>();
        // Read times a day apart; the history page is expected to list the newer one first.
        local.Upsert(new Manga { Name = "Older", Url = "https://manganato.com/manga-a", Website = "MangaNato", ReadedAt = DateTime.UtcNow.AddDays(-1) });
        local.Upsert(new Manga { Name = "Newer", Url = "https://manganato.com/manga-b", Website = "MangaNato", ReadedAt = DateTime.UtcNow });
        await Navigate("HistoryPage");
        await Until(() => Shown<HistoryViewModel>() is { IsLoading: false, Mangas.Count: 2 });
        var history = Shown<HistoryViewModel>();
        Assert.Equal(["Newer", "Older"], history.Mangas.Select(x => x.Name));

        Phone.AnswerAlert = _ => false;
        // Mangas[0] is Newer; the refused alert keeps it, and the accepted one deletes it, leaving
        // Older in both the page and storage.
        await Run(history.DeleteHistoryCommand, history.Mangas[0]);
        await Until(() => Output.ToString().Contains("-> Cancel"));
        Phone.AnswerAlert = _ => true;
        await Run(history.DeleteHistoryCommand, history.Mangas[0]);

        await Until(() => history.Mangas.Count == 1);
        Assert.Equal(["Older"], local.GetHistory().Select(x => x.Name));
    }
}
