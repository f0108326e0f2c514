/*
 * Drives reading and downloading end to end through the AppTest base, which supplies the phone
 * host (Phone), work on the UI thread (Ui), command runs (Run), polling (Until) and the view model
 * of the shown page (Shown). Each test opens a manga from the fixture's catalogue. It then either
 * reads through ReadNowCommand into the reader view model or downloads through the download page.
 * It checks the reader's state, the local history service, the image cache folder or the chapter
 * folders on disk. Two tests swap HttpClientHelper.HttpClientHandler for a HeldRequests handler
 * built with a test on the request address, and release it later through Release.SetResult(), so
 * they can act while a matching request is still pending.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FentaVex.Core.Common;
using FentaVex.Core.Net;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using FentaVex.Mobile.Services;
using FentaVex.Mobile.ViewModels;
using FentaVex.Mobile.Views;
using FentaVex.Sites;
using FentaVex.Tests.Core;
using Xamarin.Forms;

namespace FentaVex.Tests.App;

/// <summary>Reading, downloading, reading downloaded chapters.</summary>
public class ReadTests(SitesFixture sites) : AppTest(sites)
{
    /// <summary>
    /// Looked up again on every use, so it follows the reader after navigation; it can be null
    /// before the reader opens, which the Until checks below allow for.
    /// </summary>
    private ReadMangaPageViewModel Reader => Shown<ReadMangaPageViewModel>();

    /// <summary>
    /// Returns only once the reader has finished loading the named chapter; the name check keeps it
    /// from returning early on a chapter that was already open.
    /// </summary>
    private async Task ReadNow(MangaPageViewModel page, string chapter)
    {
        await Run(page.ReadNowCommand);
        // CurrentChapter and ImageUrls must both be set before the name is read, and callers read
        // ImageUrls straight after this returns.
        await Until(() => Reader is { IsLoading: false, CurrentChapter: not null, ImageUrls: not null } && Reader.CurrentChapter.Name == chapter);
    }

    [Fact]
    public async Task Reading_loads_the_images_stores_progress_and_moves_between_chapters_up_to_the_ends()
    {
        var page = await OpenManga("Red Comet Academy");
        await ReadNow(page, "Chapter 1");

        // Chapter 1 has three pages, and the carousel ends with the LastPage entry after them.
        Assert.Equal(3, Reader.ImageUrls.Count);
        Assert.Equal(ReadMangaPageViewModel.LastPage, Reader.CarouselImageUrls.Last());
        // Opening chapter 1 is recorded in the history as the first entry's first chapter, at
        // progress 100.
        Assert.Equal(100, Resolve<ILocalService>().GetHistory()[0].Chapters[0].ReadProgress);
        // Chapter 1 is the first chapter, so previous leaves it open.
        await Run(Reader.ReadPreviousChapterCommand);
        Assert.Equal("Chapter 1", Reader.CurrentChapter.Name);
        await Run(Reader.ReadNextChaterCommand);
        // Waits for chapter 2, which has two pages, because the next chapter loads asynchronously.
        await Until(() => Reader is { IsLoading: false, CurrentChapter.Name: "Chapter 2", ImageUrls.Count: 2 });
        // Chapter 2 is the last chapter, so next leaves it open.
        await Run(Reader.ReadNextChaterCommand);
        Assert.Equal("Chapter 2", Reader.CurrentChapter.Name);
        await Ui(() => Reader.ReadMode = ReadMode.LTR);

        // Once the last chapter is reached, the stored entry is marked Readed and keeps the read
        // mode just set on the UI thread.
        var stored = Resolve<ILocalService>().GetHistory()[0];
        Assert.Equal(ReadMode.LTR, stored.ReadMode);
        Assert.Equal(ReadProgress.Readed, stored.ReadProgress);
        // Read now resumes at the chapter read last.
        await Ui(() => Phone.ShownPage.Navigation.PopAsync());
        await ReadNow(page, "Chapter 2");
    }

    [Fact]
    public async Task Preload_always_caches_the_chapter_images()
    {
        // Set before the reader opens, so the reader should cache every page of chapter 1.
        AppSettings.PreloadMode = PreloadMode.Always;
        await ReadNow(await OpenManga("Red Comet Academy"), "Chapter 1");

        // Caching runs in the background, so the test polls until the folder holds exactly one
        // file per page, that is three.
        await Until(() => Directory.Exists(Phone.ImageCacheFolder) && Directory.GetFiles(Phone.ImageCacheFolder).Length == 3);
    }

    [Fact]
    public async Task Reader_reloads_a_failed_image_saves_the_background_and_hides_and_shows_its_bars()
    {
        await ReadNow(await OpenManga("Red Comet Academy"), "Chapter 1");
        var image = Reader.ImageUrls[0];
        // Both flags are set together, so the check below shows that the reload clears each of
        // them.
        await Ui(() => image.Failed = image.Loaded = true);
        // Read in the same step, before the phone's image renderer loads the image again.
        Assert.False(await Ui(() =>
        {
            Reader.ReloadImageCommand.Execute(image);
            return image.Failed || image.Loaded;
        }));

        var reader = (ReadMangaPage)Phone.ShownPage;
        var (header, button) = await Ui(() =>
        {
            // Single throws unless exactly one button in the setting panel has a white background.
            var white = Descendants(reader.FindByName<StackLayout>("SettingPanel")).OfType<Button>().Single(x => x.BackgroundColor == Color.White);
            ((IButtonController)white).SendClicked();
            // A scroll event with default arguments hides the header, as the next assertions show.
            reader.FindByName<CollectionView>("VerticalList").SendScrolled(new ItemsViewScrolledEventArgs());
            // Visibility is read in the same UI step that ran the scroll, and the button is kept
            // for the click below.
            return (reader.FindByName<View>("Header").IsVisible, reader.FindByName<Button>("ShowNavigationBarButton"));
        });
        Assert.Equal(Color.White, AppSettings.ReadPanelBackground);
        Assert.False(header);
        // Clicking the show button brings the header back and hides the button itself.
        await Ui(() => ((IButtonController)button).SendClicked());
        Assert.True(await Ui(() => reader.FindByName<View>("Header").IsVisible && !button.IsVisible));
    }

    [Fact]
    public async Task A_downloaded_chapter_opened_while_another_loads_keeps_its_own_pages()
    {
        var page = await OpenManga("Red Comet Academy");
        // Holds only the request for chapter 1's page, so chapter 1 stays loading.
        var held = new HeldRequests(SitesUrl, x => x.AbsolutePath.EndsWith("/chapter-1"));
        HttpClientHelper.HttpClientHandler = held;
        // Chapter 2 as a download leaves it: its page in its folder, and marked downloaded.
        var file = Path.Combine(Directory.CreateDirectory(DownloadHelper.GetChapterSaveFolder(page.Manga, page.Manga.Chapters[1])).FullName, "0001.png");
        // One page image, so the reader of chapter 2 should show exactly this file.
        File.WriteAllBytes(file, Png.Page("red-comet-academy", 2, 1));
        page.Manga.Chapters[1].IsDownloaded = true;

        await Run(page.ReadNowCommand);
        // Chapter 1 is still loading because its request is held.
        await Until(() => Reader is { IsLoading: true, CurrentChapter.Name: "Chapter 1" });
        // Moves on to downloaded chapter 2 while chapter 1's request is pending.
        await Run(Reader.ReadNextChaterCommand);
        // Chapter 1's reply is released only after chapter 2 was opened, and the delay lets that
        // late reply arrive before the checks.
        held.Release.SetResult();
        await Task.Delay(500);

        // The late reply of chapter 1 must neither switch the chapter back, nor replace chapter
        // 2's file, nor leave IsLoading set.
        Assert.Equal("Chapter 2", Reader.CurrentChapter.Name);
        Assert.Equal([file], Reader.ImageUrls.Select(x => x.Url));
        Assert.False(Reader.IsLoading);
    }

    /// <summary>
    /// Starts a download of both chapters and returns the manga page view model as soon as the
    /// status has left None; callers wait for Ended themselves if they need it.
    /// </summary>
    private async Task<MangaPageViewModel> Download(string name)
    {
        var page = await OpenManga(name);
        await Run(page.DownloadCommand);
        await Until(() => Shown<DownloadPageViewModel>() != null);
        var download = Shown<DownloadPageViewModel>();
        // The download page offers the whole range, from the first chapter to the last, by
        // default.
        Assert.Equal(["Chapter 1", "Chapter 2"], new[] { download.FromChapter.Name, download.ToChapter.Name });
        await Run(download.DownloadCommand);
        await Until(() => page.Manga.DownloadStatus != DownloadStatus.None);
        // Leaves the download page, so the manga page is shown again for the callers' next
        // commands.
        await Ui(() => Phone.ShownPage.Navigation.PopAsync());
        return page;
    }

    [Fact]
    public async Task Download_saves_every_page_of_the_range_and_marks_the_chapters()
    {
        var manga = (await Download("Red Comet Academy")).Manga;
        await Until(() => manga.DownloadStatus == DownloadStatus.Ended);

        Assert.All(manga.Chapters, x => Assert.True(x.IsDownloaded));
        // The file counts match the page counts of the chapters: three and two.
        Assert.Equal([3, 2], manga.Chapters.Select(x => Directory.GetFiles(DownloadHelper.GetChapterSaveFolder(manga, x)).Length));
        // Output holds what the phone host logs; the download path logs the reward-ad line.
        Assert.Contains("[ad] reward ad watched", Output.ToString());
    }

    [Fact]
    public async Task Cancelling_from_the_manga_page_stops_the_download()
    {
        // Every image request is held, so the download cannot finish before it is cancelled.
        var held = new HeldRequests(SitesUrl, x => x.AbsolutePath.EndsWith(".png"));
        HttpClientHelper.HttpClientHandler = held;
        var page = await Download("Red Comet Academy");
        // DownloadCommand on a download that is running asks whether to cancel it.
        await Run(page.DownloadCommand);
        // The log shows the cancel question answered OK.
        await Until(() => Output.ToString().Contains("Cancel the running download? -> OK"));
        // Releases the held images only after the cancel.
        held.Release.SetResult();

        // The status is already Ended right after the cancel, before the held images arrive.
        Assert.Equal(DownloadStatus.Ended, page.Manga.DownloadStatus);
        await Task.Delay(500);
        // Images that arrive after the cancel mark no chapter as downloaded.
        Assert.DoesNotContain(page.Manga.Chapters, x => x.IsDownloaded);
    }

    [Fact]
    public async Task Downloaded_manga_are_listed_read_offline_and_deleted_after_confirmation()
    {
        var manga = (await Download("Red Comet Academy")).Manga;
        await Until(() => manga.DownloadStatus == DownloadStatus.Ended);
        await Navigate("DownloadedPage");
        // Waits for the list to finish loading with the single downloaded manga.
        await Until(() => Shown<DownloadedPageViewModel>() is { IsLoading: false, Mangas.Count: 1 });
        var downloaded = Shown<DownloadedPageViewModel>();

        // Points the app's HTTP handler at a loopback port outside the fixture, and the check
        // below requires every page to be an existing local file.
        HttpClientHelper.HttpClientHandler = new SitesHandler("http://127.0.0.1:9");
        await Run(downloaded.ReadNowCommand, downloaded.Mangas[0]);
        await Until(() => Reader is { ImageUrls.Count: 3 });
        Assert.All(Reader.ImageUrls, x => Assert.True(File.Exists(x.Url)));
        await Ui(() => Phone.ShownPage.Navigation.PopAsync());
        // The delete command is confirmed, and then it removes the manga from the list.
        await Run(downloaded.DeleteCommand, downloaded.Mangas[0]);

        await Until(() => downloaded.Mangas.Count == 0);
        // Deleting removes the manga's folder and clears the downloaded mark of its stored
        // chapters.
        Assert.False(Directory.Exists(DownloadHelper.GetMangaSaveFolder(manga)));
        Assert.DoesNotContain(Resolve<ILocalService>().Get(manga).Chapters, x => x.IsDownloaded);
    }
}
