/*
 * Scrapes the Vietnamese-language NetTruyen site into the shared Manga, Genre and Chapter
 * entities. Listing, ranking and search pages all go through CrawlMangasInPage, which keeps only
 * items carrying a tooltip block and turns each into a partial Manga. GetMangaAsync then fills in
 * details and the chapter list for one manga URL. Chapter images are the page-chapter img sources
 * with known banner images removed. Links read from markup into entities are made absolute with
 * GetFullUrl.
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

namespace FentaVex.Core.Remote
{
    public class NetTruyenWebsite : RemoteWebsiteBase
    {
        /// <summary>
        /// OtherMangaLists offers extra named listings. Those with a query string are paged with
        /// "&amp;page=" by GetListMangaAtPageAsync, and the rest with "?page=".
        /// </summary>
        public override Website Website { get; } = new Website
        {
            Name = "Nettruyen",
            DisplayName = "Net Truyện",
            BaseUrl = "http://www.nettruyen.com/",
            MangaListUrl = "http://www.nettruyen.com/",
            OtherMangaLists = new List<WebsiteUrl>
            {
                new WebsiteUrl("Hot", "http://www.nettruyen.com/hot"),
                new WebsiteUrl("Top All", "http://www.nettruyen.com/tim-truyen?status=-1&sort=10"),
                new WebsiteUrl("Top Tháng", "http://www.nettruyen.com/tim-truyen?status=-1&sort=11"),
                new WebsiteUrl("Top Tuần", "http://www.nettruyen.com/tim-truyen?status=-1&sort=12"),
                new WebsiteUrl("Top Ngày", "http://www.nettruyen.com/tim-truyen?status=-1&sort=13"),
                new WebsiteUrl("Truyện Full", "http://www.nettruyen.com/truyen-full"),
                new WebsiteUrl("Yêu Thích", "http://www.nettruyen.com/tim-truyen?status=-1&sort=20")
            },
            Language = "vi"
        };
        /// <summary>
        /// Pages are numbered directly. On page 2, ".../hot" becomes ".../hot?page=2" and
        /// ".../tim-truyen?status=-1&amp;sort=10" becomes "...&amp;sort=10&amp;page=2"; page 1 or
        /// lower uses baseUrl unchanged.
        /// </summary>
        public override Task<IList<Manga>> GetListMangaAtPageAsync(string baseUrl, int pageIndex, CancellationToken cancellationToken = default(CancellationToken))
        {
            string newBaseUrl = baseUrl;
            if (pageIndex > 1)
            {
                if (newBaseUrl.Contains("?"))
                {
                    newBaseUrl = string.Format("{0}&page={1}", baseUrl, pageIndex);
                }
                else
                {
                    newBaseUrl = string.Format("{0}?page={1}", baseUrl, pageIndex);
                }
            }
            return CrawlMangasInPage(newBaseUrl, cancellationToken);
        }

        /// <summary>
        /// Keyword search reuses the listing crawler, since results use the same item markup; "one
        /// piece" yields ".../tim-truyen?keyword=one+piece".
        /// </summary>
        public override Task<IList<Manga>> Search(string key, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Spaces become '+'; other reserved characters in the key are escaped.
            key = WebUtility.UrlEncode(key.Trim());
            var baseUrl = "http://www.nettruyen.com/tim-truyen?keyword=" + key;
            return CrawlMangasInPage(baseUrl, cancellationToken);
        }

        public override async Task<IList<Genre>> GetListGenreAsync()
        {
            var genres = new List<Genre>();
            var doc = await LoadDocumentFormWebAsync(Website.MangaListUrl);
            // Genre anchors are those with a title attribute inside the header mega menu. The
            // title becomes the name and data-title the description.
            HtmlNodeCollection genreUiNodes = doc.DocumentNode.SelectSingleNode("//div[@class='container']//ul[@class='dropdown-menu megamenu']").SelectNodes(".//a[@title]");
            foreach (var genreUiNode in genreUiNodes)
            {
                var genre = new Genre
                {
                    Name = genreUiNode.Attributes["title"].Value,
                    Description = genreUiNode.Attributes["data-title"].Value,
                    Url = GetFullUrl(genreUiNode.Attributes["href"].Value)
                };
                genres.Add(genre);
            }
            return genres;
        }
        /// <summary>
        /// Absolute banner image URLs that are dropped from chapter image lists.
        /// </summary>
        private static readonly string[] IgnoreImages = new string[]
        {
            "http://s.truyenchon.com/data/sites/1/banner/300x250.gif?v=1",
            "http://s.truyenchon.com/data/sites/1/banner/300x250.jpeg"
        };

        public override async Task<IList<string>> GetListImageUrlAsync(string url, CancellationToken token = default(CancellationToken))
        {
            var doc = await LoadDocumentFormWebAsync(url, token);
            var listImgUi = doc.DocumentNode.SelectSingleNode("//div[@class='reading-detail box_doc']")
                ?.SelectNodes(".//div[@class='page-chapter']/img");
            // When the reading block or its images are missing, the list is empty.
            var list = listImgUi?.Select(node => node.Attributes["src"].Value)?.Select(img => GetFullUrl(img)).ToList() ?? new List<string>();
            // List.Remove drops only the first exact match of each ignored URL.
            foreach (var ignoreImage in IgnoreImages)
            {
                list.Remove(ignoreImage);
            }
            return list;
        }

        public override async Task<Manga> GetMangaAsync(string url, CancellationToken cancellationToken = default(CancellationToken))
        {
            var doc = await LoadDocumentFormWebAsync(url, cancellationToken);
            var manga = new Manga()
            {
                Url = url
            };
            // The title heading gives the name as raw inner text, without the Decode step used for
            // other fields.
            manga.Name = doc.DocumentNode.SelectSingleNode("//h1[@class='title-detail']").InnerText;
            var infoNode = doc.DocumentNode.SelectSingleNode("//div[@class='detail-info']");
            manga.Thumbnail = GetFullUrl(infoNode.SelectSingleNode(".//img").Attributes["src"].Value);
            var ulInfoNode = infoNode.SelectSingleNode(".//ul[@class='list-info']");
            // Authors are the anchors in the second paragraph of the author row. When none are
            // found, Authors is left as the new Manga had it.
            var autorsNode = ulInfoNode.SelectSingleNode(".//li[@class='author row']/p[2]")?.Descendants("a");
            var authors = autorsNode?.Select(node => new Author
            {
                Name = node.InnerText,
                Url = GetFullUrl(node.Attributes["href"]?.Value)
            }).ToList();
            if (authors?.Count > 0)
            {
                manga.Authors = authors;
            }
            var othernameNode = ulInfoNode.SelectSingleNode(".//*[contains(@class,'other-name')]");
            if (othernameNode != null)
            {
                // The whole text of the other-name element becomes a single entry, without
                // splitting.
                manga.OtherNames = new List<string> { othernameNode.InnerText };
            }
            var statusNode = ulInfoNode.SelectSingleNode(".//li[@class='status row']//p[2]").InnerText;
            // Only the exact text "Hoàn thành" maps to Completed; the ongoing text and any other
            // value map to OnGoing.
            switch (statusNode)
            {
                case "Hoàn thành":
                    manga.Status = MangaStatus.Completed;
                    break;
                case "Đang tiến hành":
                    manga.Status = MangaStatus.OnGoing;
                    break;
                default:
                    manga.Status = MangaStatus.OnGoing;
                    break;
            }

            // The view count is the text of the first list item containing the label "Lượt xem",
            // converted by the ConvertToInt helper.
            var viewNode = ulInfoNode.SelectNodes(".//li").FirstOrDefault(x => x.InnerText.Contains("Lượt xem"))?.InnerText;
            manga.ReadCount = viewNode.ConvertToInt();
            var genresNodes = ulInfoNode.SelectNodes(".//*[contains(@class,'kind')]")?.Descendants("a");
            manga.Genres = genresNodes?.Select(node => new Genre
            {
                Name = node.InnerText,
                Url = GetFullUrl(node.Attributes["href"].Value)
            }).ToList() ?? new List<Genre>();
            var decNode = doc.DocumentNode.SelectSingleNode("//div[@class='detail-content']/p");
            manga.Description = decNode?.InnerText;
            // Anchors are reversed before indexing, so the last anchor in the list gets Index 1.
            // For anchors A, B, C on the page, C is 1, B is 2 and A is 3.
            var chaptersLi = doc.DocumentNode.SelectSingleNode(".//div[@id='nt_listchapter']//nav//ul")?.Descendants("a");
            var chapters = chaptersLi?.Select(node => new Chapter()
            {
                Url = GetFullUrl(node.Attributes["href"].Value),
                Name = node.InnerText,
            }).Reverse().ToList() ?? new List<Chapter>();
            for (int i = 0; i < chapters.Count; i++)
            {
                chapters[i].Index = i + 1;
            }
            manga.Chapters = chapters;
            manga.ChapterCount = manga.Chapters.Count;
            manga.Website = Website.Name;
            return manga;
        }

        /// <summary>
        /// Reads the href of the 'Trang cuối' anchor on a sorted search page and parses the digits
        /// after its last "page=". An href ending in "&amp;page=412" gives 412, and everything
        /// after "page=" goes to int.Parse.
        /// </summary>
        private async Task<int> GetPageCount(CancellationToken token)
        {
            string url = "http://www.nettruyen.com/tim-truyen?status=-1&sort=15";
            var doc = await LoadDocumentFormWebAsync(url, token);
            var lastUrl = doc.DocumentNode.SelectSingleNode("//a[@title='Trang cuối']").Attributes["href"].Value;
            return int.Parse(lastUrl.Substring(lastUrl.LastIndexOf("page=") + 5));
        }
        private async Task<IList<Manga>> CrawlMangasInPage(string url, CancellationToken cancellationToken)
        {
            HtmlDocument doc = await LoadDocumentFormWebAsync(url, cancellationToken);
            HtmlNodeCollection mangaNodes = doc.DocumentNode.SelectNodes("//div[@class='item']");
            if (mangaNodes == null || mangaNodes.Count == 0)
            {
                return new List<Manga>();
            }

            var list = new List<Manga>();
            foreach (HtmlNode mangaNode in mangaNodes)
            {
                // Only items containing a box_tootip div are kept; other items are skipped rather
                // than returned as partial entries.
                var tooltipNode = mangaNode.SelectSingleNode(".//div[@class='box_tootip']");
                if (tooltipNode == null)
                {
                    continue;
                }
                var manga = CrawlMangaInNodeOfListMangaPage(mangaNode);
                list.Add(manga);
            }
            // ToList returns a fresh copy of the collected list.
            return list.ToList();
        }
        /// <summary>
        /// Builds a partial Manga from one item. The URL comes from the box_img anchor, the name
        /// from the title div's text and the thumbnail from the image's data-original attribute.
        /// IsHot is set when a hot icon span is present. Chapters and other details come only from
        /// GetMangaAsync.
        /// </summary>
        private Manga CrawlMangaInNodeOfListMangaPage(HtmlNode mangaNode)
        {
            Manga manga = new Manga();
            if (mangaNode == null)
            {
                return null;
            }
            manga.Url = GetFullUrl(mangaNode.SelectSingleNode(".//div[@class='box_img']//a")
                    .Attributes["href"].Value);
            manga.Name = mangaNode.SelectSingleNode(".//div[@class='title']")?.InnerText;

            manga.Thumbnail = GetFullUrl(mangaNode.SelectSingleNode(".//div[@class='box_img']//a//img")
                ?.Attributes["data-original"].Value);
            manga.IsHot = mangaNode.SelectSingleNode(".//span[@class='icon icon-hot']") != null;
            manga.Website = Website.Name;
            return manga;
        }
    }
}
