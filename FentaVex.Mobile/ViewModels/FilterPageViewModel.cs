/*
 * Shows the genres of one website and sends the chosen one back to the previous page. Initialize
 * takes the Website from the 'website' parameter and uses its name as the page title. Half a
 * second after first navigation, the genre list is fetched from that website's remote service.
 * Picking a genre goes back with 'from' set to 'filter', which the discover page reads to rebuild
 * its list from the genre URL. Advanced filtering is offered for one website name only; its own
 * page replaces this one, and other websites get a not-supported dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Entities;
using FentaVex.Core.Services;
using FentaVex.Mobile.Helpers;

namespace FentaVex.Mobile.ViewModels
{
    public class FilterPageViewModel : ViewModelBase
    {
        private readonly IWebsiteProvider _websiteProvider;
        private Website _website;
        private IList<Genre> _genres;
        private bool _isLoading;

        public IList<Genre> Genres
        {
            get => _genres;
            set => SetProperty(ref _genres, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public ICommand FilterCommand { get; }
        public ICommand AdvancedFilterCommand { get; }

        public FilterPageViewModel(INavigationService navigationService, IWebsiteProvider websiteProvider)
            : base(navigationService)
        {
            _websiteProvider = websiteProvider;
            FilterCommand = new DelegateCommand<Genre>(Filter);
            AdvancedFilterCommand = new DelegateCommand(AdvancedFilter);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            _website = parameters["website"] as Website;
            Title = _website.Name;
        }

        protected override void OnFirstTimeNavigatedTo(INavigationParameters parameters)
        {
            System.Threading.Tasks.Task
                .Delay(500)
                .ContinueWith(_ =>
                {
                    LoadGenres();
                });
        }

        #region private methods
        /// <summary>
        /// Async void, so failures are caught here. IsLoading is cleared on both paths, and a
        /// failure shows an error message while Genres keeps its old value.
        /// </summary>
        private async void LoadGenres()
        {
            try
            {
                IsLoading = true;
                // The remote service is looked up by website name on every load.
                Genres = await _websiteProvider
                        .GetRemoteService(_website.Name)
                        .GetListGenreAsync();
                IsLoading = false;
            }
            catch (Exception)
            {
                IsLoading = false;
                await DisplayErrorMessage();
            }
        }

        private void Filter(Genre genre)
        {
            // A null genre does nothing. The website goes back along with the genre and the 'from'
            // marker.
            if (genre != null)
            {
                AnalyticsService.LogFilterByGenre(_website.Name, genre.Name);
                var navigationParams = new NavigationParameters
                {
                    { "website", _website },
                    { "genre", genre },
                    { "from", "filter" }
                };
                NavigationService.GoBackAsync(navigationParams);
            }
        }

        private void AdvancedFilter() {
            // The name comparison ignores case, the same way the discover page compares it.
            if (string.Equals("NetTruyen", _website.Name, StringComparison.OrdinalIgnoreCase))
            {
                var navigationParam = new NavigationParameters
                {
                    { "website", _website }
                };
                // The "../" prefix removes this page from the stack before navigating, so the
                // advanced filter page takes its place and returns straight to the page
                // underneath.
                NavigationService.NavigateAsync("../NettruyenFilterPage", navigationParam);
            }
            else
            {
                PageDialogService.DisplayNotSupportDialog();
            }
        }
        #endregion
    }
}
