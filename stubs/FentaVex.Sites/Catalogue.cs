// Stand-in for the manga sites the Core adapters read, not the real sites: the one catalogue
// every stand-in site serves (catalogue.json beside the program), and the filters, orders and
// paging its pages apply.
using System.Text.Json;
using System.Text.RegularExpressions;

namespace FentaVex.Sites;

public sealed class Title
{
    public string Name { get; set; }
    public string[] Authors { get; set; } = [];
    public string[] Genres { get; set; } = [];
    public string Status { get; set; }
    public int Views { get; set; }
    public bool Hot { get; set; }
    public string Added { get; set; }
    public string Description { get; set; }

    /// <summary>Page count of each chapter, first chapter first.</summary>
    public int[] Chapters { get; set; } = [];

    public string Slug => Catalogue.Slug(Name);
    public bool Completed => string.Equals(Status, "completed", StringComparison.OrdinalIgnoreCase);
    public bool HasChapter(int n) => n >= 1 && n <= Chapters.Length;
}

/// <summary>A genre and the numbers that sites addressing genres by number give it.</summary>
public sealed class GenreCode
{
    public string Name { get; set; }
    public int Nato { get; set; }
    public int Nettruyen { get; set; }
    public int Reader { get; set; }
}

public sealed class Catalogue
{
    public const int PageSize = 5;

    public List<GenreCode> Genres { get; set; } = [];
    public List<Title> Titles { get; set; } = [];

    public static Catalogue Load(string path = null)
    {
        path ??= Path.Combine(Path.GetDirectoryName(typeof(Catalogue).Assembly.Location)!, "catalogue.json");
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        return JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(path), options);
    }

    public Title Find(string slug) => Titles.FirstOrDefault(t => t.Slug == slug);

    /// <summary>"Slice of Life" gives "slice-of-life".</summary>
    public static string Slug(string text) => Regex.Replace(text.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');

    /// <summary>Names match ignoring case, spaces and punctuation: "Sci fi", "Sci-Fi", "sci-fi".</summary>
    public static bool SameName(string a, string b) => Letters(a) == Letters(b);

    private static string Letters(string s) => new((s ?? "").Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());

    /// <summary>"completed"/"2" is true, "ongoing"/"1" false, anything else (all, -1, 0) no filter.</summary>
    public static bool? State(string text) => text?.ToLowerInvariant() switch
    {
        "completed" or "complete" or "2" => true,
        "ongoing" or "1" => false,
        _ => null
    };
}

public static class TitleQuery
{
    /// <summary>latest (catalogue order), newest (added), views, name, chapters (count).</summary>
    public static IEnumerable<Title> OrderedBy(this IEnumerable<Title> titles, string order) => order switch
    {
        "newest" => titles.OrderByDescending(t => t.Added, StringComparer.Ordinal),
        "views" => titles.OrderByDescending(t => t.Views),
        "name" => titles.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase),
        "chapters" => titles.OrderByDescending(t => t.Chapters.Length),
        _ => titles
    };

    /// <summary>Titles whose name holds the key, ignoring case; an empty key keeps all.</summary>
    public static IEnumerable<Title> Named(this IEnumerable<Title> titles, string key) =>
        string.IsNullOrWhiteSpace(key) ? titles : titles.Where(t => t.Name.Contains(key.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>A genre no title has (or none at all) gives no titles.</summary>
    public static IEnumerable<Title> InGenre(this IEnumerable<Title> titles, string genre) =>
        titles.Where(t => genre != null && t.Genres.Any(g => Catalogue.SameName(g, genre)));

    public static IEnumerable<Title> NotInGenre(this IEnumerable<Title> titles, string genre) =>
        titles.Where(t => genre == null || !t.Genres.Any(g => Catalogue.SameName(g, genre)));

    public static IEnumerable<Title> ByAuthor(this IEnumerable<Title> titles, string authorSlug) =>
        titles.Where(t => t.Authors.Any(a => Catalogue.Slug(a) == authorSlug));

    public static IEnumerable<Title> WithStatus(this IEnumerable<Title> titles, bool? completed) =>
        completed == null ? titles : titles.Where(t => t.Completed == completed);

    /// <summary>Page 1 is the first PageSize titles; a page past the end has none.</summary>
    public static List<Title> PageOf(this IEnumerable<Title> titles, int page) =>
        titles.Skip((Math.Max(page, 1) - 1) * Catalogue.PageSize).Take(Catalogue.PageSize).ToList();
}
