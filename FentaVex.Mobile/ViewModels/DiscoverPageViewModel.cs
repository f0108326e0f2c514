/*
 * Drives a discover screen that lists manga from one chosen website, page by page, over a list URL
 * kept in _baseUrl. On first navigation it picks the website and starting URL, then LoadData
 * fetches page 1 and LoadMore appends later pages while _canLoadMore holds. The website comes from
 * parameters, the saved setting, the device language or the first entry. Quick URLs, clearing a
 * filter, returning from a filter page and switching websites each replace _baseUrl and call
 * LoadData again. LoadData and LoadMore share _loadVersion, so a page that belongs to a replaced
 * list is thrown away. The remaining commands navigate to manga, search, filter or web view pages,
 * passing the current website or URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Entities;
using FentaVex.Core.Remote;
using FentaVex.Core.Services;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using FentaVex.Mobile.Resources;
using FentaVex.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FentaVex.Mobile.ViewModels
{
    public class DiscoverPageViewModel : ViewModelBase
    {
        private readonly IWebsiteProvider _websiteProvider;
        private readonly IApplicationService _applicationService;
        private List<Website> _websites;
        private Website _selectedWebsite;
        /// <summary>
        /// The list URL that every page request uses. It is a plain field, so changing it reloads
        /// nothing until LoadData runs. The SelectedWebsite setter resets it to the site's list
        /// URL, so any filter URL must be assigned after the website is selected.
        /// </summary>
        private string _baseUrl;
        /// <summary>
        /// Null while a first page is loading, and still null after a cancelled first load.
        /// LoadMore adds to this same collection in place.
        /// </summary>
        private ObservableCollectionEx<Manga> _mangas;
        private bool _isLoadingMore;
        private bool _isRefreshing;
        private string _filterMessage;
        private bool _isLoading;
        private bool _isWebsiteListPopupVisible;
        private bool _isError;

        public List<Website> Websites
        {
            get => _websites;
            set => SetProperty(ref _websites, value);
        }

        public Website SelectedWebsite
        {
            get => _selectedWebsite;
            set
            {
                // SetProperty returns false when the same website is assigned again, so
                // reselecting it keeps the current _baseUrl, including a filter URL. A null
                // website clears _baseUrl.
                if (SetProperty(ref _selectedWebsite, value))
                {
                    _baseUrl = value?.MangaListUrl;
                }
            }
        }

        public string? FilterMessage
        {
            get => _filterMessage;
            set => SetProperty(ref _filterMessage, value);
        }

        public ObservableCollectionEx<Manga> Mangas
        {
            get => _mangas;
            set => SetProperty(ref _mangas, value);
        }

        public bool IsLoadingMore
        {
            get => _isLoadingMore;
            set => SetProperty(ref _isLoadingMore, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool IsWebsiteListPopupVisible
        {
            get => _isWebsiteListPopupVisible;
            set => SetProperty(ref _isWebsiteListPopupVisible, value);
        }

        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }

        public ICommand LoadMoreCommand { get;  }
        public ICommand RefreshCommand { get;  }
        public ICommand ShowMangaCommand { get; }
        public ICommand ShowWebViewCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand FilterCommand { get; }
        public ICommand OpenQuickUrlCommand { get; }
        public ICommand ClearFilterCommand { get; }
        public ICommand ShowWebsiteCommand { get; }

        public ICommand ShowWebsiteListPopupCommand { get; }

        public ICommand HideWebsiteListPopupCommand { get; }

        public DiscoverPageViewModel(INavigationService navigationService, IWebsiteProvider websiteProvider, IApplicationService applicationService)
            : base(navigationService)
        {
            _websiteProvider = websiteProvider;
            _applicationService = applicationService;
            LoadMoreCommand = new DelegateCommand(LoadMore);
            RefreshCommand = new DelegateCommand(Refresh);
            ShowMangaCommand = new DelegateCommand<Manga>(ShowManga);
            ShowWebViewCommand = new DelegateCommand(ShowWebView);
            SearchCommand = new DelegateCommand(Search);
            FilterCommand = new DelegateCommand(Filter);
            OpenQuickUrlCommand = new DelegateCommand<WebsiteUrl>(OpenQuickUrl);
            ClearFilterCommand = new DelegateCommand(ClearFilter);
            ShowWebsiteCommand = new DelegateCommand<Website>(ShowWebsite);
            ShowWebsiteListPopupCommand = new DelegateCommand(ShowWebsiteListPopup);
            HideWebsiteListPopupCommand = new DelegateCommand(HideWebsiteListPopup);
        }

        /// <summary>
        /// The website is chosen in this order: a 'website' parameter (a name string, a Website
        /// object, or anything else falls back to the language default), then the saved default
        /// name, then the device language.
        /// </summary>
        protected override async void OnFirstTimeNavigatedTo(INavigationParameters parameters)
        {
            // Fix slow animation
            await Task.Delay(250);

            // Clears any old filter label before an author or genre parameter sets a new one.
            FilterMessage = null;
            Websites = _websiteProvider.Websites;

            // if website, author or genre params were passed
            if (parameters["website"] != null)
            {
                object website = parameters["website"];
                if (website is string websiteName)
                {
                    // A name with no match leaves SelectedWebsite null, and LoadData then returns
                    // without loading anything.
                    SelectedWebsite = Websites.FirstOrDefault(x => x.Name == websiteName);
                }
                else if (website is Website selectedWebsite)
                {
                    SelectedWebsite = selectedWebsite;
                }
                else
                {
                    SelectedWebsite = GetDefaultWebsiteBaseOnLanguage();
                }

                if (parameters["author"] is Author author)
                {
                    _baseUrl = author.Url;
                    FilterMessage = string.Format(StringResources.Filter_Author, author.Name);
                }

                // Genre is checked after author, so when both are passed the genre URL and message
                // win.
                if (parameters["genre"] is Genre genre)
                {
                    _baseUrl = genre.Url;
                    FilterMessage = string.Format(StringResources.Filter_Genre, genre.Name);
                }
            }
            else
            {
                // A saved name that matches no current website yields null and drops through to
                // the language fallback below.
                if (!string.IsNullOrEmpty(AppSettings.DefaultWebsite))
                {
                    SelectedWebsite = Websites.FirstOrDefault(x => x.Name == AppSettings.DefaultWebsite);
                }

                // No default website was saved, try get default website from device culture
                if (SelectedWebsite == null)
                {
                    SelectedWebsite = GetDefaultWebsiteBaseOnLanguage();
                }

                // Set explicitly because the setter only updates _baseUrl when the website
                // actually changes.
                _baseUrl = SelectedWebsite.MangaListUrl;
            }

            // Not awaited, so this method ends while page 1 is still loading.
            LoadData();
        }

        /// <summary>
        /// Example: a device UI culture of French gives "fr" and picks the first website whose
        /// Language is "fr". If there is none, it takes the first "en" website, then the first in
        /// the list, or null when the list is empty.
        /// </summary>
        private Website GetDefaultWebsiteBaseOnLanguage()
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            // Find default Website by device culture
            var website = Websites.FirstOrDefault(x => x.Language == culture.TwoLetterISOLanguageName);

            // If can't find default website base on device culture
            // Set the default one to English
            website ??= Websites.FirstOrDefault(x => x.Language == "en") ?? Websites.FirstOrDefault();

            return website;
        }

        /// <summary>
        /// The 'from' parameter names the page that sent the result. 'filter' carries a Genre whose
        /// URL becomes the list, and 'advanced_filter' carries a ready URL string. Any other or
        /// missing value changes nothing, so coming back from a manga or search page keeps the
        /// loaded list.
        /// </summary>
        protected override void OnNavigationBackTo(INavigationParameters parameters)
        {
            string from = parameters["from"] as string;

            if ("filter" == from)
            {
                Genre genre = parameters["genre"] as Genre;

                _baseUrl = genre.Url;
                FilterMessage = string.Format(StringResources.Filter_Genre, genre.Name);
                LoadData();
            }
            else if ("advanced_filter" == from)
            {
                _baseUrl = parameters["url"] as string;
                FilterMessage = StringResources.Discover_FilterAdvanced_Message;
                LoadData();
            }
        }

        #region private methods

        /// <summary>
        /// Always restarts at page 1. Mangas is cleared first so the view drops the old list while
        /// loading. A cancelled request returns with Mangas still null and IsError false. Any other
        /// failure shows an empty list and sets IsError. A load that a later one has replaced
        /// changes nothing.
        /// </summary>
        public async Task LoadData()
        {
            if (SelectedWebsite == null)
            {
                return;
            }

            AnalyticsService.LogShowWebsite(SelectedWebsite.Name);
            AnalyticsService.LogEvent("discover_load_data");
            IsError = false;
            IsLoading = true;
            var remoteWebsite = _websiteProvider.GetRemoteService(SelectedWebsite.Name);
            // Resetting the index here makes the next LoadMore ask for page 2 of the new list.
            currentPageIndex = 1;
            // Taken before the await, so any LoadData or LoadMore that started earlier and is
            // still waiting will see a different number when it resumes.
            var version = ++_loadVersion;

            try
            {
                Mangas = null;
                var mangas = await remoteWebsite.GetListMangaAtPageAsync(_baseUrl, currentPageIndex);
                if (version != _loadVersion)
                {
                    return;
                }
                // An empty first page stops LoadMore from asking for page 2.
                _canLoadMore = mangas.Count > 0;
                Mangas = new ObservableCollectionEx<Manga>(mangas);
                IsLoading = false;
            }
            catch (Exception e)
            {
                // A stale failure leaves IsLoading alone, because the newer load owns it.
                if (version != _loadVersion)
                {
                    return;
                }
                IsLoading = false;
                // Fix crash status property changed
                if (e is OperationCanceledException)
                {
                    return;
                }

                Mangas = new ObservableCollectionEx<Manga>();
                IsError = true;
            }
        }

        /// <summary>
        /// The last page number requested for the current _baseUrl. LoadData sets it to 1, and each
        /// LoadMore adds one before its request.
        /// </summary>
        private int currentPageIndex;
        /// <summary>
        /// Turned off by an empty page or an HTTP failure in LoadMore. Only a LoadData that returns
        /// a non-empty first page turns it back on.
        /// </summary>
        private bool _canLoadMore;
        // Counts the loads of a first page, so a page of a list that has since been replaced is
        // dropped.
        private int _loadVersion;

        /// <summary>
        /// The guard allows only one extra page at a time and never during a first-page load.
        /// Example: after page 1, the first call requests page 2; if page 2 comes back empty,
        /// _canLoadMore goes false and later calls return at once.
        /// </summary>
        public async void LoadMore()
        {
            if (SelectedWebsite == null || IsLoadingMore || !_canLoadMore || IsLoading)
                return;

            AnalyticsService.LogEvent("discover_load_more");
            IsLoadingMore = true;
            IRemoteWebsite remoteWebsite = _websiteProvider.GetRemoteService(SelectedWebsite.Name);
            // The index advances before the request and stays advanced after a failure, so the
            // next call asks for the following page number.
            currentPageIndex++;
            // The version is copied, not incremented, because an extra page only extends the
            // current list. A LoadData started meanwhile makes this page stale.
            var version = _loadVersion;

            try
            {
                var mangas = await remoteWebsite.GetListMangaAtPageAsync(_baseUrl, currentPageIndex);
                // A stale page is dropped, but IsLoadingMore is still cleared below.
                if (version == _loadVersion)
                {
                    _canLoadMore = mangas.Count > 0;
                    mangas.ForEach(manga =>
                    {
                        Mangas.Add(manga);
                    });
                }

                IsLoadingMore = false;
            }
            catch (Exception e)
            {
                IsLoadingMore = false;
                // Only an HTTP failure on the current list stops paging. Other exceptions,
                // including cancellation, leave _canLoadMore on.
                if (e is System.Net.Http.HttpRequestException && version == _loadVersion)
                {
                    _canLoadMore = false;
                }
            }
        }

        /// <summary>
        /// Awaits LoadData so that IsRefreshing, the refresh indicator, stays set until page 1
        /// arrives or fails.
        /// </summary>
        private async void Refresh()
        {
            AnalyticsService.LogEvent("discover_refresh");
            await LoadData();

            IsRefreshing = false;
        }

        private void ShowManga(Manga manga)
        {
            // A null command parameter does nothing. Otherwise the tapped manga is passed to the
            // manga page under 'manga'.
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

        /// <summary>
        /// Opens the current list URL, filter included, in a web view. Without a selected website
        /// it does nothing.
        /// </summary>
        private void ShowWebView()
        {
            if (SelectedWebsite != null)
            {
                var navigationParameters = new NavigationParameters
                {
                    { "url", _baseUrl }
                };

                NavigationService.NavigateAsync("WebViewPage", navigationParameters);
            }
        }

        private void Search()
        {
            if (SelectedWebsite != null)
            {
                var navigationParameters = new NavigationParameters
                {
                    { "website", SelectedWebsite }
                };

                NavigationService.NavigateAsync("SearchPage", navigationParameters);
            }
        }

        /// <summary>
        /// Two website names, compared ignoring case, get their own filter pages, and every other
        /// website uses the generic one. Each page receives the Website object under 'website'.
        /// </summary>
        private void Filter()
        {
            if (SelectedWebsite != null)
            {
                string filterPage;
                if (string.Equals("NetTruyen", SelectedWebsite.Name, StringComparison.OrdinalIgnoreCase))
                {
                    filterPage = "NettruyenFilterPage";
                }
                else if (string.Equals("Mangareader", SelectedWebsite.Name, StringComparison.OrdinalIgnoreCase))
                {
                    filterPage = "MangaReaderFilterPage";
                }
                else
                {
                    filterPage = "FilterPage";
                }

                var navigationParameters = new NavigationParameters
                {
                    { "website", SelectedWebsite }
                };

                NavigationService.NavigateAsync(filterPage, navigationParameters);
            }
        }

        /// <summary>
        /// A quick URL replaces the filter label with its own name and reloads. SelectedWebsite
        /// stays the same.
        /// </summary>
        private void OpenQuickUrl(WebsiteUrl url)
        {
            FilterMessage = url.Name;
            _baseUrl = url.Url;
            LoadData();
        }

        /// <summary>
        /// Clears the label even with no website selected, but reloads only when one is selected.
        /// </summary>
        private void ClearFilter()
        {
            AnalyticsService.LogEvent("discover_clear_filter");
            FilterMessage = null;
            if (SelectedWebsite != null)
            {
                _baseUrl = SelectedWebsite.MangaListUrl;
                LoadData();
            }
        }
        /// <summary>
        /// Also saves the choice as AppSettings.DefaultWebsite, which the next first navigation
        /// without a 'website' parameter reads. _baseUrl is set again because the setter skips it
        /// when the same website is picked.
        /// </summary>
        private void ShowWebsite(Website website)
        {
            SelectedWebsite = website;
            FilterMessage = null;
            IsWebsiteListPopupVisible = false;
            _baseUrl = SelectedWebsite.MangaListUrl;
            AppSettings.DefaultWebsite = SelectedWebsite.Name;

            LoadData();
        }
        private void ShowWebsiteListPopup()
        {
            IsWebsiteListPopupVisible = true;
        }
        private void HideWebsiteListPopup()
        {
            IsWebsiteListPopupVisible = false;
        }
        #endregion
    }
}
