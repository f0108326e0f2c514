using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace FentaVex.Core.Net
{
    /// <summary>
    /// Owns the one HttpClient of the program and the handler under it. Both are created on first
    /// use; a handler set before that (for example one that points every request at another
    /// server) is the one the client is built on.
    /// </summary>
    public static class HttpClientHelper
    {
        private static HttpClient _httpClient;
        private static HttpClientHandler _httpClientHandler;

        /// <summary>
        /// Setting a handler drops the client built on the old one.
        /// </summary>
        public static HttpClientHandler HttpClientHandler
        {
            get => _httpClientHandler;
            set
            {
                _httpClientHandler = value;
                _httpClient = null;
            }
        }

        public static HttpClient HttpClient => _httpClient ??= new HttpClient(_httpClientHandler ??= new HttpClientHandler());

        /// <summary>
        /// Image address → address of the page that shows it, sent as the Referer when the image is
        /// fetched, because sites refuse images asked for without it.
        /// </summary>
        public static ReferrerContainer ReferrerContainer { get; } = new ReferrerContainer();

        public static async Task<byte[]> GetImageAsync(string url, CancellationToken token = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (ReferrerContainer.TryGetValue(url, out var referrer))
            {
                request.Headers.Referrer = new System.Uri(referrer);
            }
            using (var response = await HttpClient.SendAsync(request, token))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync();
            }
        }
    }

    public class ReferrerContainer : ConcurrentDictionary<string, string>
    {
        /// <summary>
        /// A chapter read again adds its images again, so a known image takes the newest page.
        /// </summary>
        public void Add(string imageUrl, string pageUrl) => this[imageUrl] = pageUrl;
    }
}
