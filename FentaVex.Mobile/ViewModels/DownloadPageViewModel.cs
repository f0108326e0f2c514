/*
 * Lets the user pick a range of chapters in one manga and downloads it after a rewarded ad.
 * Initialize reads the manga from the 'manga' parameter and preselects its first and last
 * chapters. Download puts the range in order and asks for confirmation. Only when the ad service
 * runs its callback does it mark the manga as requested, save it locally and pass the chapter
 * indexes to the download manager.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Common;
using FentaVex.Core.Entities;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Services;
using FentaVex.Mobile.Resources;
using System.Linq;

namespace FentaVex.Mobile.ViewModels
{
    public class DownloadPageViewModel : ViewModelBase
    {
        private readonly IDownloadManager _downloadManager;
        private readonly IAdsService _adsService;
        private readonly ILocalService _localService;
        private Manga _manga;
        private List<Chapter> _chapters;
        private Chapter _fromChapter;
        private Chapter _toChapter;

        public List<Chapter> Chapters
        {
            get => _chapters;
            set => SetProperty(ref _chapters, value);
        }

        public Chapter FromChapter
        {
            get => _fromChapter;
            set => SetProperty(ref _fromChapter, value);
        }

        public Chapter ToChapter
        {
            get => _toChapter;
            set => SetProperty(ref _toChapter, value);
        }

        public ICommand DownloadCommand { get; }

        public DownloadPageViewModel(INavigationService navigationService, IAdsService adsService, ILocalService localService, IDownloadManager downloadManager)
            : base(navigationService)
        {
            _adsService = adsService;
            _localService = localService;
            _downloadManager = downloadManager;
            DownloadCommand = new DelegateCommand(Download);
        }

        /// <summary>
        /// Only defers to the base class.
        /// </summary>
        protected override void OnFirstTimeNavigatedTo(INavigationParameters parameters)
        {
            base.OnFirstTimeNavigatedTo(parameters);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            _manga = parameters["manga"] as Manga;
            // Chapters is the manga's own list, so a chapter picked in the view is the same object
            // that _manga holds.
            Chapters = _manga.Chapters;
            // Set from and to chapter default value
            FromChapter = Chapters[0];
            // The defaults cover the whole list: with 10 chapters, FromChapter is Chapters[0] and
            // ToChapter is Chapters[9].
            ToChapter = Chapters[Chapters.Count - 1];
        }

        #region private methods
        /// <summary>
        /// The swap goes through the properties, so the view shows the reordered range. Cancelling
        /// the dialog does nothing, and nothing is saved or downloaded unless ShowRewardAd invokes
        /// the callback.
        /// </summary>
        private async void Download()
        {
            // A range picked backwards is downloaded in reading order.
            if (FromChapter.Index > ToChapter.Index)
            {
                (FromChapter, ToChapter) = (ToChapter, FromChapter);
            }
            var result = await PageDialogService.DisplayAlertAsync(StringResources.Download_Dialog_Title,
                StringResources.Download_WatchVideo_Message, StringResources.Download_WatchVideo_Action, StringResources.Dialog_Cancel);
            if (result == true)
            {
                // Load a reward ad
                _adsService.ShowRewardAd(() =>
                {
                    // The count is inclusive: from index 3 to index 7 logs 5 chapters.
                    AnalyticsService.LogDownloadManga(_manga, ToChapter.Index - FromChapter.Index + 1);
                    // The Requested status is stored before the download manager receives the range.
                    _manga.DownloadStatus = DownloadStatus.Requested;
                    _localService.Upsert(_manga);
                    // The backing fields hold the same chapters as the properties, including after
                    // the swap above.
                    _downloadManager.Download(_manga, _fromChapter.Index, _toChapter.Index);
                });
            }
        }

        #endregion
    }
}
