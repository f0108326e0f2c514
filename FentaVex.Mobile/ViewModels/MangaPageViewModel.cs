/*
 * Shows one manga's detail page and keeps it in step with its source website. The manga arrives
 * through the navigation parameter read in Initialize. The first visit then starts Load, which
 * fetches the remote copy through the website's remote service, merges it into the local manga,
 * updates history and the stored bookmark, and sets LastChapter. Load and OnNavigatedFrom share
 * one CancellationTokenSource, so leaving the page cancels a running fetch. The remaining commands
 * log analytics and navigate to related pages (reader, chapter list, discover filters, web view,
 * downloads), passing the current manga as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core;
using FentaVex.Core.Common;
using FentaVex.Core.Entities;
using FentaVex.Core.Services;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using FentaVex.Mobile.Services;
using StringResources = FentaVex.Mobile.Resources.StringResources;

namespace FentaVex.Mobile.ViewModels
{
    public class MangaPageViewModel : RefreshableViewModelBase
    {
        #region Properties

        Manga _manga;
        public Manga Manga { get => _manga; set => SetProperty(ref _manga, value); }

        List<Manga> _sameAuthorMangas;

        public List<Manga> SameAuthorMangas { get => _sameAuthorMangas; set => SetProperty(ref _sameAuthorMangas, value); }

        readonly IWebsiteProvider _websiteProvider;

        readonly ILocalService _localService;

        readonly IDownloadManager _downloadManager;

        readonly IAdsService _adsService;

        Chapter _lastChapter;
        public Chapter LastChapter { get => _lastChapter; set => SetProperty(ref _lastChapter, value); }

        /// <summary>
        /// Load owns this source: it cancels and replaces it at the start of every run.
        /// OnNavigatedFrom cancels it only while IsLoading is true.
        /// </summary>
        CancellationTokenSource _cts;

        #endregion

        #region Commands

        public ICommand ReadChaptercommand { get; }

        public ICommand BookmarkCommand { get; }

        public ICommand CommentCommand { get; }

        public ICommand ReadNowCommand { get; }

        public ICommand ShowAuthorCommand { get; }

        public ICommand ShowGenreCommand { get; }

        public ICommand ShowWebViewCommand { get; }

        public ICommand ShowChapterListCommand { get; }

        public ICommand DownloadCommand { get; }

        #endregion

        public MangaPageViewModel(INavigationService navigationService, IWebsiteProvider websiteProvider,
            ILocalService localService, IDownloadManager downloadManager, IAdsService adsService)
            : base(navigationService)
        {
            _websiteProvider = websiteProvider;
            _localService = localService;
            _downloadManager = downloadManager;
            _adsService = adsService;

            ReadChaptercommand = new DelegateCommand<Chapter>(ReadChapter);
            BookmarkCommand = new DelegateCommand(ToogleBookmark);
            CommentCommand = new DelegateCommand(Comment);
            ReadNowCommand = new DelegateCommand(ReadNow);
            ShowAuthorCommand = new DelegateCommand<Author>(ShowAuthor);
            ShowGenreCommand = new DelegateCommand<Genre>(ShowGenre);
            ShowWebViewCommand = new DelegateCommand(ShowWebView);
            ShowChapterListCommand = new DelegateCommand(ShowChapterList);
            DownloadCommand = new DelegateCommand(Download);
        }

        /// <summary>
        /// With no active download (None or Ended), opens the download page, but only when
        /// chapters exist. Otherwise offers to cancel the running download. The Ended status is
        /// saved before the manager is told to stop.
        /// </summary>
        async void Download()
        {
            if (Manga.DownloadStatus == DownloadStatus.None || Manga.DownloadStatus == DownloadStatus.Ended)
            {
                if (Manga.Chapters == null || Manga.Chapters.Count == 0)
                    return;

                await NavigationService.NavigateAsync("DownloadPage", new NavigationParameters
                {
                    {"manga", Manga }
                });
            }
            else
            {
                // The running download is stopped only if the user confirms with OK.
                if (await PageDialogService.DisplayAlertAsync(StringResources.Download_Dialog_Title,
                    StringResources.Download_Cancel_Message,
                    StringResources.Dialog_OK,
                    StringResources.Dialog_Cancel))
                {
                    Manga.DownloadStatus = DownloadStatus.Ended;
                    _localService.Upsert(Manga);
                    _downloadManager.Cancel(Manga);
                }

            }
        }

        void ShowGenre(Genre genre)
        {
            // The filter is logged before the URL check, so genres without a URL are counted too,
            // even though they only get the not-supported dialog.
            AnalyticsService.LogFilterByGenre(Manga.Website, genre.Name);
            if (string.IsNullOrWhiteSpace(genre.Url))
            {
                PageDialogService.DisplayNotSupportDialog();
                return;
            }
            var navParams = new NavigationParameters
            {
                {"website",Manga.Website},
                {"genre",genre },
            };
            NavigationService.NavigateAsync("DiscoverPage", navParams);
        }

        void ShowAuthor(Author author)
        {
            // As with genres, an author without a URL gets the not-supported dialog instead of the
            // discover page.
            AnalyticsService.LogFilterByAuthor(Manga.Website, author.Name);
            if (string.IsNullOrWhiteSpace(author.Url))
            {
                PageDialogService.DisplayNotSupportDialog();
                return;
            }
            var navParams = new NavigationParameters
            {
                {"website",Manga.Website},
                {"author",author },
            };
            NavigationService.NavigateAsync("DiscoverPage", navParams);
        }

        void ReadNow()
        {
            AnalyticsService.LogEvent("manga_read_now");
            NavigationService.ReadNow(Manga);
        }

        void Comment()
        {
            AnalyticsService.LogEvent("manga_comment");
            PageDialogService.DisplayActionSheetAsync("Chưa code", string.Empty, "OK");
        }

        void ToogleBookmark()
        {
            // Toggling is ignored while Load runs, because Load itself may call Bookmark after
            // copying remote data, and the two calls would interleave.
            if (IsLoading)
            {
                return;
            }
            if (Manga.IsBookmark)
            {
                _localService.UnBookmark(Manga);
            }
            else
            {
                _localService.Bookmark(Manga);
            }
            AnalyticsService.LogBookmarkManga(Manga);
        }

        void ReadChapter(Chapter chapter)
        {
            if (chapter == null)
            {
                return;
            }
            // The reader page receives the whole manga along with the chosen chapter.
            var navParams = new NavigationParameters
            {
                { "manga", Manga},
                { "chapter",chapter }
            };
            NavigationService.NavigateAsync("ReadMangaPage", navParams);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            // The as cast leaves Manga null when the parameter is missing or of another type.
            // LastChapter then becomes null too, through the null-conditional chain.
            Manga = parameters["manga"] as Manga;
            LastChapter = Manga?.Chapters?.LastOrDefault();
        }

        /// <summary>
        /// This is async void: Load is started after half a second and is not awaited, and its own
        /// try/catch handles failures.
        /// </summary>
        protected override async void OnFirstTimeNavigatedTo(INavigationParameters parameters)
        {
            await Task.Delay(500);
            Load();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            if (IsLoading)
            {
                _cts.Cancel();
            }
        }

        protected override async Task Load()
        {
            // A second call while a load is running returns at once instead of starting another
            // fetch.
            if (IsLoading)
            {
                return;
            }
            AnalyticsService.LogEvent("manga_sync");
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            try
            {
                IsLoading = true;
                // Together with the delay in OnFirstTimeNavigatedTo, the first fetch starts about
                // one second after the page is reached.
                await Task.Delay(500);
                var service = _websiteProvider.GetRemoteService(Manga.Website);
                var remoteManga = await service.GetMangaAsync(Manga.Url, _cts.Token);
                // A reply without chapters is treated as a failure. The throw lands in the catch
                // below, and CopyRemoteData is never reached.
                if (remoteManga.Chapters == null || remoteManga.Chapters.Count == 0)
                {
                    throw new Exception("no chapters");
                }
                Manga.CopyRemoteData(remoteManga);
                // History is written only after the remote data is copied, so the record saved by
                // SyncHistory includes what CopyRemoteData merged in.
                SyncHistory(Manga);
                if (Manga.IsBookmark)
                {
                    _localService.Bookmark(Manga);
                }
                // The remote chapter list is known to be non-empty here, so LastChapter is not
                // null after a successful load.
                LastChapter = remoteManga.Chapters.LastOrDefault();
                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsLoading = false;
                // A cancellation, such as the one raised when OnNavigatedFrom cancels the token,
                // ends the load silently. Any other error shows the error message.
                if (!(ex is OperationCanceledException))
                {
                    await DisplayErrorMessage();
                }
            }
        }

        void SyncHistory(Manga manga)
        {
            if (_localService.Sync(manga))
            {
                _localService.Upsert(manga);
            }
        }

        void ShowWebView()
        {
            // The web view page opens the manga's own Url.
            NavigationService.NavigateAsync("WebViewPage", new NavigationParameters
            {
                {"url",Manga.Url }
            });
        }

        void ShowChapterList()
        {
            AnalyticsService.LogEvent("manga_show_chapter_list");
            // The event is logged even when there are no chapters and no navigation happens.
            if (Manga.Chapters == null || Manga.Chapters.Count == 0)
            {
                return;
            }
            NavigationService.NavigateAsync("ChapterListPage", new NavigationParameters
            {
                {"manga",Manga },
            });
        }
    }
}
