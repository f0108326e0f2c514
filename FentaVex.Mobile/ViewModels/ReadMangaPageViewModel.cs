/*
 * Drives the manga reading screen: it takes the manga and chapter passed in by navigation and
 * loads that chapter's pages. Pages come from the chapter's download folder or from the manga's
 * remote website, and are published as two lists. ImageUrls holds one entry per page, and
 * CarouselImageUrls holds the same URLs plus marker entries. Chapter changes, refresh and
 * navigation all pass through ReadChapter, which logs the read, prepares ads and picks the offline
 * or online path. A shared CancellationTokenSource lets each new load stop the one before it.
 * Page-size and load-failure events from helper singletons update page entries only while the page
 * is shown.
 */
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Common;
using FentaVex.Core.Entities;
using FentaVex.Mobile.Constants;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using FentaVex.Mobile.Services;
using FentaVex.Mobile.Views.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FentaVex.Core.Remote;
using FentaVex.Core.Services;
using FentaVex.Core.Net;
using Xamarin.Essentials;
using System.Collections.ObjectModel;

namespace FentaVex.Mobile.ViewModels
{
    public class ReadMangaPageViewModel : RefreshableViewModelBase
    {
        /// <summary>
        /// Marker entry kept as the last item of CarouselImageUrls after the image URLs.
        /// </summary>
        public const string LastPage = "#lastpage";
        /// <summary>
        /// Marker entry that is present in CarouselImageUrls only while a single-page site is still
        /// resolving image URLs.
        /// </summary>
        public const string LoadingPage = "#loading";

        private readonly IWebsiteProvider _websiteProvider;
        private readonly ILocalService _localService;
        private readonly IAdsService _adsService;
        private readonly IApplicationService _applicationService;
        private readonly ICacheService _cacheService;

        /// <summary>
        /// Resolved from the manga's website on first navigation; ReadChapterOnline relies on it
        /// being set.
        /// </summary>
        private IRemoteWebsite _remoteWebsite;
        private Manga _manga;
        /// <summary>
        /// Time of the last interstitial that was shown, in whole seconds from DateTime.Now ticks;
        /// zero until the first one.
        /// </summary>
        private long _lastTimeShowAds;
        private Chapter _currentChapter;
        private IList<ImageInfo> _imageUrls;
        private IList<string> _carouselImageUrls;
        private bool _canReadPreviousChapter;
        private bool _canReadNextChapter;
        private bool _isLoadingImageUrl;
        private ReadMode _readMode;
        private PreloadMode _preloadMode;
        /// <summary>
        /// Owned by the latest online load; it is replaced on each online load, set to null by
        /// offline loads and cancelled when the page is left.
        /// </summary>
        private CancellationTokenSource _cts;

        public Manga Manga
        {
            get => _manga;
            set => SetProperty(ref _manga, value);
        }

        /// <summary>
        /// Setting this also recomputes whether a next or previous chapter exists, using the
        /// position in Manga.Chapters, and sets the page title to the chapter name.
        /// </summary>
        public Chapter CurrentChapter
        {
            get => _currentChapter;
            set
            {
                SetProperty(ref _currentChapter, value);
                var currentChapterIndex = Manga.Chapters.IndexOf(_currentChapter);
                CanReadNextChapter = currentChapterIndex < Manga.Chapters.Count - 1;
                CanReadPreviousChapter = currentChapterIndex > 0;
                Title = CurrentChapter?.Name;
            }
        }

        public IList<ImageInfo> ImageUrls
        {
            get => _imageUrls;
            set => SetProperty(ref _imageUrls, value);
        }

        public IList<string> CarouselImageUrls
        {
            get => _carouselImageUrls;
            set => SetProperty(ref _carouselImageUrls, value);
        }

        public bool CanReadPreviousChapter
        {
            get => _canReadPreviousChapter;
            set => SetProperty(ref _canReadPreviousChapter, value);
        }

        public bool CanReadNextChapter
        {
            get => _canReadNextChapter;
            set => SetProperty(ref _canReadNextChapter, value);
        }

        public bool IsLoadingImageUrl
        {
            get => _isLoadingImageUrl;
            set => SetProperty(ref _isLoadingImageUrl, value);
        }

        /// <summary>
        /// Choices offered to the view; the selected one is held in ReadMode.
        /// </summary>
        public List<ReadMode> ReadModes { get; set; }

        public ReadMode ReadMode
        {
            get => _readMode;
            set => SetProperty(ref _readMode, value, () => ChangeReadMode());
        }

        /// <summary>
        /// Runs only when Prism's SetProperty sees a changed value. This includes the first
        /// assignment from the stored manga, which writes the same mode back.
        /// </summary>
        private void ChangeReadMode()
        {
            // No mode (0) is never written back to the stored manga.
            if (ReadMode != default)
            {
                Manga.ReadMode = ReadMode;
                _localService.Upsert(Manga);
            }
        }

        /// <summary>
        /// Choices offered to the view; the selected value is saved in the same app setting that
        /// the settings page edits.
        /// </summary>
        public List<PreloadMode> PreloadModes { get; set; }

        public PreloadMode PreloadMode
        {
            get => _preloadMode;
            set => SetProperty(ref _preloadMode, value, () => ChangePreloadMode());
        }

        /// <summary>
        /// ShouldPreload reads the setting and not this field, so a change applies from the next
        /// chapter load.
        /// </summary>
        private void ChangePreloadMode()
        {
            AppSettings.PreloadMode = PreloadMode;
        }

        public ICommand ReadChapterCommand { get; set; }
        /// <summary>
        /// Bound by the view under this spelling.
        /// </summary>
        public ICommand ReadNextChaterCommand { get; }
        public ICommand ReadPreviousChapterCommand { get; }
        public ICommand ShowWebViewCommand { get; }
        public ICommand GoBackCommand { get; }
        public ICommand ReloadImageCommand { get; }

        public ReadMangaPageViewModel(INavigationService navigationService, IWebsiteProvider websiteProvider,
            ILocalService localService, IAdsService adsService, IApplicationService applicationService,
            ICacheService cacheService)
            : base(navigationService)
        {
            _websiteProvider = websiteProvider;
            _localService = localService;
            _adsService = adsService;
            _applicationService = applicationService;
            _cacheService = cacheService;

            ReadChapterCommand = new DelegateCommand<Chapter>((chapter) => ReadChapter(chapter));
            ReadNextChaterCommand = new DelegateCommand(ReadNextChapter);
            ReadPreviousChapterCommand = new DelegateCommand(ReadPreviousChapter);
            ShowWebViewCommand = new DelegateCommand(ShowWebView);
            GoBackCommand = new DelegateCommand(GoBack);
            ReloadImageCommand = new DelegateCommand<ImageInfo>(ReloadImage);
            ReadModes = new List<ReadMode> { ReadMode.Scroll, ReadMode.Webtoon, ReadMode.LTR };
            PreloadModes = new List<PreloadMode>
            {
                PreloadMode.Always,
                PreloadMode.WifiOnly,
                PreloadMode.Disable,
            };
            // Set through the field so ChangePreloadMode does not run and save the value that was
            // just read.
            _preloadMode = AppSettings.PreloadMode;
        }

        /// <summary>
        /// Clearing the chapter first makes a later Load call a no-op, because ReadChapter ignores
        /// null.
        /// </summary>
        private void GoBack()
        {
            CurrentChapter = null;
            NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Handler for the page-size event, subscribed only while the page is shown. Every page
        /// entry with the reported URL gets a height and is marked as loaded and not failed.
        /// </summary>
        private void Image_SizeChanged(SizeChangeEventArg eventArg)
        {
            var items = ImageUrls?.Where(x => x.Url == eventArg.Url);
            if (items != null)
            {
                foreach (var item in items)
                {
                    item.HeightRequest = ImageSizeHelper.GetHeightRequest(eventArg.NewSize);
                    item.Loaded = true;
                    item.Failed = false;
                }
            }
        }

        /// <summary>
        /// Marks each entry with the failed URL as finished but failed, which lets ReloadImage
        /// offer a retry.
        /// </summary>
        private void Image_LoadFailed(string url)
        {
            var items = ImageUrls?.Where(x => x.Url == url);
            if (items != null)
            {
                foreach (var item in items)
                {
                    item.Loaded = true;
                    item.Failed = true;
                }
            }
        }

        /// <summary>
        /// Moves to the chapter one position earlier in Manga.Chapters; at index 0 nothing happens.
        /// The load task is not awaited.
        /// </summary>
        private void ReadPreviousChapter()
        {
            AnalyticsService.LogEvent("read_previous_chapter");
            var currentChapterIndex = Manga.Chapters.IndexOf(CurrentChapter);
            if (currentChapterIndex > 0)
            {
                var chapter = Manga.Chapters[currentChapterIndex - 1];
                _ = ReadChapter(chapter);
            }
        }

        /// <summary>
        /// Moves one position later. For example, with 5 chapters and the current one at index 4,
        /// the check 4 &lt; 4 fails and nothing loads.
        /// </summary>
        private void ReadNextChapter()
        {
            AnalyticsService.LogEvent("read_next_chapter");
            var currentChapterIndex = Manga.Chapters.IndexOf(CurrentChapter);
            if (currentChapterIndex < Manga.Chapters.Count - 1)
            {
                var chapter = Manga.Chapters[currentChapterIndex + 1];
                _ = ReadChapter(chapter);
            }
        }

        /// <summary>
        /// Expects the navigation keys "manga" and "chapter". The remote website must be resolved
        /// before ReadChapter runs, because the online path calls into it.
        /// </summary>
        protected override async void OnFirstTimeNavigatedTo(INavigationParameters parameters)
        {
            base.OnFirstTimeNavigatedTo(parameters);
            // fix animation stuttering on page appear
            // https://github.com/xamarin/Xamarin.Forms/issues/13325
            await Task.Delay(125);
            Manga = parameters["manga"] as Manga;
            ReadMode = Manga.ReadMode;

            var chapter = parameters["chapter"] as Chapter;
            _remoteWebsite = _websiteProvider.GetRemoteService(Manga.Website);
            await ReadChapter(chapter);
            // Ad keywords are the genre names, or an empty list when the manga has no genres,
            // followed by the manga name.
            AdsConstants.Keywords = Manga.Genres?.Select(x => x.Name).ToList();
            if (AdsConstants.Keywords == null)
            {
                AdsConstants.Keywords = new List<string>();
            }
            AdsConstants.Keywords.Add(Manga.Name);
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnNavigatedFrom keeps one handler per visit on the
        /// singleton helpers, so handlers do not pile up each time the page is opened.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            _applicationService.HideSystemUI();
            ImageSizeHelper.Instance.SizeChanged += Image_SizeChanged;
            ImageLoadHelper.Instance.LoadImageFailed += Image_LoadFailed;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            _applicationService.ShowSystemUI();
            // Stops any online load still running; its catch block then clears the lists without
            // showing an error.
            _cts?.Cancel();
            // dont show cached banner on next page
            _adsService.ClearPreloadedBanner();
            ImageSizeHelper.Instance.SizeChanged -= Image_SizeChanged;
            ImageLoadHelper.Instance.LoadImageFailed -= Image_LoadFailed;
        }

        /// <summary>
        /// Shared entry point for the first open, next and previous, and refresh. A null chapter
        /// returns a completed task and leaves everything unchanged.
        /// </summary>
        private Task ReadChapter(Chapter chapter)
        {
            if (chapter == null)
            {
                return Task.CompletedTask;
            }
            CurrentChapter = chapter;
            AnalyticsService.LogReadManga(Manga, CurrentChapter);
            PreloadBanner();
            ShowAds();
            if (CurrentChapter.IsDownloaded)
            {
                return ReadChapterOffline();
            }
            else
            {
                return ReadChapterOnline();
            }
        }

        private Task ReadChapterOffline()
        {
            // Stops an online chapter load that is still running, so it cannot replace these pages.
            _cts?.Cancel();
            _cts = null;
            // Setting this to null first raises a change even when the new list has the same
            // contents.
            ImageUrls = null;
            CarouselImageUrls = new List<string>();
            DirectoryInfo directory = new DirectoryInfo(DownloadHelper.GetChapterSaveFolder(Manga, CurrentChapter));
            // Pages are ordered by comparing file names as text, so saved file names must sort in
            // page order.
            var files = directory.GetFiles()
                .OrderBy(x => x.Name)
                .Select(x => x.FullName)
                .ToList();
            ImageUrls = files.Select(url => new ImageInfo { Url = url }).ToList();
            // The marker is added after ImageUrls is built, so only the carousel list gets it.
            files.Add(LastPage);
            CarouselImageUrls = files;
            UpdateReadProgress();
            IsLoading = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Marks the whole chapter as read (100) as soon as its page list loads. The chapter and
        /// the manga get the same UTC time before the manga is saved.
        /// </summary>
        private void UpdateReadProgress()
        {
            CurrentChapter.ReadProgress = 100;
            var now = DateTime.UtcNow;
            CurrentChapter.ReadedAt = now;
            Manga.ReadedAt = now;
            Manga.UpdateReadProgress();
            _localService.Upsert(Manga);
        }

        private async Task ReadChapterOnline()
        {
            // Cancelling the previous source before replacing it makes an older load fail its next
            // cancellation check, so it drops its results.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var cancellationToken = _cts.Token;
            try
            {
                IsLoading = true;
                ImageUrls = null;
                CarouselImageUrls = new List<string>();
                var shouldPreload = ShouldPreload();
                if (_remoteWebsite.Website.IsSinglePage)
                {
                    // Observable collections let the view show pages one at a time while the URLs
                    // are still being resolved.
                    ImageUrls = new ObservableCollection<ImageInfo>();
                    CarouselImageUrls = new ObservableCollection<string> { LoadingPage, LastPage };

                    var imageCount = await _remoteWebsite.GetImageCountAsync(CurrentChapter.Url, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    IsLoading = false;
                    IsLoadingImageUrl = true;
                    // Page numbers start at 1 and run up to imageCount, with one remote call per
                    // page.
                    for (int i = 1; i <= imageCount; i++)
                    {
                        var url = await _remoteWebsite.GetChapterImageUrl(CurrentChapter.Url, i, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                        var image = new ImageInfo
                        {
                            Url = url,
                            HeightRequest = ImageSizeHelper.Instance.GetHeightRequest(url)
                        };
                        AddRefererHeader(url, CurrentChapter.Url);
                        if (shouldPreload)
                        {
                            _cacheService.CacheImage(url);
                        }
                        ImageUrls.Add(image);
                        // Inserting at Count - 2 puts each URL just before the two markers. From
                        // [#loading, #lastpage], two pages give [u1, u2, #loading, #lastpage].
                        CarouselImageUrls.Insert(CarouselImageUrls.Count - 2, url);
                    }
                    // Removes the loading marker, leaving [u1, u2, #lastpage] in the example
                    // above.
                    CarouselImageUrls.RemoveAt(CarouselImageUrls.Count - 2);
                    IsLoadingImageUrl = false;
                }
                else
                {
                    var urls = await _remoteWebsite.GetListImageUrlAsync(CurrentChapter.Url, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    foreach (var url in urls)
                    {
                        AddRefererHeader(url, CurrentChapter.Url);
                        if (shouldPreload)
                        {
                            _cacheService.CacheImage(url);
                        }
                    }
                    // ImageUrls is built before the marker is appended to the same list, so only
                    // the carousel receives the marker.
                    ImageUrls = urls.Select(url => new ImageInfo
                    { Url = url, HeightRequest = ImageSizeHelper.Instance.GetHeightRequest(url) }).ToList();
                    urls.Add(LastPage);
                    CarouselImageUrls = urls;
                }

                UpdateReadProgress();
                IsLoading = false;
            }
            catch (Exception)
            {
                // A load that another chapter load has replaced leaves the pages to that one.
                if (_cts?.Token != cancellationToken)
                {
                    return;
                }
                // Any other failure, and a cancellation when the page is left, leaves empty lists
                // and skips UpdateReadProgress, so progress is not saved. A failure is also shown.
                IsLoading = false;
                IsLoadingImageUrl = false;
                ImageUrls = new List<ImageInfo>();
                CarouselImageUrls = new List<string>();
                if (!cancellationToken.IsCancellationRequested)
                {
                    await DisplayErrorMessage();
                }
            }
        }

        /// <summary>
        /// Records the chapter page URL as the referrer for the image URL. URLs that contain
        /// "blogspot.com" are skipped, and so are null ones.
        /// </summary>
        private void AddRefererHeader(string imageUrl, string url)
        {
            if (imageUrl != null && !imageUrl.Contains("blogspot.com"))
            {
                HttpClientHelper.ReferrerContainer.Add(imageUrl, url);
            }
        }

        /// <summary>
        /// WifiOnly allows preloading when any active profile is Wi-Fi or Ethernet. An unrecognised
        /// value is treated as Disable.
        /// </summary>
        private bool ShouldPreload()
        {
            switch (AppSettings.PreloadMode)
            {
                case PreloadMode.Disable:
                    return false;
                case PreloadMode.WifiOnly:
                    return Connectivity.ConnectionProfiles.Any(x => x == ConnectionProfile.WiFi || x == ConnectionProfile.Ethernet);
                case PreloadMode.Always:
                    return true;
                default:
                    return false;
            }
        }

        private void PreloadBanner()
        {
            _adsService.PreloadBanner(AdsView.Sizes.MediumRectangle);
        }

        /// <summary>
        /// At most one interstitial per 1800 seconds. With _lastTimeShowAds at zero, the first
        /// chapter load always tries to show one. The time is recorded only when the ad service
        /// reports a shown ad, so a failed attempt retries on the next chapter.
        /// </summary>
        private void ShowAds()
        {
            var currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
            if (currentTime - _lastTimeShowAds > 30 * 60) // 30 minutes
            {
                if (_adsService.ShowInterstitialAd())
                {
                    _lastTimeShowAds = currentTime;
                }
            }
        }

        /// <summary>
        /// Resets both flags, then raises the URL change notification for the unchanged URL so that
        /// bindings on it are updated again.
        /// </summary>
        private void ReloadImage(ImageInfo imageInfo)
        {
            if (imageInfo != null)
            {
                imageInfo.Loaded = false;
                imageInfo.Failed = false;
                imageInfo.RaiseUrlChanged();
            }
        }

        /// <summary>
        /// Called by the base load and refresh commands, and reloads the current chapter through
        /// the normal path.
        /// </summary>
        protected override async Task Load()
        {
            await ReadChapter(CurrentChapter);
        }

        private void ShowWebView()
        {
            if (CurrentChapter == null)
            {
                return;
            }
            // Opens the chapter's source page, passing its URL under the "url" key.
            NavigationService.NavigateAsync("WebViewPage", new NavigationParameters
            {
                { "url", CurrentChapter.Url },
            });
        }
    }
}
