/*
 * Backs the bookmark page by loading bookmarked manga from the local service, grouping them into
 * MangaGroups and exposing commands that the page's items and menu bind to. Opening a manga,
 * reading and downloading each navigate with the manga passed under the "manga" key, while the
 * popup commands only toggle IsMangaPopupVisible and SelectedManga. The first visit loads the list
 * after a short delay. A full sync goes through the sync service and then reloads the same list,
 * using the IsLoading flag from the base class to show progress.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Entities;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using FentaVex.Mobile.Resources;
using FentaVex.Mobile.Services;
using Xamarin.Forms;

namespace FentaVex.Mobile.ViewModels
{
    public class BookmarkPageViewModel : RefreshableViewModelBase
    {
        readonly ILocalService _localService;
        readonly ISyncService _syncService;
        readonly IApplicationService _applicationService;

        List<MangaGroup> _mangaGroups;
        Manga _selectedManga;

        public List<MangaGroup> MangaGroups
        {
            get => _mangaGroups;
            set => SetProperty(ref _mangaGroups, value);
        }

        public Manga SelectedManga
        {
            get => _selectedManga;
            set => SetProperty(ref _selectedManga, value);
        }

        bool _isMangaPopupVisible;
        public bool IsMangaPopupVisible
        {
            get => _isMangaPopupVisible;
            set => SetProperty(ref _isMangaPopupVisible, value);
        }

        // Command declaration
        public ICommand ShowMangaCommand { get; }
        public ICommand ShowMangaPopupCommand { get; }
        public ICommand HideMangaPopupCommand { get; }
        public ICommand ToogleBookmarkCommand { get; }
        public ICommand ReadNowCommand { get; }
        public ICommand DownloadCommand { get; }
        public ICommand SyncAllCommand { get; }

        public BookmarkPageViewModel(
            INavigationService navigationService,
            ILocalService localService,
            ISyncService syncService,
            IApplicationService applicationService)
            : base(navigationService)
        {
            _localService = localService;
            _syncService = syncService;
            _applicationService = applicationService;

            ShowMangaCommand = new DelegateCommand<Manga>(ShowManga);
            ShowMangaPopupCommand = new DelegateCommand<Manga>(ShowMangaPopup);
            HideMangaPopupCommand = new DelegateCommand(HideMangaPopup);
            ToogleBookmarkCommand = new DelegateCommand<Manga>(ToogleBookmark);
            ReadNowCommand = new DelegateCommand<Manga>(ReadNow);
            DownloadCommand = new DelegateCommand<Manga>(Download);
            SyncAllCommand = new DelegateCommand(SyncAll);
        }

        /// <summary>
        /// Ignores a null manga, then logs the event and opens MangaPage with the manga as its
        /// navigation parameter.
        /// </summary>
        void ShowManga(Manga manga)
        {
            if(manga == null)
            {
                return;
            }

            AnalyticsService.LogShowManga(manga);

            INavigationParameters navigationParameters = new NavigationParameters
            {
                { "manga", manga }
            };

            NavigationService.NavigateAsync("MangaPage", navigationParameters);
        }

        /// <summary>
        /// The popup state and the selected manga are set together, so the popup's bindings see the
        /// manga that was pressed; a null manga leaves both unchanged.
        /// </summary>
        void ShowMangaPopup(Manga manga)
        {
            if(manga == null)
            {
                return;
            }

            IsMangaPopupVisible = true;
            SelectedManga = manga;
        }

        /// <summary>
        /// SelectedManga is left as it was, so the last pressed manga stays set after the popup
        /// closes.
        /// </summary>
        void HideMangaPopup()
        {
            IsMangaPopupVisible = false;
        }

        /// <summary>
        /// Flips the bookmark state by reading manga.IsBookmark first: a bookmarked manga is
        /// unbookmarked and any other is bookmarked. The list is not reloaded here.
        /// </summary>
        void ToogleBookmark(Manga manga)
        {
            if(manga != null)
            {
                if(manga.IsBookmark)
                {
                    _localService.UnBookmark(manga);
                }
                else
                {
                    _localService.Bookmark(manga);
                }
                AnalyticsService.LogBookmarkManga(manga);
            }
        }

        void ReadNow(Manga manga)
        {
            AnalyticsService.LogEvent("manga_read_now");
            NavigationService.ReadNow(manga);
        }

        private void Download(Manga manga)
        {
            NavigationService.NavigateAsync("DownloadPage", new NavigationParameters
            {
                { "manga", manga }
            });
        }

        /// <summary>
        /// If a sync is already running, it only shows the "syncing" toast again. Otherwise it asks
        /// for confirmation; on OK it syncs all bookmarked manga, then raises IsLoading and reloads
        /// the list. A cancelled dialog does nothing.
        /// </summary>
        private async void SyncAll()
        {
            if(!_syncService.IsSyncing)
            {
                AnalyticsService.LogEvent("bookmark_sync_all");

                var result = await PageDialogService.DisplayAlertAsync(
                    StringResources.Bookmark_SyncAll_Title,
                    StringResources.Bookmark_SyncAll_Message,
                    StringResources.Dialog_OK,
                    StringResources.Dialog_Cancel);

                if(result)
                {
                    try
                    {
                        _applicationService.ShowShortTimeToast(StringResources.Bookmark_SyncAll_Syncing);
                        await _syncService.SyncBookmarkedMangas();

                        IsLoading = true;
                        await Load();
                    }
                    catch(Exception)
                    {
                        IsLoading = false;
                        await DisplayErrorMessage();
                    }
                }
            }
            else
            {
                _applicationService.ShowShortTimeToast(StringResources.Bookmark_SyncAll_Syncing);
            }
        }

        /// <summary>
        /// IsLoading is raised at once, and Load starts on a continuation 500 ms later. Load clears
        /// the flag when it finishes.
        /// </summary>
        protected override void OnFirstTimeNavigatedTo(INavigationParameters parameters)
        {
            IsLoading = true;

            Task.Delay(500).ContinueWith(async _ => await Load());
        }

        /// <summary>
        /// The local query runs on a worker thread through Task.Run, and its result is grouped by
        /// MangaGroup.CreateGroupList before being assigned. The new list reference raises a
        /// property change for the bound view.
        /// </summary>
        protected async override Task Load()
        {
            MangaGroups = MangaGroup.CreateGroupList(
                await Task.Run(
                    () => _localService.GetListBookmark()));

            IsLoading = false;
        }
    }
}
