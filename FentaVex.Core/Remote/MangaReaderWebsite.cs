/*
 * Scrapes manga listings, details, chapter lists and page images from the MangaReader site into
 * the shared Manga, Genre and Chapter entities. Each public method loads a page through
 * LoadDocumentFormWebAsync and reads it with XPath on fixed class names. Listing and search pages
 * are both parsed by CrawlMangasInPage. It picks the item container by the isSearch flag and hands
 * each node to CrawlMangaInNodeOfListMangaPage. Chapter images come either from a script object
 * embedded in the chapter page, deserialized into Rootobject, or one page at a time by page
 * number.
 */
using FentaVex.Core.Common;
using FentaVex.Core.Entities;
using FentaVex.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;
using HtmlAgilityPack;
using FentaVex.Core.Remote;

namespace FentaVex.Core.Remote
{
    [Obsolete]
    public class MangaReaderWebsite : RemoteWebsiteBase
    {
        /// <summary>
        /// Site descriptor for this source. MangaListUrl is also the page genres are scraped from,
        /// and Name is stamped on the Website field of each Manga built here.
        /// </summary>
        public override Website Website { get; } = new Website
        {
            Name = "MangaReader",
            DisplayName = "Manga Reader",
            BaseUrl = "https://www.mangareader.net",
            MangaListUrl = "https://www.mangareader.net/popular",
            IsSinglePage = false,
            Language = "en"
        };
        /// <summary>
        /// Shape of the object embedded in chapter pages; GetListImageUrlAsync reads only im and
        /// the u of each entry.
        /// </summary>
        public class Rootobject
        {
            public string mn { get; set; }
            public string cn { get; set; }
            public string mi { get; set; }
            public int pg { get; set; }
            public string su { get; set; }
            public string pl { get; set; }
            public string nl { get; set; }
            public Im[] im { get; set; }
            public bool sa { get; set; }
        }

        public class Im
        {
            public bool c { get; set; }
            public int p { get; set; }
            public string w { get; set; }
            public string h { get; set; }
            public string u { get; set; }
        }
        /// <summary>
        /// Both kinds of listing page by an item offset of 30 per page, counted from zero. For
        /// pageIndex 3 the offset is (3 - 1) * 30 = 60, so a search URL gets "&amp;p=60" appended
        /// and any other URL gets "/60". A non-search page 1 keeps baseUrl unchanged, while a
        /// search page 1 still gets "&amp;p=0".
        /// </summary>
        public override Task<IList<Manga>> GetListMangaAtPageAsync(string baseUrl, int pageIndex, CancellationToken cancellationToken = default(CancellationToken))
        {
            string newBaseUrl = baseUrl;
            // Search results are recognised by their URL, so a URL built by Search keeps the
            // query-string form when paged here.
            bool isSearch = newBaseUrl.Contains("mangareader.net/search");
            if (isSearch)
            {
                newBaseUrl = string.Format("{0}&p={1}", baseUrl, ((pageIndex - 1) * 30));
            }
            else if (pageIndex > 1)
            {
                newBaseUrl = string.Format("{0}/{1}", baseUrl, ((pageIndex - 1) * 30));
            }

            return CrawlMangasInPage(newBaseUrl, cancellationToken, isSearch);
        }

        public override async Task<IList<Manga>> Search(string key, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Spaces become '+' for the query string; other reserved characters are escaped.
            key = WebUtility.UrlEncode(key.Trim());
            // For "one piece" the request ends in "nsearch=one+piece&msearch=". Passing true makes
            // the crawler look for search-result containers instead of listing containers.
            var baseUrl = "https://www.mangareader.net/search/?nsearch=" + key + "&msearch=";
            return await CrawlMangasInPage(baseUrl, cancellationToken, true);
        }

        /// <summary>
        /// Genres are the anchors of the 'd50' list on the popular page. Each keeps its text as the
        /// name and its href, made absolute, as the URL.
        /// </summary>
        public override async Task<IList<Genre>> GetListGenreAsync()
        {
            var genres = new List<Genre>();
            var doc = await LoadDocumentFormWebAsync(Website.MangaListUrl);
            HtmlNodeCollection genreUiNodes = doc.DocumentNode.SelectSingleNode("//ul[@class='d50']").SelectNodes(".//a");
            foreach (var genreUiNode in genreUiNodes)
            {
                var genre = new Genre
                {
                    Name = genreUiNode.InnerText,
                    Url = GetFullUrl(genreUiNode.Attributes["href"].Value)
                };
                genres.Add(genre);
            }
            return genres;
        }

        public override async Task<Manga> GetMangaAsync(string url, CancellationToken cancellationToken = default(CancellationToken))
        {
            var doc = await LoadDocumentFormWebAsync(url, cancellationToken);
            var manga = new Manga()
            {
                Url = url
            };
            // The thumbnail stays null when the 'd38' image is absent.
            var img = doc.DocumentNode.SelectSingleNode("//div[@class='d38']/img")?.Attributes["src"].Value;
            manga.Thumbnail = img;
            // The fields below come from rows of the 'd41' table, matched by the label text a row
            // contains. A missing row leaves Name and OtherNames unset, Authors and Genres empty,
            // and Status OnGoing.
            var rows = doc.DocumentNode.SelectSingleNode("//table[@class='d41']").SelectNodes(".//tr");
            var nameNode = rows.FirstOrDefault(x => x.InnerText.Contains("Name :"))?.SelectSingleNode(".//td[2]");
            manga.Name = nameNode?.InnerText.Decode();
            var autorsNode = rows.FirstOrDefault(x => x.InnerText.Contains("Author :"))?.SelectSingleNode(".//td[2]")?.InnerText;
            if (!string.IsNullOrWhiteSpace(autorsNode))
            {
                // An author cell such as "A, B" splits on ", " into two names, and each is passed
                // through Decode again before becoming an Author.
                var authObj = autorsNode.Decode().Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).ToList();
                manga.Authors = authObj.Select(x => new Author() { Name = x.Decode() }).ToList();
            }
            else
            {
                manga.Authors = new List<Author>();
            }
            var othernameNode = rows.FirstOrDefault(x => x.InnerText.Contains("Alternate Name :"))?.SelectSingleNode(".//td[2]");
            if (othernameNode != null)
            {
                manga.OtherNames = othernameNode.InnerText.Decode().Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            var statusNode = rows.FirstOrDefault(x => x.InnerText.Contains("Status :"))?.SelectSingleNode(".//td[2]")?.InnerText.Trim();

            // Only a trimmed status of exactly "Completed" maps to Completed; any other text, or a
            // missing Status row, counts as OnGoing.
            if (statusNode == "Completed")
            {
                manga.Status = MangaStatus.Completed;
            }
            else
            {
                manga.Status = MangaStatus.OnGoing;
            }

            var genresNodes = rows.FirstOrDefault(x => x.InnerText.Contains("Genre :"))?.SelectSingleNode(".//td[2]")?.Descendants("a");
            manga.Genres = genresNodes?.Select(node => new Genre
            {
                Name = node.InnerText,
                Url = GetFullUrl(node.Attributes["href"].Value)
            })?.ToList();
            if (manga.Genres == null)
                manga.Genres = new List<Genre>();
            // A page without the 'd46' block leaves the description null.
            var decNode = doc.DocumentNode.SelectSingleNode(".//div[@class='d46']/p[1]");
            manga.Description = decNode?.InnerText;
            // position() > 1 skips the table's first row, so only chapter rows are read. The first
            // cell of each holds the chapter link and title.
            var chapterNodes = doc.DocumentNode.SelectSingleNode("//table[@class='d48']")
                ?.SelectNodes(".//tr[position() > 1]/td[1]");
            var chapters = chapterNodes?.Select(node => new Chapter()
            {
                Url = GetFullUrl(node.SelectSingleNode(".//a").Attributes["href"].Value),
                Name = node.InnerText.Decode().Trim(),
            })?.ToList() ?? new List<Chapter>();
            // Indices are 1-based and follow table order, so the first chapter row gets Index 1.
            for (int i = 0; i < chapters.Count; i++)
            {
                chapters[i].Index = i + 1;
            }
            manga.Chapters = chapters;
            manga.ChapterCount = manga.Chapters.Count;
            manga.Website = Website.Name;
            return manga;
        }

        public override async Task<IList<string>> GetListImageUrlAsync(string url, CancellationToken token = default(CancellationToken))
        {
            var doc = await LoadDocumentFormWebAsync(url, token);
            // All spaces are stripped from the raw HTML so the marker below can be matched as one
            // fixed string. Spaces inside the embedded values are removed as well.
            var htmlString = doc.Text.Replace(" ", "");
            int ix1 = htmlString.IndexOf("<script>document[\"mj\"]=");
            if (ix1 >= 0)
            {
                // Everything after the marker up to the next </script> is the embedded object,
                // parsed with the ToObject helper. Each entry of im yields one image URL through
                // GetFullUrl, in array order.
                htmlString = htmlString.Substring(ix1 + "<script>document[\"mj\"]=".Length);
                int ix2 = htmlString.IndexOf("</script>");
                htmlString = htmlString.Substring(0, ix2);
                var rootobject = htmlString.ToObject<Rootobject>();
                var list = rootobject.im.Select(x => GetFullUrl(x.u)).ToList();
                return list;
            }
            // Pages without the marker give an empty list.
            return new List<string>();
        }
        private async Task<IList<Manga>> CrawlMangasInPage(string url, CancellationToken cancellationToken, bool isSearch = false)
        {
            // Search results and listing pages wrap each manga in different containers, 'd54'
            // versus 'd39'. They also use different thumbnail divs, chosen by the same flag in the
            // per-node crawler.
            string MangaXpath = isSearch ? "//div[@class='d54']" : "//div[@class='d39']";
            HtmlDocument doc = await LoadDocumentFormWebAsync(url, cancellationToken);
            HtmlNodeCollection mangaNodes = doc.DocumentNode.SelectNodes(MangaXpath);
            // A page with no matching container yields an empty list, for example a result page
            // past the last one.
            if (mangaNodes == null || mangaNodes.Count == 0)
            {
                return new List<Manga>();
            }

            var list = new List<Manga>();
            foreach (HtmlNode mangaNode in mangaNodes)
            {
                var manga = CrawlMangaInNodeOfListMangaPage(mangaNode, isSearch);
                list.Add(manga);
            }
            return list.ToList();
        }
        /// <summary>
        /// Builds a partial Manga from one listing node. The first anchor gives the URL and the
        /// decoded name, and the thumbnail comes from the data-src attribute of the chosen div.
        /// Chapters and other details are filled only by GetMangaAsync.
        /// </summary>
        private Manga CrawlMangaInNodeOfListMangaPage(HtmlNode mangaNode, bool isSearch)
        {
            Manga manga = new Manga();
            string imgXpath = isSearch ? ".//div[contains(@class,'d56')]" : ".//div[contains(@class,'d41')]";
            if (mangaNode == null)
            {
                return null;
            }
            var nodeA = mangaNode.SelectSingleNode(".//a");
            var href = nodeA.Attributes["href"].Value;
            manga.Url = GetFullUrl(href);
            manga.Name = nodeA.InnerText.Decode();
            var thumbUrl = mangaNode.SelectSingleNode(imgXpath)?.Attributes["data-src"]?.Value;
            thumbUrl = GetFullUrl(thumbUrl);
            manga.Thumbnail = thumbUrl;
            manga.Website = Website.Name;
            return manga;
        }

        /// <summary>
        /// Counts the options of the pageMenu select, one per page of the chapter.
        /// </summary>
        public override async Task<int> GetImageCountAsync(string chapterUrl, CancellationToken token = default(CancellationToken))
        {
            var doc = await LoadDocumentFormWebAsync(chapterUrl, token);
            return doc.DocumentNode.SelectNodes("//select[@id='pageMenu']/option").Count;
        }

        private static readonly string[] IgnoreImages = new string[]
        {

        };

        /// <summary>
        /// Page 1 is the chapter URL itself and page n lives at chapterUrl/n, so index 4 loads
        /// chapterUrl + "/4". The image is the src of the element with id 'ci', made absolute.
        /// </summary>
        public override async Task<string> GetChapterImageUrl(string chapterUrl, int index, CancellationToken token = default(CancellationToken))
        {
            string url = index == 1 ? chapterUrl : string.Format("{0}/{1}", chapterUrl, index);
            var doc = await LoadDocumentFormWebAsync(url, token);
            string imgUrl = doc.DocumentNode.SelectSingleNode("//img[@id='ci']").Attributes["src"].Value;
            return GetFullUrl(imgUrl);
        }
    }
}
