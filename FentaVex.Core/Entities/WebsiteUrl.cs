namespace FentaVex.Core.Entities
{
    /// <summary>
    /// A named list address of a site, such as its hot or completed titles.
    /// </summary>
    public class WebsiteUrl
    {
        public WebsiteUrl(string name, string url)
        {
            Name = name;
            Url = url;
        }

        public string Name { get; set; }
        public string Url { get; set; }
    }
}
