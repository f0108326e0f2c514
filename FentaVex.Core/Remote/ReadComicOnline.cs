/*
 * Scrapes one comic website into the app's Manga, Genre, Chapter and image-URL models by loading
 * pages as HTML documents and querying them with XPath. Listing and search build a URL and pass it
 * to CrawlMangasInPage, which turns each listed section into a Manga carrying only URL, name and
 * thumbnail. GetMangaAsync loads a detail page to fill in the rest, including the ordered chapter
 * list. GetListImageUrlAsync reads a chapter page's image addresses from script text rather than
 * from markup. Relative links are made absolute through GetFullUrl, which prepends the BaseUrl of
 * the Website property.
 */
using HtmlAgilityPack;
using FentaVex.Core.Common;
using FentaVex.Core.Entities;
using FentaVex.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Net;

namespace FentaVex.Core.Remote
{

    /// <summary>
    /// Each call fetches fresh pages; nothing is cached between calls.
    /// </summary>
    public class ReadComicOnline : RemoteWebsiteBase
    {

        public override Task<IList<Manga>> GetListMangaAtPageAsync(string baseUrl, int pageIndex, CancellationToken cancellationToken = default)
        {
            var url = baseUrl;
            // Page 1 and lower keep the bare list URL, so the first page is requested without a
            // page parameter.
            if (pageIndex > 1)
            {
                // The separator depends on an existing query: base ".../Search?x=1" with page 3
                // gives ".../Search?x=1&page=3", while ".../ComicList" gives
                // ".../ComicList?page=3".
                if (url.Contains("?"))
                {
                    url = string.Format("{0}&page={1}", baseUrl, pageIndex);
                }
                else
                {
                    url = string.Format("{0}?page={1}", baseUrl, pageIndex);
                }
            }

            return CrawlMangasInPage(url, cancellationToken);
        }

        public override Task<IList<Manga>> Search(string key, CancellationToken cancellationToken = default)
        {
            // Inner spaces become "+" for the query string, so "bat man" becomes
            // "keyword=bat+man". Other reserved characters are escaped.
            key = WebUtility.UrlEncode(key.Trim());
            var url = $"https://readcomiconline.li/Search/Comic?keyword={key}";
            return CrawlMangasInPage(url, cancellationToken);
        }

        public override async Task<IList<Genre>> GetListGenreAsync()
        {
            // The genre list is fixed here rather than fetched, so the method awaits nothing.
            // Names are kept as the site shows them, including the HTML entity in "Movies &amp;
            // TV".
            var genres = new List<Genre>()
            {
                new Genre("/Genre/Action", "Action"),
                new Genre("/Genre/Adventure", "Adventure"),
                new Genre("/Genre/Anthology", "Anthology"),
                new Genre("/Genre/Anthropomorphic", "Anthropomorphic"),
                new Genre("/Genre/Biography", "Biography"),
                new Genre("/Genre/Children", "Children"),
                new Genre("/Genre/Comedy", "Comedy"),
                new Genre("/Genre/Crime", "Crime"),
                new Genre("/Genre/Drama", "Drama"),
                new Genre("/Genre/Family", "Family"),
                new Genre("/Genre/Fantasy", "Fantasy"),
                new Genre("/Genre/Fighting", "Fighting"),
                new Genre("/Genre/Graphic-Novels", "Graphic Novels"),
                new Genre("/Genre/Historical", "Historical"),
                new Genre("/Genre/Horror", "Horror"),
                new Genre("/Genre/Leading-Ladies", "Leading Ladies"),
                new Genre("/Genre/LGBTQ", "LGBTQ"),
                new Genre("/Genre/Literature", "Literature"),
                new Genre("/Genre/Manga", "Manga"),
                new Genre("/Genre/Martial-Arts", "Martial Arts"),
                new Genre("/Genre/Mature", "Mature"),
                new Genre("/Genre/Military", "Military"),
                new Genre("/Genre/Movies-TV", "Movies &amp; TV"),
                new Genre("/Genre/Music", "Music"),
                new Genre("/Genre/Mystery", "Mystery"),
                new Genre("/Genre/Mythology", "Mythology"),
                new Genre("/Genre/Personal", "Personal"),
                new Genre("/Genre/Political", "Political"),
                new Genre("/Genre/Post-Apocalyptic", "Post-Apocalyptic"),
                new Genre("/Genre/Psychological", "Psychological"),
                new Genre("/Genre/Pulp", "Pulp"),
                new Genre("/Genre/Religious", "Religious"),
                new Genre("/Genre/Robots", "Robots"),
                new Genre("/Genre/Romance", "Romance"),
                new Genre("/Genre/School-Life", "School Life"),
                new Genre("/Genre/Sci-Fi", "Sci-Fi"),
                new Genre("/Genre/Slice-of-Life", "Slice of Life"),
                new Genre("/Genre/Sport", "Sport"),
                new Genre("/Genre/Spy", "Spy"),
                new Genre("/Genre/Superhero", "Superhero"),
                new Genre("/Genre/Supernatural", "Supernatural"),
                new Genre("/Genre/Suspense", "Suspense"),
                new Genre("/Genre/Thriller", "Thriller"),
                new Genre("/Genre/Vampires", "Vampires"),
                new Genre("/Genre/Video-Games", "Video Games"),
                new Genre("/Genre/War", "War"),
                new Genre("/Genre/Western", "Western"),
                new Genre("/Genre/Zombies", "Zombies"),
            };

            // Each root-relative path gets the site's BaseUrl prepended, so "/Genre/Action"
            // becomes the base address followed by that path.
            foreach (var item in genres)
            {
                item.Url = GetFullUrl(item.Url);
            }

            return genres;
        }

        public override async Task<Manga> GetMangaAsync(string url, CancellationToken cancellationToken = default)
        {
            var document = await LoadDocumentFormWebAsync(url, cancellationToken);
            var manga = new Manga()
            {
                Url = url
            };

            // The detail page must have at least two matching blocks: the first holds title, cover
            // and info lines, the second holds the chapter list.
            var infoNodes = document.DocumentNode.SelectNodes("//div[@class='content space-top']");
            var infoNode = infoNodes[0];
            var chapterContainerNode = infoNodes[1];

            manga.Name = infoNode.SelectSingleNode(".//h3").InnerText;
            manga.Thumbnail = GetFullUrl(infoNode.SelectSingleNode(".//div[contains(@class, 'cover')]//img").Attributes["src"].Value);

            // Each info paragraph is found by the label text it contains, so the order of lines on
            // the page does not matter.
            var infoNodeList = infoNode.SelectNodes(".//div[contains(@class, 'info')]//p");

            var authorContainerNode = infoNodeList.FirstOrDefault(x => x.InnerText.Contains("Artist:"))?.Descendants("a");
            var authors = authorContainerNode?.Select(node => new Author() { Name = node.InnerText, Url = GetFullUrl(node.Attributes["href"]?.Value) })?.ToList();
            // Authors are assigned only when at least one artist link is found; otherwise the
            // Manga keeps its default Authors value.
            if (authors?.Count > 0)
            {
                manga.Authors = authors;
            }

            var statusContainerNode = infoNodeList.FirstOrDefault(x => x.InnerText.Contains("Status:"));
            // Anything but a status line containing "Completed", including a missing status line,
            // counts as ongoing.
            manga.Status = statusContainerNode?.InnerText.Contains("Completed") == true ? MangaStatus.Completed : MangaStatus.OnGoing;

            var readCountText = infoNodeList.FirstOrDefault(x => x.InnerText.Contains("Views:"))?.InnerText;
            // The whole paragraph text, label included, goes to ConvertToInt; a missing Views line
            // passes null.
            manga.ReadCount = readCountText.ConvertToInt();

            var genreContainerNode = infoNodeList.FirstOrDefault(x => x.InnerText.Contains("Genres:"))?.Descendants("a");
            // A page without a "Genres:" line gives an empty list.
            manga.Genres = genreContainerNode?.Select(node => new Genre() { Name = node.InnerText, Url = GetFullUrl(node.Attributes["href"].Value) }).ToList() ?? new List<Genre>();

            // The description is the second block marked section inside the info block, chosen by
            // XPath position.
            var descriptionNode = infoNode.SelectSingleNode(".//div[contains(@class, 'section')][2]");
            manga.Description = descriptionNode?.InnerText.Trim().Decode();

            // Chapter links are reversed so the last link in the list comes first; a page without
            // the list gives an empty chapter list.
            List<Chapter> chapters = chapterContainerNode.SelectSingleNode(".//ul[contains(@class, 'list')]")?
                .Descendants("a")
                .Select(node => new Chapter() { Url = GetFullUrl(node.Attributes["href"].Value), Name = node.InnerText })
                .Reverse()
                .ToList() ?? new List<Chapter>();

            // Indexes are 1-based in the reversed order: with links A, B, C on the page, C gets 1
            // and A gets 3.
            for (int i = 0; i < chapters.Count(); i++)
            {
                chapters[i].Index = i + 1;
            }

            manga.Chapters = chapters;
            manga.ChapterCount = manga.Chapters.Count;
            manga.Website = Website.Name;

            return manga;
        }

        public override async Task<IList<string>> GetListImageUrlAsync(string url, CancellationToken token = default)
        {
            var document = await LoadDocumentFormWebAsync(url, token);
            var docText = document.DocumentNode.OuterHtml;

            // Image addresses sit in script calls like lstImages.push("..."); the lazy group stops
            // at the first closing quote, bracket and semicolon, giving one capture per call.
            string pattern = "lstImages.push\\(\"(.+?)\"\\);";

            var imageSrcMatches = Regex.Matches(docText, pattern);
            var imageSrcs = new List<string>();
            // URLs keep their page order and are returned as written, without GetFullUrl; a page
            // with no such calls gives an empty list.
            foreach (Match imageSrc in imageSrcMatches)
            {
                var srcUrl = imageSrc.Groups[1].Value;
                imageSrcs.Add(srcUrl);
            }

            return imageSrcs;
        }

        private async Task<IList<Manga>> CrawlMangasInPage(string url, CancellationToken cancellationToken)
        {
            var htmlDocument = await LoadDocumentFormWebAsync(url, cancellationToken);

            // SelectNodes returns null when nothing matches, which the check below turns into an
            // empty list.
            HtmlNodeCollection nodes = htmlDocument.DocumentNode.SelectSingleNode("//div[contains(@class,'item-list')]")
                .SelectNodes(".//div[contains(@class,'section')]");

            if (nodes == null || nodes.Count == 0)
            {
                return new List<Manga>();
            }

            var lstManga = new List<Manga>();

            foreach (var node in nodes)
            {
                var manga = CrawlMangaInNodeOfListMangaPage(node);
                lstManga.Add(manga);
            }

            return lstManga.ToList();
        }

        private Manga CrawlMangaInNodeOfListMangaPage(HtmlNode mangaNode)
        {
            var manga = new Manga();
            // A null node maps to null rather than to an empty Manga.
            if (mangaNode == null)
            {
                return null;
            }

            // Url comes from the cover link's href, while name and thumbnail come from the alt and
            // src attributes of the image inside that link.
            manga.Url = GetFullUrl(mangaNode.SelectSingleNode(".//div[contains(@class,'cover')]//a").Attributes["href"].Value);
            manga.Name = mangaNode.SelectSingleNode(".//div[contains(@class,'cover')]//a//img")?.Attributes["alt"].Value;
            manga.Thumbnail = GetFullUrl(mangaNode.SelectSingleNode(".//div[contains(@class,'cover')]//a//img")?.Attributes["src"].Value);
            manga.Website = Website.Name;

            return manga;
        }

        /// <summary>
        /// BaseUrl is what GetFullUrl prepends to root-relative paths; the list addresses are
        /// already full URLs, so they need no base.
        /// </summary>
        public override Website Website { get; } = new Website()
        {
            Name = "ReadComicOnline",
            DisplayName = "Read Comic Online",
            BaseUrl = "https://readcomiconline.li",
            MangaListUrl = "https://readcomiconline.li/ComicList/LatestUpdate",
            OtherMangaLists = new List<WebsiteUrl>()
            {
                new WebsiteUrl("Popular", "https://readcomiconline.li/ComicList/MostPopular"),
                new WebsiteUrl("Newest", "https://readcomiconline.li/ComicList/Newest"),
                new WebsiteUrl("A-Z", "https://readcomiconline.li/ComicList"),
                new WebsiteUrl("Completed", "https://readcomiconline.li/Status/Completed"),
            },
            Language = "en"
        };

    }
}
