// Stand-in for the manga sites the Core adapters read, not the real sites: one page writer a
// site. Each builds its pages from the catalogue, for the request, in the markup that site's
// adapter in FentaVex.Core/Remote reads (class names there are matched exactly).
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace FentaVex.Sites;

/// <summary>The path segments after the site's host, and the query.</summary>
public sealed record SiteRequest(string[] Path, IQueryCollection Query)
{
    /// <summary>A query value, "" when missing.</summary>
    public string this[string name] => Query[name].ToString();

    public int Int(string name, int fallback) => int.TryParse(this[name], out var n) ? n : fallback;
}

internal abstract class Site(Catalogue catalogue, string origin)
{
    protected readonly Catalogue Catalogue = catalogue;
    protected static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>The site's fixed address in its adapter, such as "https://manganato.com".</summary>
    public string Origin { get; } = origin;
    public string Host => new Uri(Origin).Host;

    /// <summary>The page's HTML, or null for 404.</summary>
    public abstract string Render(SiteRequest r);

    /// <summary>Image addresses are on the site's own host, so they go through the same handler.</summary>
    protected string Cover(Title t) => $"{Origin}/img/{t.Slug}/cover.png";
    protected string Image(Title t, int chapter, int page) => $"{Origin}/img/{t.Slug}/{chapter}/{page}.png";

    /// <summary>Text and attribute values; addresses are written raw, as the adapters read them raw.</summary>
    protected static string Escape(string text) => (text ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");

    protected static string Doc(string title, string body) =>
        $"<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{Escape(title)}</title></head>\n<body>\n{body}\n</body></html>\n";

    protected static string Each<T>(IEnumerable<T> items, Func<T, string> write, string separator = "\n") =>
        string.Join(separator, items.Select(write));

    /// <summary>"chapter-3" with prefix "chapter-" gives 3; anything else -1.</summary>
    protected static int Num(string s, string prefix = "") =>
        s.StartsWith(prefix, StringComparison.Ordinal) && int.TryParse(s[prefix.Length..], NumberStyles.None, Inv, out var n) ? n : -1;

    /// <summary>Chapter numbers newest first, as most sites list them.</summary>
    protected static IEnumerable<int> NewestFirst(Title t) => Enumerable.Range(1, t.Chapters.Length).Reverse();
    protected static IEnumerable<int> Pages(Title t, int chapter) => Enumerable.Range(1, t.Chapters[chapter - 1]);

    protected static string Short(int views) => views >= 1_000_000 ? (views / 1e6).ToString("0.#", Inv) + "M"
        : views >= 1_000 ? (views / 1e3).ToString("0.#", Inv) + "K" : views.ToString(Inv);
    protected static string Grouped(int views, char separator = ',') => views.ToString("N0", Inv).Replace(',', separator);

    protected static string Sort(string code) => code switch
    {
        "views" or "topview" or "MostPopular" or "2" => "views",
        "newest" or "new-manga" or "Newest" => "newest",
        "alphabet" or "name" or "1" => "name",
        _ => "latest"
    };
}

internal sealed class MangaNatoSite(Catalogue catalogue) : Site(catalogue, "https://manganato.com")
{
    public override string Render(SiteRequest r) => r.Path switch
    {
        ["genre-all", .. var rest] when Paged(rest) is int page => List("content-genres-item", Quick(r, Catalogue.Titles), page),
        [var g, .. var rest] when Num(g, "genre-") > 0 && Paged(rest) is int page =>
            List("content-genres-item", Quick(r, Catalogue.Titles.InGenre(Catalogue.Genres.FirstOrDefault(x => x.Nato == Num(g, "genre-"))?.Name)), page),
        ["search", "story", var key, .. var rest] when Paged(rest) is int page => List("search-story-item", Catalogue.Titles.Named(key.Replace('_', ' ')), page),
        ["author", "story", var author, .. var rest] when Paged(rest) is int page => List("content-genres-item", Catalogue.Titles.ByAuthor(author), page),
        [var m] when m.StartsWith("manga-") => Detail(Catalogue.Find(m[6..])),
        [var m, var ch] when m.StartsWith("manga-") => Chapter(Catalogue.Find(m[6..]), Num(ch, "chapter-")),
        _ => null
    };

    /// <summary>List addresses may end in a page number: "genre-all/2?type=topview".</summary>
    private static int? Paged(string[] rest) => rest switch { [] => 1, [var p] when Num(p) >= 0 => Num(p), _ => null };

    private static IEnumerable<Title> Quick(SiteRequest r, IEnumerable<Title> titles) =>
        titles.WithStatus(Catalogue.State(r["state"])).OrderedBy(Sort(r["type"]));

    private string Url(Title t) => $"{Origin}/manga-{t.Slug}";
    private string ChapterUrl(Title t, int n) => $"{Url(t)}/chapter-{n}";

    private string List(string itemClass, IEnumerable<Title> titles, int page) => Doc("Manga list", $"""
        <div class="panel-content-genres">
        {Each(titles.PageOf(page), t => $"""
        <div class="{itemClass}"><a class="genres-item-img" href="{Url(t)}" title="{Escape(t.Name)}"><img class="img-loading" src="{Cover(t)}" alt="{Escape(t.Name)}">{(t.Hot ? "<em class=\"genres-item-hot\"></em>" : "")}</a>
        <div class="genres-item-info"><h3><a class="genres-item-name" href="{Url(t)}">{Escape(t.Name)}</a></h3><a class="genres-item-chap" href="{ChapterUrl(t, t.Chapters.Length)}">Chapter {t.Chapters.Length}</a>
        <span class="genres-item-view">{Short(t.Views)}</span><div class="genres-item-description">{Escape(t.Description)}</div></div></div>
        """)}
        </div>
        """);

    private string Detail(Title t) => t == null ? null : Doc(t.Name, $"""
        <div class="panel-story-info">
        <div class="story-info-left"><span class="info-image"><img class="img-loading" src="{Cover(t)}" alt="{Escape(t.Name)}" title="{Escape(t.Name)}"></span></div>
        <div class="story-info-right"><h1>{Escape(t.Name)}</h1>
        <table class="variations-tableInfo"><tbody>
        <tr><td class="table-label">Author(s) :</td><td class="table-value">{Each(t.Authors, a => $"<a class=\"a-h\" href=\"{Origin}/author/story/{Catalogue.Slug(a)}\">{Escape(a)}</a>", " - ")}</td></tr>
        <tr><td class="table-label">Status :</td><td class="table-value">{(t.Completed ? "Completed" : "Ongoing")}</td></tr>
        <tr><td class="table-label">Genres :</td><td class="table-value">{Each(t.Genres, g => $"<a class=\"a-h\" href=\"{Origin}/genre-{Catalogue.Genres.First(x => x.Name == g).Nato}\">{Escape(g)}</a>", " - ")}</td></tr>
        </tbody></table>
        <div class="story-info-right-extent"><p><span class="stre-label">Updated :</span><span class="stre-value">{t.Added}</span></p><p><span class="stre-label">View :</span><span class="stre-value">{Short(t.Views)}</span></p></div>
        </div>
        <div class="panel-story-info-description" id="panel-story-info-description"><h3>Description :</h3>
        {Escape(t.Description)}</div>
        </div>
        <div class="panel-story-chapter-list"><ul class="row-content-chapter">
        {Each(NewestFirst(t), n => $"<li class=\"a-h\"><a class=\"chapter-name text-nowrap\" href=\"{ChapterUrl(t, n)}\">Chapter {n}</a><span class=\"chapter-time\">{t.Added}</span></li>")}
        </ul></div>
        """);

    private string Chapter(Title t, int n) => t == null || !t.HasChapter(n) ? null : Doc($"{t.Name} Chapter {n}", $"""
        <div class="panel-breadcrumb"><a href="{Url(t)}">{Escape(t.Name)}</a> Chapter {n}</div>
        <div class="container-chapter-reader">
        {Each(Pages(t, n), p => $"<img src=\"{Image(t, n, p)}\" alt=\"{Escape(t.Name)} Chapter {n} page {p}\">")}
        </div>
        """);
}

internal sealed class MangaKakalotSite(Catalogue catalogue) : Site(catalogue, "https://mangakakalot.com")
{
    public override string Render(SiteRequest r)
    {
        var page = r.Int("page", 1);
        return r.Path switch
        {
            [] => Doc("Home", Categories() + Items("list-truyen-item-wrap", Catalogue.Titles, 1)),
            ["manga_list"] => Doc("Manga list", Items("list-truyen-item-wrap", MangaList(r), page)),
            ["search", "story", var key] => Doc("Search", Items("story_item", Catalogue.Titles.Named(key.Replace('_', ' ')), page)),
            ["search", "author", var author] => Doc("Author", Items("story_item", Catalogue.Titles.ByAuthor(author), page)),
            ["manga", var slug] => Detail(Catalogue.Find(slug)),
            ["chapter", var slug, var ch] => Chapter(Catalogue.Find(slug), Num(ch, "chapter_")),
            _ => null
        };
    }

    /// <summary>manga_list?type=latest|topview|newest&amp;category=all|&lt;id&gt;&amp;state=all|Completed|Ongoing&amp;page=N</summary>
    private IEnumerable<Title> MangaList(SiteRequest r)
    {
        var category = r["category"];
        var titles = category is "" or "all" ? Catalogue.Titles : Catalogue.Titles.InGenre(Catalogue.Genres.FirstOrDefault(g => g.Nato.ToString(Inv) == category)?.Name);
        return titles.WithStatus(Catalogue.State(r["state"])).OrderedBy(Sort(r["type"]));
    }

    private string CategoryUrl(string category) => $"{Origin}/manga_list?type=latest&category={category}&state=all&page=1";
    private string Url(Title t) => $"{Origin}/manga/{t.Slug}";
    private string ChapterUrl(Title t, int n) => $"{Origin}/chapter/{t.Slug}/chapter_{n}";

    /// <summary>Links with a class are the panel's own selectors; genre links have none.</summary>
    private string Categories() => $"""
        <div class="panel-category"><p class="pn-category-row-title">CATEGORIES</p><table><tbody><tr>
        <td><a class="ctg-select" href="{CategoryUrl("all")}">ALL</a></td>
        {Each(Catalogue.Genres, g => $"<td><a href=\"{CategoryUrl(g.Nato.ToString(Inv))}\">{Escape(g.Name)}</a></td>")}
        </tr></tbody></table></div>

        """;

    private string Items(string itemClass, IEnumerable<Title> titles, int page) => $"""
        <div class="truyen-list">
        {Each(titles.PageOf(page), t => $"""
        <div class="{itemClass}"><a class="list-story-item" href="{Url(t)}" title="{Escape(t.Name)}"><img src="{Cover(t)}" alt="{Escape(t.Name)}"></a>
        <h3><a href="{Url(t)}">{Escape(t.Name)}</a></h3><a class="list-story-item-wrap-chapter" href="{ChapterUrl(t, t.Chapters.Length)}">Chapter {t.Chapters.Length}</a>
        <span class="aye_icon">{Grouped(t.Views)}</span><p>{Escape(t.Description)}</p></div>
        """)}
        </div>
        """;

    private string Detail(Title t) => t == null ? null : Doc(t.Name, $"""
        <div class="manga-info-top">
        <div class="manga-info-pic"><img src="{Cover(t)}" alt="{Escape(t.Name)}"></div>
        <ul class="manga-info-text">
        <li><h1>{Escape(t.Name)}</h1></li>
        <li>Author(s) : {Each(t.Authors, a => $"<a href=\"{Origin}/search/author/{Catalogue.Slug(a)}\">{Escape(a)}</a>", ", ")}</li>
        <li>Status : {(t.Completed ? "Completed" : "Ongoing")}</li>
        <li>Last updated : {t.Added}</li>
        <li>View : {Grouped(t.Views)}</li>
        <li class="genres">Genres : {Each(t.Genres, g => $"<a href=\"{CategoryUrl(Catalogue.Genres.First(x => x.Name == g).Nato.ToString(Inv))}\">{Escape(g)}</a>", ", ")}</li>
        </ul>
        </div>
        <div id="noidungm">{Escape(t.Description)}</div>
        <div class="chapter-list">
        {Each(NewestFirst(t), n => $"<div class=\"row\"><span><a href=\"{ChapterUrl(t, n)}\" title=\"{Escape(t.Name)} Chapter {n}\">Chapter {n}</a></span><span>{t.Added}</span></div>")}
        </div>
        """);

    /// <summary>The older reader layout ("vungdoc"), which the adapters try second.</summary>
    private string Chapter(Title t, int n) => t == null || !t.HasChapter(n) ? null : Doc($"{t.Name} Chapter {n}", $"""
        <div class="breadcrumb"><a href="{Url(t)}">{Escape(t.Name)}</a></div>
        <div id="vungdoc" class="vung-doc">
        {Each(Pages(t, n), p => $"<img data-src=\"{Image(t, n, p)}\" alt=\"{Escape(t.Name)} Chapter {n} page {p}\">")}
        </div>
        """);
}

internal sealed class ReadComicOnlineSite(Catalogue catalogue) : Site(catalogue, "https://readcomiconline.li")
{
    public override string Render(SiteRequest r)
    {
        var page = r.Int("page", 1);
        return r.Path switch
        {
            ["ComicList"] => List(Catalogue.Titles.OrderedBy("name"), page),
            ["ComicList", "LatestUpdate" or "MostPopular" or "Newest"] => List(Catalogue.Titles.OrderedBy(Sort(r.Path[1])), page),
            ["Status", var status] when Catalogue.State(status) != null => List(Catalogue.Titles.WithStatus(Catalogue.State(status)), page),
            ["Genre", var genre] => List(Catalogue.Titles.InGenre(genre), page),
            ["Artist", var artist] => List(Catalogue.Titles.ByAuthor(artist), page),
            ["Search", "Comic"] => List(Catalogue.Titles.Named(r["keyword"]), page),
            ["Comic", var slug] => Detail(Catalogue.Find(slug)),
            ["Comic", var slug, var issue] => Issue(Catalogue.Find(slug), Num(issue, "Issue-")),
            _ => null
        };
    }

    // Addresses in its pages are site-relative.
    private static string Url(Title t) => $"/Comic/{t.Slug}";

    private string List(IEnumerable<Title> titles, int page) => Doc("Comic list", $"""
        <div class="item-list">
        {Each(titles.PageOf(page), t => $"""
        <div class="section group list"><div class="col cover"><a href="{Url(t)}"><img src="/img/{t.Slug}/cover.png" alt="{Escape(t.Name)}"></a></div>
        <div class="col info"><p><a href="{Url(t)}">{Escape(t.Name)}</a></p><p>{Escape(t.Description)}</p></div></div>
        """)}
        </div>
        """);

    private string Detail(Title t) => t == null ? null : Doc(t.Name, $"""
        <div class="content space-top">
        <div class="section group">
        <div class="col cover"><img src="/img/{t.Slug}/cover.png" alt="{Escape(t.Name)}"></div>
        <div class="col info"><h3>{Escape(t.Name)}</h3>
        <p><span>Genres:</span> {Each(t.Genres, g => $"<a href=\"/Genre/{g.Replace(' ', '-')}\">{Escape(g)}</a>", ", ")}</p>
        <p><span>Artist:</span> {Each(t.Authors, a => $"<a href=\"/Artist/{Catalogue.Slug(a)}\">{Escape(a)}</a>", ", ")}</p>
        <p><span>Status:</span> {(t.Completed ? "Completed" : "Ongoing")}</p>
        <p><span>Views:</span> {Grouped(t.Views)}</p>
        </div>
        </div>
        <div class="section group"><p>{Escape(t.Description)}</p></div>
        </div>
        <div class="content space-top">
        <div class="section group"><ul class="list">
        {Each(NewestFirst(t), n => $"<li><a href=\"{Url(t)}/Issue-{n}\">Issue #{n}</a><span>{t.Added}</span></li>")}
        </ul></div>
        </div>
        """);

    private string Issue(Title t, int n) => t == null || !t.HasChapter(n) ? null : Doc($"{t.Name} Issue #{n}", $"""
        <div id="divImage"></div>
        <script type="text/javascript">
        var lstImages = new Array();
        {Each(Pages(t, n), p => $"lstImages.push(\"{Image(t, n, p)}\");")}
        </script>
        """);
}

internal sealed class NetTruyenSite(Catalogue catalogue) : Site(catalogue, "http://www.nettruyen.com")
{
    public override string Render(SiteRequest r)
    {
        var page = r.Int("page", 1);
        return r.Path switch
        {
            [] => List(Catalogue.Titles, page),
            ["hot"] => List(Catalogue.Titles.Where(t => t.Hot), page),
            ["truyen-full"] => List(Catalogue.Titles.WithStatus(true), page),
            ["tim-truyen"] => List(Search(r, Catalogue.Titles), page),
            ["tim-truyen", var genre] => List(Search(r, Catalogue.Titles.InGenre(genre)), page),
            ["tim-truyen-nang-cao"] => List(Advanced(r), page),
            ["truyen-tranh", var slug] => Detail(Catalogue.Find(slug)),
            ["truyen-tranh", var slug, var ch] => Chapter(Catalogue.Find(slug), Num(ch, "chap-")),
            _ => null
        };
    }

    /// <summary>Site sort codes: 0 latest chapter, 15 new, 10-13/20/25 views, 30 chapter count, 5 ABC.</summary>
    private static string SortCode(int code) => code switch
    {
        15 => "newest",
        10 or 11 or 12 or 13 or 20 or 25 => "views",
        30 => "chapters",
        5 => "name",
        _ => "latest"
    };

    /// <summary>tim-truyen?keyword=&amp;tac-gia=&amp;status=1|2|-1&amp;sort=N</summary>
    private static IEnumerable<Title> Search(SiteRequest r, IEnumerable<Title> titles)
    {
        titles = titles.Named(r["keyword"]);
        if (r["tac-gia"] != "")
        {
            titles = titles.ByAuthor(r["tac-gia"]);
        }
        return titles.WithStatus(Catalogue.State(r["status"])).OrderedBy(SortCode(r.Int("sort", 0)));
    }

    /// <summary>tim-truyen-nang-cao?genres=1,3&amp;notgenres=2&amp;gender=-1&amp;status=-1&amp;minchapter=0&amp;sort=0</summary>
    private IEnumerable<Title> Advanced(SiteRequest r)
    {
        IEnumerable<Title> titles = Catalogue.Titles;
        foreach (var id in Ids(r["genres"]))
        {
            titles = titles.InGenre(Catalogue.Genres.FirstOrDefault(g => g.Nettruyen == id)?.Name);
        }
        foreach (var id in Ids(r["notgenres"]))
        {
            titles = titles.NotInGenre(Catalogue.Genres.FirstOrDefault(g => g.Nettruyen == id)?.Name);
        }
        var minChapter = r.Int("minchapter", 0);
        return titles.Where(t => t.Chapters.Length >= minChapter)
            .WithStatus(Catalogue.State(r["status"])).OrderedBy(SortCode(r.Int("sort", 0)));
    }

    private static IEnumerable<int> Ids(string list) =>
        list.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x, out var id) ? id : -1);

    private string Url(Title t) => $"{Origin}/truyen-tranh/{t.Slug}";
    private string ChapterUrl(Title t, int n) => $"{Url(t)}/chap-{n}";
    private string GenreUrl(string genre) => $"{Origin}/tim-truyen/{Catalogue.Slug(genre)}";
    private static string Status(Title t) => t.Completed ? "Hoàn thành" : "Đang tiến hành";

    /// <summary>The site header, with the genre menu, is on every page.</summary>
    private string Page(string title, string body) => Doc(title, $"""
        <header class="header"><div class="container"><ul class="nav main-menu"><li class="dropdown"><a class="dropdown-toggle" href="{Origin}/tim-truyen">Thể loại</a>
        <ul class="dropdown-menu megamenu"><li><div class="clearfix"><div class="col-sm-3"><ul class="nav">
        {Each(Catalogue.Genres, g => $"<li><a href=\"{GenreUrl(g.Name)}\" title=\"{Escape(g.Name)}\" data-title=\"Truyện thể loại {Escape(g.Name)}\">{Escape(g.Name)}</a></li>")}
        </ul></div></div></li></ul></li></ul></div></header>
        {body}
        """);

    private string List(IEnumerable<Title> titles, int page) => Page("Truyện tranh", $"""
        <div class="items"><div class="row">
        {Each(titles.PageOf(page), t => $"""
        <div class="item"><figure class="clearfix"><div class="image"><a href="{Url(t)}" title="{Escape(t.Name)}"><img data-original="{Cover(t)}" alt="{Escape(t.Name)}"></a>{(t.Hot ? "<span class=\"icon icon-hot\"></span>" : "")}</div>
        <figcaption><h3><a class="jtip" href="{Url(t)}">{Escape(t.Name)}</a></h3><ul><li class="chapter"><a href="{ChapterUrl(t, t.Chapters.Length)}">Chapter {t.Chapters.Length}</a></li></ul></figcaption></figure>
        <div class="box_tootip"><div class="box_li"><div class="title">{Escape(t.Name)}</div><div class="clearfix"><div class="box_img"><a href="{Url(t)}"><img data-original="{Cover(t)}" alt="{Escape(t.Name)}"></a></div>
        <div class="message_main"><p><label>Thể loại:</label>{Escape(string.Join(", ", t.Genres))}</p><p><label>Tình trạng:</label>{Status(t)}</p><p><label>Lượt xem:</label>{Grouped(t.Views, '.')}</p></div></div>
        <div class="box_text">{Escape(t.Description)}</div></div></div></div>
        """)}
        </div></div>
        """);

    private string Detail(Title t) => t == null ? null : Page(t.Name, $"""
        <article id="item-detail">
        <h1 class="title-detail">{Escape(t.Name)}</h1>
        <div class="detail-info"><div class="row">
        <div class="col-xs-4 col-image"><img src="{Cover(t)}" alt="{Escape(t.Name)}"></div>
        <div class="col-xs-8 col-info"><ul class="list-info">
        <li class="author row"><p class="name col-xs-4">Tác giả</p><p class="col-xs-8">{Each(t.Authors, a => $"<a href=\"{Origin}/tim-truyen?tac-gia={Catalogue.Slug(a)}\">{Escape(a)}</a>", " - ")}</p></li>
        <li class="status row"><p class="name col-xs-4">Tình trạng</p><p class="col-xs-8">{Status(t)}</p></li>
        <li class="kind row"><p class="name col-xs-4">Thể loại</p><p class="col-xs-8">{Each(t.Genres, g => $"<a href=\"{GenreUrl(g)}\">{Escape(g)}</a>", " - ")}</p></li>
        <li class="row"><p class="name col-xs-4">Lượt xem</p><p class="col-xs-8">{Grouped(t.Views, '.')}</p></li>
        </ul></div>
        </div></div>
        <div class="detail-content"><h3 class="list-title">Nội dung</h3><p>{Escape(t.Description)}</p></div>
        <div class="list-chapter" id="nt_listchapter"><h2 class="list-title">Danh sách chương</h2><nav><ul>
        <li class="row heading"><div class="col-xs-5 no-wrap">Số chương</div><div class="col-xs-4 no-wrap text-center">Cập nhật</div></li>
        {Each(NewestFirst(t), n => $"<li class=\"row\"><div class=\"col-xs-5 chapter\"><a href=\"{ChapterUrl(t, n)}\">Chapter {n}</a></div><div class=\"col-xs-4 text-center no-wrap small\">{t.Added}</div></li>")}
        </ul></nav></div>
        </article>
        """);

    private string Chapter(Title t, int n) => t == null || !t.HasChapter(n) ? null : Page($"{t.Name} Chapter {n}", $"""
        <div class="reading-detail box_doc">
        {Each(Pages(t, n), p => $"<div id=\"page_{p}\" class=\"page-chapter\"><img alt=\"{Escape(t.Name)} Chapter {n} trang {p}\" src=\"{Image(t, n, p)}\"></div>")}
        </div>
        """);
}

internal sealed class TruyenVNSite(Catalogue catalogue) : Site(catalogue, "https://truyenvn.com")
{
    public override string Render(SiteRequest r)
    {
        if (r.Path is ["truyen-tranh", var slug])
        {
            return Detail(Catalogue.Find(slug));
        }
        if (r.Path is ["truyen-tranh", var s, var ch])
        {
            return Chapter(Catalogue.Find(s), Num(ch, "chuong-"));
        }
        // List addresses may end in "/page/N" before the query.
        var page = r.Path is [.., "page", var p] ? Num(p) : 1;
        var path = r.Path is [.., "page", _] ? r.Path[..^2] : r.Path;
        return path switch
        {
            [] => List(r.Query.ContainsKey("s") ? Catalogue.Titles.Named(r["s"]) : Catalogue.Titles, page),
            ["danh-sach-truyen"] => List(Catalogue.Titles.OrderedBy(Sort(r["m_orderby"])), page),
            ["truyen-hoan-thanh"] => List(Catalogue.Titles.WithStatus(true), page),
            ["the-loai", var genre] => List(Catalogue.Titles.InGenre(genre), page),
            ["tac-gia", var author] => List(Catalogue.Titles.ByAuthor(author), page),
            _ => null
        };
    }

    private string Url(Title t) => $"{Origin}/truyen-tranh/{t.Slug}";
    private string ChapterUrl(Title t, int n) => $"{Url(t)}/chuong-{n}";
    private string GenreUrl(string genre) => $"{Origin}/the-loai/{Catalogue.Slug(genre)}";

    private string List(IEnumerable<Title> titles, int page) => page < 1 ? null : Doc("Danh sách truyện", $"""
        <div class="page-content-listing"><div class="row">
        {Each(titles.PageOf(page), t => $"""
        <div class="page-listing-item"><div class="page-item-detail"><div class="item-thumb"><a href="{Url(t)}" title="{Escape(t.Name)}"><img data-src="{Cover(t)}" alt="{Escape(t.Name)}"></a>{(t.Hot ? "<span class=\"hot\">HOT</span>" : "")}</div>
        <div class="item-summary"><div class="post-title"><h3><a href="{Url(t)}">{Escape(t.Name)}</a></h3></div><div class="list-chapter"><span class="chapter"><a href="{ChapterUrl(t, t.Chapters.Length)}">Chương {t.Chapters.Length}</a></span></div></div></div></div>
        """)}
        </div></div>
        <div class="sidebar"><h4>Thể loại</h4><ul class="genres">
        {Each(Catalogue.Genres, g => $"<li><a href=\"{GenreUrl(g.Name)}\">{Escape(g.Name)}</a></li>")}
        </ul></div>
        """);

    private string Detail(Title t) => t == null ? null : Doc(t.Name, $"""
        <div class="post-title"><h1>{Escape(t.Name)}</h1></div>
        <div class="summary_image"><a href="{Url(t)}"><img data-src="{Cover(t)}" alt="{Escape(t.Name)}"></a></div>
        <div class="summary_content">
        <div class="post-content_item"><div class="summary-heading"><h5>Tác giả</h5></div><div class="summary-content"><div class="author-content">{Each(t.Authors, a => $"<a href=\"{Origin}/tac-gia/{Catalogue.Slug(a)}\">{Escape(a)}</a>", ", ")}</div></div></div>
        <div class="post-content_item"><div class="summary-heading"><h5>Thể loại</h5></div><div class="summary-content"><div class="genres-content">{Each(t.Genres, g => $"<a href=\"{GenreUrl(g)}\">{Escape(g)}</a>", ", ")}</div></div></div>
        <div class="post-status"><div class="post-content_item"><div class="summary-heading"><h5>Trạng thái</h5></div><div class="summary-content">{(t.Completed ? "Hoàn thành" : "Đang tiến hành")}</div></div></div>
        <div class="post-views">{Grouped(t.Views, '.')} lượt xem</div>
        </div>
        <div class="description-summary"><div class="summary__content"><p>{Escape(t.Description)}</p></div></div>
        <ul class="main version-chap">
        {Each(NewestFirst(t), n => $"<li class=\"wp-manga-chapter\"><a href=\"{ChapterUrl(t, n)}\">Chương {n}</a><span class=\"chapter-release-date\">{t.Added}</span></li>")}
        </ul>
        """);

    private string Chapter(Title t, int n) => t == null || !t.HasChapter(n) ? null : Doc($"{t.Name} Chương {n}", $"""
        <div class="reading-content">
        {Each(Pages(t, n), p => $"<div class=\"page-break\"><img id=\"image-{p - 1}\" data-src=\"\n {Image(t, n, p)} \" class=\"wp-manga-chapter-img\"></div>")}
        </div>
        """);
}

internal sealed class MangaReaderSite(Catalogue catalogue) : Site(catalogue, "https://www.mangareader.net")
{
    /// <summary>The site's list offsets step by 30 a page; offset / 30 is the stand-in's page.</summary>
    private const int Step = 30;

    public override string Render(SiteRequest r) => r.Path switch
    {
        ["popular"] => List(null, 0),
        ["popular", var x] => Num(x) >= 0 ? List(null, Num(x)) : List(x, 0),
        ["popular", var genre, var offset] => List(genre, Num(offset)),
        ["search"] => Search(r),
        [var slug] => Detail(Catalogue.Find(slug)),
        [var slug, var ch] => ChapterPage(Catalogue.Find(slug), Num(ch), 1),
        [var slug, var ch, var p] => ChapterPage(Catalogue.Find(slug), Num(ch), Num(p)),
        _ => null
    };

    // Addresses in its pages are site-relative; images protocol-relative.
    private static string Url(Title t) => $"/{t.Slug}";
    private string Thumb(Title t) => Cover(t)[Origin.IndexOf("//", StringComparison.Ordinal)..];

    /// <summary>/popular[/genre][/offset], most viewed first, with the genre list.</summary>
    private string List(string genre, int offset)
    {
        if (offset < 0)
        {
            return null;
        }
        var titles = (genre == null ? Catalogue.Titles : Catalogue.Titles.InGenre(genre)).OrderedBy("views");
        return Doc("Popular", $"""
            <div id="ares">
            {Each(titles.PageOf(offset / Step + 1), t => $"<div class=\"d39\"><div class=\"d40\"><a href=\"{Url(t)}\">{Escape(t.Name)}</a></div><div class=\"d41\" data-src=\"{Thumb(t)}\"></div><div class=\"d42\">{Escape(string.Join(", ", t.Genres))}</div></div>")}
            </div>
            <ul class="d50">
            {Each(Catalogue.Genres, g => $"<li><a href=\"/popular/{Catalogue.Slug(g.Name)}\">{Escape(g.Name)}</a></li>")}
            </ul>
            """);
    }

    /// <summary>
    /// search/?nsearch=key or ?w=key&amp;rd=..&amp;status=0|1|2&amp;order=0|1|2&amp;genre=0102..&amp;p=offset;
    /// genre has one digit a genre in the site's genre order: 1 must have it, 2 must not.
    /// </summary>
    private string Search(SiteRequest r)
    {
        var titles = Catalogue.Titles.Named(r.Query.ContainsKey("w") ? r["w"] : r["nsearch"]).WithStatus(Catalogue.State(r["status"]));
        var digits = r["genre"];
        for (var i = 0; i < digits.Length; i++)
        {
            var genre = Catalogue.Genres.FirstOrDefault(g => g.Reader == i)?.Name;
            titles = digits[i] == '1' ? titles.InGenre(genre) : digits[i] == '2' ? titles.NotInGenre(genre) : titles;
        }
        var offset = r.Int("p", 0);
        return offset < 0 ? null : Doc("Search", $"""
            <div class="d52">
            {Each(titles.OrderedBy(Sort(r["order"])).PageOf(offset / Step + 1), t => $"<div class=\"d54\"><div class=\"d56\" data-src=\"{Thumb(t)}\"></div><div class=\"d57\"><a href=\"{Url(t)}\">{Escape(t.Name)}</a></div><div class=\"d58\">{t.Chapters.Length} chapters</div></div>")}
            </div>
            """);
    }

    /// <summary>Its chapter table lists the oldest chapter first.</summary>
    private string Detail(Title t) => t == null ? null : Doc(t.Name, $"""
        <div class="d37"><div class="d38"><img src="{Cover(t)}" alt="{Escape(t.Name)}"></div>
        <table class="d41">
        <tr><td>Name :</td><td><span class="name">{Escape(t.Name)}</span></td></tr>
        <tr><td>Year of Release :</td><td>{t.Added[..4]}</td></tr>
        <tr><td>Status :</td><td>{(t.Completed ? "Completed" : "Ongoing")}</td></tr>
        <tr><td>Author :</td><td>{Escape(string.Join(", ", t.Authors))}</td></tr>
        <tr><td>Genre :</td><td>{Each(t.Genres, g => $"<a href=\"/popular/{Catalogue.Slug(g)}\">{Escape(g)}</a>", " ")}</td></tr>
        </table></div>
        <div class="d46"><p>{Escape(t.Description)}</p></div>
        <table class="d48">
        <tr><th>Chapter Name</th><th>Date Added</th></tr>
        {Each(Enumerable.Range(1, t.Chapters.Length), n => $"<tr><td><a href=\"{Url(t)}/{n}\">Chapter {n}</a></td><td>{t.Added}</td></tr>")}
        </table>
        """);

    /// <summary>One image a page: the page menu, the image "ci", and the chapter's list in "mj".</summary>
    private string ChapterPage(Title t, int n, int page)
    {
        if (t == null || !t.HasChapter(n) || page < 1 || page > t.Chapters[n - 1])
        {
            return null;
        }
        var mj = new
        {
            mn = t.Name, cn = n.ToString(Inv), mi = t.Slug, pg = page, su = Url(t), pl = $"{Url(t)}/{n}", nl = $"{Url(t)}/{n}/{page + 1}",
            im = Pages(t, n).Select(p => new { c = p == page, p, w = "40", h = "60", u = Image(t, n, p)[Origin.IndexOf("//", StringComparison.Ordinal)..] }),
            sa = false
        };
        return Doc($"{t.Name} {n} - Page {page}", $"""
            <h1>{Escape(t.Name)} {n}</h1>
            <select id="pageMenu" name="pageMenu">{Each(Pages(t, n), p => $"<option value=\"{Url(t)}/{n}/{p}\"{(p == page ? " selected=\"selected\"" : "")}>{p}</option>", "")}</select> of {t.Chapters[n - 1]}
            <div id="imgholder"><a href="{Url(t)}/{n}/{page + 1}"><img id="ci" width="40" height="60" src="{mj.im.First(i => i.c).u}" alt="{Escape(t.Name)} {n} - Page {page}"></a></div>
            <script>document["mj"] = {JsonSerializer.Serialize(mj)}</script>
            """);
    }
}
