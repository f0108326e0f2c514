/*
 * Shows one manga's chapters, which arrive through the "manga" navigation parameter. It keeps its
 * own copy of the chapter list, so reversing it does not reorder the manga's list. On each visit
 * it selects the most recently read chapter and raises ScrollTo so the view can bring it into
 * view. A sync fetches the manga again from the website service for its Website, copies the remote
 * data in, keeps the current order and then updates local history. The CancellationTokenSource is
 * shared between SyncManga, which replaces it on every run, and OnNavigatedFrom, which cancels it
 * when the page is left mid-sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core;
using FentaVex.Core.Entities;
using FentaVex.Core.Services;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Services;
using Xamarin.Forms;

namespace FentaVex.Mobile.ViewModels
{
    public class ChapterListPageViewModel : ViewModelBase
    {
        Manga _manga;
        bool _isSyncing;
        List<Chapter> _chapters;
        Chapter _selectedChapter;
        bool _isReverseChapters;

        readonly IWebsiteProvider _websiteProvider;
        readonly ILocalService _localService;
        /// <summary>
        /// Created anew by each SyncManga call before IsSyncing is set, so it is not null whenever
        /// IsSyncing is true.
        /// </summary>
        CancellationTokenSource _cts;

        /// <summary>
        /// Raised with the chapter the view should scroll to; it is only raised when a read chapter
        /// was found.
        /// </summary>
        public event Action<Chapter> ScrollTo;

        public Manga Manga
        {
            get => _manga;
            set => SetProperty(ref _manga, value);
        }

        public bool IsSyncing
        {
            get => _isSyncing;
            set => SetProperty(ref _isSyncing, value);
        }

        public List<Chapter> Chapters
        {
            get => _chapters;
            set => SetProperty(ref _chapters, value);
        }

        public Chapter SelectedChapter
        {
            get => _selectedChapter;
            set => SetProperty(ref _selectedChapter, value);
        }

        public bool IsReverseChapters
        {
            get => _isReverseChapters;
            set => SetProperty(ref _isReverseChapters, value);
        }

        public ICommand SyncCommand { get; }
        public ICommand ReverseChapterCommand { get; }
        public ICommand ReadChaptercommand { get; }

        public ChapterListPageViewModel(
            INavigationService navigationService,
            IWebsiteProvider websiteProvider,
            ILocalService localService)
            : base(navigationService)
        {
            _websiteProvider = websiteProvider;
            _localService = localService;

            SyncCommand = new DelegateCommand(SyncManga);
            ReverseChapterCommand = new DelegateCommand(ReverseChapter);
            ReadChaptercommand = new DelegateCommand<Chapter>(ReadChapter);
        }

        /// <summary>
        /// A "manga" parameter is required: without it Manga is null and copying its chapters
        /// throws.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            Manga = parameters["manga"] as Manga;
            Chapters = new List<Chapter>(Manga.Chapters);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            if(IsSyncing)
            {
                _cts.Cancel();
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Picks the chapter with the latest ReadedAt, comparing in UTC; for example, of
            // chapters read at 10:00 and 12:00 UTC the 12:00 one wins. Chapters never read are
            // skipped. If the manga itself has no ReadedAt, the selection is cleared.
            if(Manga.ReadedAt.HasValue)
            {
                Chapter chapter = null;
                foreach(var chap in Chapters)
                {
                    if(chap.ReadedAt.HasValue)
                    {
                        if(chapter == null || chapter.ReadedAt.Value.ToUniversalTime() < chap.ReadedAt.Value.ToUniversalTime())
                        {
                            chapter = chap;
                        }
                    }
                }
                SelectedChapter = chapter;

                if(SelectedChapter != null)
                {
                    ScrollTo?.Invoke(SelectedChapter);
                }
            }
            else
            {
                SelectedChapter = null;
            }
        }

        void ReadChapter(Chapter chapter)
        {
            if(chapter == null)
            {
                return;
            }

            AnalyticsService.LogReadManga(Manga, chapter);

            SelectedChapter = chapter;

            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("manga", Manga);
            parameters.Add("chapter", chapter);

            NavigationService.NavigateAsync("ReadMangaPage", parameters);
        }

        /// <summary>
        /// The list is reversed in place, so assigning the same reference back would not raise a
        /// change, because SetProperty compares values. Setting Chapters to null first makes both
        /// assignments notify, and the view rebuilds with the new order.
        /// </summary>
        void ReverseChapter()
        {
            AnalyticsService.LogEvent("reverse_chapter");

            IsReverseChapters = !IsReverseChapters;

            var chapters = Chapters;
            Chapters = null;
            chapters.Reverse();
            Chapters = chapters;
        }

        /// <summary>
        /// Any sync still running is cancelled before a new token is created, so only the latest
        /// request can finish.
        /// </summary>
        async void SyncManga()
        {
            AnalyticsService.LogEvent("chapterlist_sync_manga");

            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            try
            {
                IsSyncing = true;

                var remoteManga = await _websiteProvider.GetRemoteService(Manga.Website).GetMangaAsync(Manga.Url, _cts.Token);

                // A missing manga or one with zero chapters is turned into an exception, so it
                // gets the same error dialog as a network failure.
                if(remoteManga == null ||
                    remoteManga.ChapterCount == 0)
                {
                    throw new Exception("empty chapter");
                }

                Manga.CopyRemoteData(remoteManga);

                var chapters = new List<Chapter>(remoteManga.Chapters);

                // A fresh list is created in the remote order and flipped when the user has
                // reversed the view, so the chosen order survives a sync.
                if(IsReverseChapters)
                {
                    chapters.Reverse();
                }

                Chapters = chapters;

                SyncHistory(Manga);

                IsSyncing = false;
            }
            catch(Exception e)
            {
                IsSyncing = false;

                // Cancellation, from leaving the page or from a newer sync, ends quietly; any
                // other error shows the message.
                if(!(e is OperationCanceledException))
                {
                    await DisplayErrorMessage();
                }
            }
        }

        /// <summary>
        /// Upserts the manga only when the local Sync call returns true for it.
        /// </summary>
        void SyncHistory(Manga manga)
        {
            if(_localService.Sync(manga))
            {
                _localService.Upsert(manga);
            }
        }
    }
}
