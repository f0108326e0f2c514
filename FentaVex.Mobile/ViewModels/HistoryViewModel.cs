/*
 * Shows the stored reading history as a list of manga and handles actions on one entry: open its
 * page, show or hide a detail popup, delete it, toggle its bookmark, read now or download. The
 * constructor binds each command to a handler, and on the first visit Load copies the local
 * history into an observable collection after a short delay. Deleting an entry removes it from the
 * local store and from that collection, so the list on screen shrinks without a reload.
 * SelectedManga and IsMangaPopupVisible together describe the popup, and they are reset together
 * when its manga is deleted.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Entities;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using StringResources = FentaVex.Mobile.Resources.StringResources;
using FentaVex.Mobile.Services;
using System.Collections.ObjectModel;

namespace FentaVex.Mobile.ViewModels
{
    public class HistoryViewModel : RefreshableViewModelBase
    {
        IList<Manga> _mangas;
        public IList<Manga> Mangas { get => _mangas; set => SetProperty(ref _mangas, value); }

        readonly ILocalService _localService;
        Manga _selectedManga;
        public Manga SelectedManga { get => _selectedManga; set => SetProperty(ref _selectedManga, value); }

        bool _isMangaPopupVisible;
        public bool IsMangaPopupVisible { get => _isMangaPopupVisible; set => SetProperty(ref _isMangaPopupVisible, value); }

        public ICommand ShowMangaCommand { get; set; }

        public ICommand ShowMangaPopupCommand { get; }

        public ICommand HideMangaPopupCommand { get; }

        public ICommand DeleteHistoryCommand { get; }

        public ICommand ToogleBookmarkCommand { get; }

        public ICommand ReadNowCommand { get; }

        public ICommand DownloadCommand { get; }

        public HistoryViewModel(INavigationService navigationService, ILocalService localService)
            : base(navigationService)
        {
            _localService = localService;
            ShowMangaCommand = new DelegateCommand<Manga>(ShowManga);
            DeleteHistoryCommand = new DelegateCommand<Manga>(DeleteHistory);
            ReadNowCommand = new DelegateCommand<Manga>(ReadNow);
            ShowMangaPopupCommand = new DelegateCommand<Manga>(ShowMangaPopup);
            HideMangaPopupCommand = new DelegateCommand(HideMangaPopup);
            ToogleBookmarkCommand = new DelegateCommand<Manga>(ToogleBookmark);
            DownloadCommand = new DelegateCommand<Manga>(Download);
        }

        /// <summary>
        /// The delayed continuation is not awaited, so this method returns at once with IsLoading
        /// true. The list is filled and IsLoading is cleared only after about 500 ms.
        /// </summary>
        protected override void OnFirstTimeNavigatedTo(INavigationParameters parameters)
        {
            IsLoading = true;
            Task.Delay(500).ContinueWith((_) =>
            {
                Load();
                IsLoading = false;
            });
        }

        void ShowManga(Manga manga)
        {
            if (manga == null)
                return;
            AnalyticsService.LogShowManga(manga);
            var navParams = new NavigationParameters
            {
                {"manga",  manga  },
            };
            NavigationService.NavigateAsync("MangaPage", navParams);
        }

        void ShowMangaPopup(Manga manga)
        {
            if (manga == null)
                return;
            // The popup is made visible first and then given its manga. A null argument leaves
            // both unchanged.
            IsMangaPopupVisible = true;
            SelectedManga = manga;
        }

        void HideMangaPopup()
        {
            IsMangaPopupVisible = false;
        }

        async void DeleteHistory(Manga manga)
        {
            if (manga == null)
                return;
            // Nothing is removed unless the user picks the OK button, which makes the dialog
            // return true.
            if (await PageDialogService.DisplayAlertAsync(
                StringResources.History_Delete_Title,
                StringResources.History_Delete_Message,
                StringResources.History_Delete_OK,
                StringResources.History_Delete_Cancel))
            {
                AnalyticsService.LogEvent("history_delete");
                _localService.RemoveHistory(manga);
                // The list on screen updates because Load wraps the history in an
                // ObservableCollection, which raises a change notification on Remove.
                Mangas.Remove(manga);
                IsMangaPopupVisible = false;
                SelectedManga = null;
            }
        }

        void ReadNow(Manga manga)
        {
            AnalyticsService.LogEvent("manga_read_now");
            NavigationService.ReadNow(manga);
        }

        void ToogleBookmark(Manga manga)
        {
            if (manga != null)
            {
                // The current IsBookmark value picks the call, so each invocation flips the state.
                // The analytics event is logged in both cases.
                if (manga.IsBookmark)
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

        void Download(Manga manga)
        {
            NavigationService.NavigateAsync("DownloadPage", new NavigationParameters
            {
                {"manga", manga },
            });
        }

        protected override Task Load()
        {
            // Each call builds a fresh collection that replaces the previous list instead of
            // merging into it.
            Mangas = new ObservableCollection<Manga>(_localService.GetHistory());
            return Task.CompletedTask;
        }
    }
}
