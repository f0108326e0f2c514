/*
 * Loads a page with HtmlAgilityPack and retries on failure, returning the first document that
 * loads.
 */
namespace FentaVex.Core.Services
{
    using HtmlAgilityPack;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public static class HtmlWebExtension
    {
        public static async Task<HtmlDocument> LoadFromWebAsync(this HtmlWeb htmlWeb, string url, CancellationToken cancellationToken, int retry)
        {
            HtmlDocument doc = null;
            // A retry of 0 still gives one attempt, while a negative retry gives none and returns
            // null.
            if (retry == 0) retry = 1;
            for (int i = 0; i < retry; i++)
            {
                try
                {
                    doc = await htmlWeb.LoadFromWebAsync(url, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation and disposal are rethrown at once instead of being retried.
                    throw;
                }
                catch (ObjectDisposedException)
                {
                    throw;
                }
                catch (Exception)
                {
                }
                if (doc != null) break;
            }
            return doc;
        }
    }
}
