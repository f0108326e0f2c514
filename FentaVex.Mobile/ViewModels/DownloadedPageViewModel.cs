/*
 * Lists manga that have downloaded files on the device and lets the user open, read or delete
 * them. Load takes the ids from DownloadHelper.GetSavedMangaIds and fetches those manga from the
 * local store. On first navigation it runs in a continuation after a short delay. Delete removes
 * the manga's save folder, resets its chapter and download flags in the local store, then drops it
 * from the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Common;
using FentaVex.Core.Entities;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Resources;
using FentaVex.Mobile.Services;

namespace FentaVex.Mobile.ViewModels
{
    public class DownloadedPageViewModel : RefreshableViewModelBase
    {
        private readonly ILocalService _localService;
        private IList<Manga> _mangas;

        public IList<Manga> Mangas
        {
            get => _mangas;
            set => SetProperty(ref _mangas, value);
        }

        public ICommand ReadNowCommand { get; set; }
        public ICommand ShowMangaCommand { get; set; }
        public ICommand DeleteCommand { get; set; }

        public DownloadedPageViewModel(INavigationService navigationService, ILocalService localService)
            : base(navigationService)
        {
            _localService = localService;
            ReadNowCommand = new DelegateCommand<Manga>(ReadNow);
            ShowMangaCommand = new DelegateCommand<Manga>(ShowManga);
            DeleteCommand = new DelegateCommand<Manga>(Delete);
        }

        protected override void OnFirstTimeNavigatedTo(INavigationParameters parameters)
        {
            // IsLoading is raised at once, and the continuation clears it once Load has run.
            IsLoading = true;
            // Load downloaded mangas
            Task.Delay(250)
                .ContinueWith(_ =>
                {
                    Load();
                    IsLoading = false;
                });
        }

        private async void Delete(Manga manga)
        {
            if (manga == null)
            {
                return;
            }

            if (await PageDialogService.DisplayAlertAsync(StringResources.Download_Delete_Title, StringResources.Download_Delete_Message,
                StringResources.Dialog_OK, StringResources.Dialog_Cancel))
            {
                // Delete the folder
                var folder = new DirectoryInfo(DownloadHelper.GetMangaSaveFolder(manga));
                folder.Delete(true);
                // Update downloaded chapters
                foreach (Chapter chapter in manga.Chapters)
                {
                    chapter.IsDownloaded = false;
                }
                manga.DownloadStatus = DownloadStatus.None;
                _localService.Upsert(manga);
                // Mangas holds the ObservableCollection built by Load, so removing an item updates
                // the bound list.
                Mangas.Remove(manga);
            }
        }

        private void ShowManga(Manga manga)
        {
            if (manga == null)
            {
                return;
            }

            AnalyticsService.LogShowManga(manga);
            var navigationParams = new NavigationParameters
            {
                { "manga", manga }
            };

            NavigationService
                .NavigateAsync("MangaPage", navigationParams);
        }

        private void ReadNow(Manga manga)
        {
            AnalyticsService.LogEvent("manga_read_now");
            NavigationService.ReadNow(manga);
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. It replaces the whole Mangas
        /// collection on each call.
        /// </summary>
        protected override Task Load()
        {
            var savedMangaIds = DownloadHelper.GetSavedMangaIds();
            Mangas = new ObservableCollection<Manga>(_localService.GetMangas(savedMangaIds));

            return Task.CompletedTask;
        }
    }
}
