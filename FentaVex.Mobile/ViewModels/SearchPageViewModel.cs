/*
 * Searches one remote site for manga and opens a chosen result. Initialize stores the site from
 * the navigation parameters, and Search later uses that site's name to get the remote service,
 * sends SearchKey and replaces SearchResult. IsSearching is true only while a request is in
 * progress. ShowManga opens "MangaPage" with the tapped manga. Search relies on Initialize having
 * set _website first.
 */
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Entities;
using FentaVex.Core.Services;
using FentaVex.Mobile.Constants;
using FentaVex.Mobile.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FentaVex.Mobile.ViewModels
{
    /// <summary>
    /// Searches one site, which is passed in the navigation parameters under "website".
    /// </summary>
    public class SearchPageViewModel : ViewModelBase
    {
        private readonly IWebsiteProvider _websiteProvider;

        /// <summary>
        /// Set once in Initialize and read by every search for its name.
        /// </summary>
        private Website _website;
        private string _searchKey;
        private List<Manga> _searchResult;
        private bool _isSearching;

        public string SearchKey
        {
            get => _searchKey;
            set => SetProperty(ref _searchKey, value);
        }

        public List<Manga> SearchResult
        {
            get => _searchResult;
            set => SetProperty(ref _searchResult, value);
        }

        /// <summary>
        /// Cleared on success and in the catch block, so the indicator stops after every request
        /// that starts.
        /// </summary>
        public bool IsSearching
        {
            get => _isSearching;
            set => SetProperty(ref _isSearching, value);
        }

        public ICommand SearchCommand { get; }
        public ICommand ShowMangaCommand { get; set; }

        public SearchPageViewModel(INavigationService navigationService, IWebsiteProvider websiteProvider)
            : base(navigationService)
        {
            SearchCommand = new DelegateCommand(Search);
            ShowMangaCommand = new DelegateCommand<Manga>(ShowManga);
            _websiteProvider = websiteProvider;
        }

        public async override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            _website = parameters["website"] as Website;
            // Title is set only after this delay.
            await Task.Delay(500);
            Title = _website.Name;
        }

        /// <summary>
        /// Two quick taps can start overlapping searches. Whichever finishes last sets
        /// SearchResult.
        /// </summary>
        private async void Search()
        {
            // Empty or whitespace keys never trigger a request.
            if (string.IsNullOrWhiteSpace(SearchKey))
            {
                return;
            }
            try
            {
                // If _website was never set, the exception happens inside the try block, so the
                // user gets the error message.
                AnalyticsService.LogSearch(_website.Name, SearchKey);
                IsSearching = true;
                // The remote service is looked up again by site name for each search, not stored.
                var result = await _websiteProvider.GetRemoteService(_website.Name).Search(SearchKey);
                // Copied into a new list so the bound property always changes.
                SearchResult = new List<Manga>(result);
                IsSearching = false;
            }
            catch (Exception ex)
            {
                IsSearching = false;
                // Cancellation ends the search silently. Other errors show a message.
                if (ex is OperationCanceledException)
                {
                    return;
                }
                await DisplayErrorMessage();
            }
        }

        private void ShowManga(Manga manga)
        {
            // Tapping an empty slot passes null and does nothing.
            if (manga == null)
            {
                return;
            }
            // The key "manga" is the name the target page reads the manga from.
            NavigationParameters parameters = new NavigationParameters
            {
                { "manga", manga },
            };
            NavigationService.NavigateAsync("MangaPage", parameters);
        }
    }
}
