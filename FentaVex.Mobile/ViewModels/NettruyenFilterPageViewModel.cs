/*
 * Builds the choice lists for an advanced comic search form, turns the user's picks into a query
 * address and hands it back to the previous page. Initialize stores the Website passed in under
 * "website". On the first visit, every list and default selection is filled after a short delay
 * while IsLoading is true. FilterCommand then reads the bound selections, composes the address,
 * and navigates back with the website, the address and a "from" value of "advanced_filter".
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using FentaVex.Core.Entities;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;

namespace FentaVex.Mobile.ViewModels;

/// <summary>
/// Each option pair holds a list bound as the choices and the selected item whose Value is written
/// into the query; Genres instead carries its own per-item IsSelected flags.
/// </summary>
public class NettruyenFilterPageViewModel : ViewModelBase
{
    /// <summary>
    /// Stays null until InitData runs, and Filter reads it directly.
    /// </summary>
    private IList<SelectableGenre> _genres;
    public IList<SelectableGenre> Genres
    {
        get { return _genres; }
        set { SetProperty(ref _genres, value); }
    }

    /// <summary>
    /// Always holds an item taken from ListChapterCount once InitData has run, so its Value is what
    /// Filter sends as minchapter.
    /// </summary>
    private SelectOption _chapterCount;
    public SelectOption ChapterCount
    {
        get { return _chapterCount; }
        set { SetProperty(ref _chapterCount, value); }
    }

    private IList<SelectOption> _listChapterCount;
    public IList<SelectOption> ListChapterCount
    {
        get { return _listChapterCount; }
        set { SetProperty(ref _listChapterCount, value); }
    }

    private SelectOption _status;
    public SelectOption Status
    {
        get { return _status; }
        set { SetProperty(ref _status, value); }
    }

    private IList<SelectOption> _listStatus;
    public IList<SelectOption> ListStatus
    {
        get { return _listStatus; }
        set { SetProperty(ref _listStatus, value); }
    }

    private SelectOption _sortBy;
    public SelectOption SortBy
    {
        get { return _sortBy; }
        set { SetProperty(ref _sortBy, value); }
    }

    private IList<SelectOption> _listSortBy;
    public IList<SelectOption> ListSortBy
    {
        get { return _listSortBy; }
        set { SetProperty(ref _listSortBy, value); }
    }

    private SelectOption _target;
    public SelectOption Target
    {
        get { return _target; }
        set { SetProperty(ref _target, value); }
    }

    /// <summary>
    /// Set in Initialize and only passed back unchanged in Filter, so the calling page gets back
    /// the same Website it sent.
    /// </summary>
    private Website _website;

    private IList<SelectOption> _listTarget;
    public IList<SelectOption> ListTarget
    {
        get { return _listTarget; }
        set { SetProperty(ref _listTarget, value); }
    }

    private bool _isLoading;
    public bool IsLoading
    {
        get { return _isLoading; }
        set { SetProperty(ref _isLoading, value); }
    }

    /// <summary>
    /// Bound to the form's submit action; it has no CanExecute condition, so it can run at any
    /// time.
    /// </summary>
    public ICommand FilterCommand { get; }

    public NettruyenFilterPageViewModel(INavigationService navigationService) : base(navigationService)
    {
        Title = "Nettruyen";

        FilterCommand = new DelegateCommand(Filter);
    }

    protected override void OnFirstTimeNavigatedTo(INavigationParameters parameters)
    {
        // Raised before the deferred fill so the view can show progress; InitData and the reset to
        // false run in the continuation about 100 ms later, not during this call.
        IsLoading = true;

        Task.Delay(100).ContinueWith(_ =>
        {
            InitData();
            IsLoading = false;
        });
    }

    /// <summary>
    /// Each list is replaced with a new instance before its default is picked from it, so each
    /// selection points into the current list. Defaults are chosen by index, so reordering entries
    /// changes which one starts selected.
    /// </summary>
    private void InitData()
    {
        // Ids are sent verbatim in the query and are not contiguous (19, 22, 29 and 31 are
        // absent), so they must not be renumbered from list position.
        Genres = new List<SelectableGenre>()
        {
            new SelectableGenre() {Id = 1, Name = "Action"},
            new SelectableGenre() {Id = 2, Name = "Adult"},
            new SelectableGenre() {Id = 3, Name = "Adventure"},
            new SelectableGenre() {Id = 4, Name = "Anime"},
            new SelectableGenre() {Id = 5, Name = "Chuyển Sinh"},
            new SelectableGenre() {Id = 6, Name = "Comedy"},
            new SelectableGenre() {Id = 7, Name = "Comic"},
            new SelectableGenre() {Id = 8, Name = "Cooking"},
            new SelectableGenre() {Id = 9, Name = "Cổ Đại"},
            new SelectableGenre() {Id = 10, Name = "Doujinshi"},
            new SelectableGenre() {Id = 11, Name = "Drama"},
            new SelectableGenre() {Id = 12, Name = "Đam Mỹ"},
            new SelectableGenre() {Id = 13, Name = "Ecchi"},
            new SelectableGenre() {Id = 14, Name = "Fantasy"},
            new SelectableGenre() {Id = 15, Name = "Gender Bender"},
            new SelectableGenre() {Id = 16, Name = "Harem"},
            new SelectableGenre() {Id = 17, Name = "Lịch sử"},
            new SelectableGenre() {Id = 18, Name = "Horror"},
            new SelectableGenre() {Id = 20, Name = "Josei"},
            new SelectableGenre() {Id = 21, Name = "Live action"},
            new SelectableGenre() {Id = 23, Name = "Manga"},
            new SelectableGenre() {Id = 24, Name = "Manhua"},
            new SelectableGenre() {Id = 25, Name = "Manhwa"},
            new SelectableGenre() {Id = 26, Name = "Martial Arts"},
            new SelectableGenre() {Id = 27, Name = "Mature"},
            new SelectableGenre() {Id = 28, Name = "Mecha"},
            new SelectableGenre() {Id = 30, Name = "Mystery"},
            new SelectableGenre() {Id = 32, Name = "Ngôn Tình"},
            new SelectableGenre() {Id = 33, Name = "One shot"},
            new SelectableGenre() {Id = 34, Name = "Psychological"},
            new SelectableGenre() {Id = 35, Name = "Romance"},
            new SelectableGenre() {Id = 36, Name = "School Life"},
            new SelectableGenre() {Id = 37, Name = "Sci-fi"},
            new SelectableGenre() {Id = 38, Name = "Seinen"},
            new SelectableGenre() {Id = 39, Name = "Shoujo"},
            new SelectableGenre() {Id = 40, Name = "Shoujo Ai"},
            new SelectableGenre() {Id = 41, Name = "Shounen"},
            new SelectableGenre() {Id = 42, Name = "Shounen Ai"},
            new SelectableGenre() {Id = 43, Name = "Slice of Life"},
            new SelectableGenre() {Id = 44, Name = "Smut"},
            new SelectableGenre() {Id = 45, Name = "Soft Yaoi"},
            new SelectableGenre() {Id = 46, Name = "Soft Yuri"},
            new SelectableGenre() {Id = 47, Name = "Sports"},
            new SelectableGenre() {Id = 48, Name = "Supernatural"},
            new SelectableGenre() {Id = 49, Name = "Tạp chí truyện tranh"},
            new SelectableGenre() {Id = 50, Name = "Thiếu Nhi"},
            new SelectableGenre() {Id = 51, Name = "Tragedy"},
            new SelectableGenre() {Id = 52, Name = "Trinh Thám"},
            new SelectableGenre() {Id = 53, Name = "Truyện Màu"},
            new SelectableGenre() {Id = 54, Name = "Truyện scan"},
            new SelectableGenre() {Id = 55, Name = "Việt Nam"},
            new SelectableGenre() {Id = 56, Name = "Webtoon"},
            new SelectableGenre() {Id = 57, Name = "Xuyên Không"},
            new SelectableGenre() {Id = 58, Name = "Yaoi"},
            new SelectableGenre() {Id = 59, Name = "Yuri"},
            new SelectableGenre() {Id = 60, Name = "16+"},
            new SelectableGenre() {Id = 61, Name = "18+"}
        };

        // Value becomes minchapter in the query; the label text is for display only.
        ListChapterCount = new List<SelectOption>()
        {
            new SelectOption(0, "> 0 chapter"),
            new SelectOption(50, ">= 50 chapter"),
            new SelectOption(100, ">= 100 chapter"),
            new SelectOption(200, ">= 200 chapter"),
            new SelectOption(300, ">= 300 chapter"),
            new SelectOption(400, ">= 400 chapter"),
            new SelectOption(500, ">= 500 chapter")
        };

        // Index 0 is the entry with Value 0, so minchapter=0 is sent unless the user changes it.
        ChapterCount = ListChapterCount[0];

        // Value becomes status in the query, with -1 as the catch-all entry.
        ListStatus = new List<SelectOption>()
        {
            new SelectOption(1, "Đang tiến hành"),
            new SelectOption(2, "Đã hoàn thành"),
            new SelectOption(-1, "Tất cả")
        };

        // Index 2 is the entry with Value -1, so status=-1 is sent by default.
        Status = ListStatus[2];

        // Display order does not follow Value order. For example, picking the third entry sends
        // sort=10 and picking the last sends sort=5.
        ListSortBy = new List<SelectOption>()
        {
            new SelectOption(0, "Chapter mới"),
            new SelectOption(15, "Truyện mới"),
            new SelectOption(10, "Xem nhiều nhất"),
            new SelectOption(11, "Xem nhiều nhất tháng"),
            new SelectOption(12, "Xem nhiều nhất tuần"),
            new SelectOption(13, "Xem nhiều nhất hôm nay"),
            new SelectOption(20, "Theo dõi nhiều nhất"),
            new SelectOption(25, "Bình luận nhiều nhất"),
            new SelectOption(30, "Số chapter nhiều nhất"),
            new SelectOption(5, "Theo ABC")
        };

        // Index 0 has Value 0, so sort=0 is the default.
        SortBy = ListSortBy[0];

        ListTarget = new List<SelectOption>()
        {
            new SelectOption(1, "Con gái"),
            new SelectOption(2, "Con trai"),
            new SelectOption(-1, "Tất cả")
        };

        // Index 2 again selects Value -1, sent as gender=-1.
        Target = ListTarget[2];
    }

    public override void Initialize(INavigationParameters parameters)
    {
        base.Initialize(parameters);

        // The as cast yields null if the key holds something other than a Website, and that null
        // would then be passed back unchanged by Filter.
        _website = parameters["website"] as Website;
    }

    /// <summary>
    /// Builds one query string from the current selections; it adds no check of its own that
    /// InitData has already run.
    /// </summary>
    private void Filter()
    {
        AnalyticsService.LogEvent("Nettruyen Filter");

        // Ids of ticked genres are joined with commas in list order. For example, with Action (1)
        // and Comedy (6) ticked, genres=1,6.
        string selectedGenres = string.Join(",", Genres.Where(x => x.IsSelected == true).Select(x => x.Id.ToString()));
        // Every genre whose IsSelected equals false goes into the exclusion list. With only ids 1
        // and 6 ticked, notgenres holds all the other ids, starting 2,3,4,5,7.
        string notSelectedGenres = string.Join(",", Genres.Where(x => x.IsSelected == false).Select(x => x.Id.ToString()));

        // Thể loại, loại trừ, giới tính, tình trạng, số chapter, sắp xếp theo
        string url = $"http://www.nettruyen.com/tim-truyen-nang-cao?genres={selectedGenres}&notgenres={notSelectedGenres}&gender={Target.Value}&status={Status.Value}&minchapter={ChapterCount.Value}&sort={SortBy.Value}";

        // The address goes back to the previous page as navigation parameters, together with the
        // website received in Initialize and a "from" value marking the advanced filter as its
        // origin.
        NavigationService.GoBackAsync(new NavigationParameters()
        {
            { "website", _website },
            { "url", url },
            { "from", "advanced_filter" }
        });
    }
}
