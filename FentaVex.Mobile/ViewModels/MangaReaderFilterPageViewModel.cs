/*
 * Builds an advanced search URL for one website and hands it back to the previous page. Initialize
 * keeps the website from the navigation parameters. The first visit fills the search key, a fixed
 * genre list and three option lists after a short delay, and Filter turns the user's choices into
 * the URL. Nothing is fetched here: Filter returns through GoBackAsync with the website, the URL
 * and a "from" marker set to advanced_filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Entities;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using FentaVex.Core.Services;
using FentaVex.Mobile.Services;

namespace FentaVex.Mobile.ViewModels
{
    public class MangaReaderFilterPageViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Set in Initialize and passed back unchanged by Filter.
        /// </summary>
        Website _website;

        string _searchKey;
        public string SearchKey { get => _searchKey; set => SetProperty(ref _searchKey, value); }

        IList<SelectableGenre> _genres;
        public IList<SelectableGenre> Genres { get => _genres; set => SetProperty(ref _genres, value); }

        #region MangaType

        IList<SelectOption> _listMangaType;
        public IList<SelectOption> ListMangaType { get => _listMangaType; set => SetProperty(ref _listMangaType, value); }

        SelectOption _mangaType;
        public SelectOption MangaType { get => _mangaType; set => SetProperty(ref _mangaType, value); }

        #endregion

        #region MangaStatus

        IList<SelectOption> _listMangaStatus;
        public IList<SelectOption> ListMangaStatus { get => _listMangaStatus; set => SetProperty(ref _listMangaStatus, value); }

        SelectOption _mangaStatus;
        public SelectOption MangaStatus { get => _mangaStatus; set => SetProperty(ref _mangaStatus, value); }

        #endregion

        #region SortBy

        IList<SelectOption> _listSortBy;
        public IList<SelectOption> ListSortBy { get => _listSortBy; set => SetProperty(ref _listSortBy, value); }

        SelectOption _sortBy;
        public SelectOption SortBy { get => _sortBy; set => SetProperty(ref _sortBy, value); }

        #endregion

        bool _isLoading;
        /// <summary>
        /// Raised in OnFirstTimeNavigatedTo and cleared once InitData has run.
        /// </summary>
        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

        #endregion

        #region Commands

        public ICommand FilterCommand { get; }

        #endregion

        public MangaReaderFilterPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = "MangaReader";
            FilterCommand = new DelegateCommand(Filter);
        }

        /// <summary>
        /// The continuation is not awaited, so the page appears with IsLoading true and empty
        /// lists. The lists are filled after about 100 ms.
        /// </summary>
        protected override void OnFirstTimeNavigatedTo(INavigationParameters parameters)
        {
            IsLoading = true;
            Task.Delay(100).ContinueWith((_) =>
            {
                InitData();
                IsLoading = false;
            });
        }

        void InitData()
        {
            // The key starts empty, so Filter can call Trim on it once this has run.
            SearchKey = string.Empty;

            // The order of this list fixes each genre's position in the digit string that Filter
            // builds, so reordering it changes which genre each digit refers to.
            Genres = new List<SelectableGenre>
            {
                new SelectableGenre{Name="Action"},
                new SelectableGenre{Name="Adventure"},
                new SelectableGenre{Name="Comedy"},
                new SelectableGenre{Name="Demons"},
                new SelectableGenre{Name="Drama"},
                new SelectableGenre{Name="Ecchi"},
                new SelectableGenre{Name="Fantasy"},
                new SelectableGenre{Name="Gender Bender"},
                new SelectableGenre{Name="Harem"},
                new SelectableGenre{Name="Historical"},
                new SelectableGenre{Name="Horror"},
                new SelectableGenre{Name="Josei"},
                new SelectableGenre{Name="Magic"},
                new SelectableGenre{Name="Martial Arts"},
                new SelectableGenre{Name="Mature"},
                new SelectableGenre{Name="Mecha"},
                new SelectableGenre{Name="Military"},
                new SelectableGenre{Name="Mystery"},
                new SelectableGenre{Name="One Shot"},
                new SelectableGenre{Name="Psychological"},
                new SelectableGenre{Name="Romance"},
                new SelectableGenre{Name="School Life"},
                new SelectableGenre{Name="Sci-Fi"},
                new SelectableGenre{Name="Seinen"},
                new SelectableGenre{Name="Shoujo"},
                new SelectableGenre{Name="Shoujoai"},
                new SelectableGenre{Name="Shounen"},
                new SelectableGenre{Name="Shounenai"},
                new SelectableGenre{Name="Slice of Life"},
                new SelectableGenre{Name="Smut"},
                new SelectableGenre{Name="Sports"},
                new SelectableGenre{Name="Super Power"},
                new SelectableGenre{Name="Supernatural"},
                new SelectableGenre{Name="Tragedy"},
                new SelectableGenre{Name="Vampire"},
                new SelectableGenre{Name="Yaoi"},
                new SelectableGenre{Name="Yuri"},
            };
            ListMangaType = new List<SelectOption>
            {
                new SelectOption(0,"Both (Manga and Manhwa)"),
                new SelectOption(1,"Manhwa (Reading Left to Right)"),
                new SelectOption(2,"Manga (Reading Right to Left)"),
            };
            // Each option list defaults to its first entry. For type and status that is the "Both"
            // choice, and for sorting it is Similarity.
            MangaType = ListMangaType[0];
            ListMangaStatus = new List<SelectOption>
            {
                new SelectOption(0,"Both (Ongoing and Complete)"),
                new SelectOption(1,"Ongoing"),
                new SelectOption(2,"Complete"),
            };
            MangaStatus = ListMangaStatus[0];
            ListSortBy = new List<SelectOption>
            {
                new SelectOption(0,"Similarity"),
                new SelectOption(1,"Alphabetical"),
                new SelectOption(2,"Popularity"),
            };
            SortBy = ListSortBy[0];
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            // The as cast gives null when no website was passed, and Filter then passes that null
            // back.
            _website = parameters["website"] as Website;
        }

        void Filter()
        {
            AnalyticsService.LogEvent("MangaReader Filter");
            // Each genre becomes one digit from its three-state IsSelected: unset is 0, true is 1
            // and false is 2. With 37 genres the joined string is 37 digits long. For example,
            // selecting Action and excluding Comedy, with the rest unset, gives 102 followed by 34
            // zeros.
            var strGenreArr = Genres.Select(x =>
            {
                if (!x.IsSelected.HasValue)
                    return 0; // Both
                if (x.IsSelected.Value)
                    return 1; // Contain
                else
                    return 2; // Exclude
            });
            var strGenre = string.Join("", strGenreArr);
            // Outer spaces are trimmed, inner spaces become '+' and other reserved characters are
            // escaped. For example, " one piece " becomes "one+piece".
            var strSearchKey = System.Net.WebUtility.UrlEncode(SearchKey.Trim());
            // The rd, status and order parameters take the Value of the chosen type, status and
            // sort option. The genre parameter takes the digit string built above.
            var url = $"https://www.mangareader.net/search/?w={strSearchKey}&rd={MangaType.Value}&status={MangaStatus.Value}&order={SortBy.Value}&genre={strGenre}";
            var navParams = new NavigationParameters
            {
                {"website",_website },
                {"url",url },
                {"from","advanced_filter" }
            };
            // Going back, rather than navigating forward, delivers these parameters to the page
            // that opened the filter.
            NavigationService.GoBackAsync(navParams);
        }
    }
}
