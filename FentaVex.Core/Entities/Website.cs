using System.Collections.Generic;

namespace FentaVex.Core.Entities
{
    public class Website
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string BaseUrl { get; set; }
        public string MangaListUrl { get; set; }
        public List<WebsiteUrl> OtherMangaLists { get; set; }
        /// <summary>
        /// Two-letter code of the language the site is written in.
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// True when a chapter shows one image per page, so each image address needs its own
        /// request.
        /// </summary>
        public bool IsSinglePage { get; set; }
    }
}
