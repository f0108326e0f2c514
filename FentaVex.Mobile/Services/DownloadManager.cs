using FentaVex.Core.Common;
using FentaVex.Core.Entities;
using FentaVex.Core.Net;
using FentaVex.Core.Services;
using FentaVex.Mobile.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FentaVex.Mobile.Services
{
    /// <summary>
    /// Downloads queued chapter ranges one at a time: each chapter's image addresses come from its
    /// website, each image is saved as a numbered file in the chapter's download folder, and the
    /// chapter is marked downloaded. The manga is Downloading meanwhile and Ended afterwards.
    /// </summary>
    public class DownloadManager : IDownloadManager
    {
        private readonly IWebsiteProvider _websiteProvider;
        private readonly ILocalService _localService;
        private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _downloads = new ConcurrentDictionary<Guid, CancellationTokenSource>();
        private Task _queue = Task.CompletedTask;

        public DownloadManager(IWebsiteProvider websiteProvider, ILocalService localService)
        {
            _websiteProvider = websiteProvider;
            _localService = localService;
        }

        public void Cancel(Manga manga)
        {
            if (_downloads.TryGetValue(manga.Id, out var cts))
            {
                cts.Cancel();
            }
        }

        public void Download(Manga manga, int fromIndex, int toIndex)
        {
            var cts = new CancellationTokenSource();
            _downloads[manga.Id] = cts;
            lock (_downloads)
            {
                _queue = _queue.ContinueWith(_ => DownloadAsync(manga, fromIndex, toIndex, cts)).Unwrap();
            }
        }

        private async Task DownloadAsync(Manga manga, int fromIndex, int toIndex, CancellationTokenSource cts)
        {
            var token = cts.Token;
            var lastIndex = manga.Chapters.Max(x => x.Index);
            fromIndex = fromIndex == -1 ? lastIndex : fromIndex;
            toIndex = toIndex == -1 ? lastIndex : toIndex;
            try
            {
                token.ThrowIfCancellationRequested();
                manga.DownloadStatus = DownloadStatus.Downloading;
                _localService.Upsert(manga);
                var remoteWebsite = _websiteProvider.GetRemoteService(manga.Website);
                foreach (var chapter in manga.Chapters.Where(x => x.Index >= fromIndex && x.Index <= toIndex).ToList())
                {
                    var urls = await remoteWebsite.GetListImageUrlAsync(chapter.Url, token);
                    var folder = Directory.CreateDirectory(DownloadHelper.GetChapterSaveFolder(manga, chapter)).FullName;
                    for (int i = 0; i < urls.Count; i++)
                    {
                        HttpClientHelper.ReferrerContainer.Add(urls[i], chapter.Url);
                        var image = await HttpClientHelper.GetImageAsync(urls[i], token);
                        // Zero-padded, so the reader's name order is the page order.
                        File.WriteAllBytes(Path.Combine(folder, $"{i + 1:D4}{Path.GetExtension(new Uri(urls[i]).AbsolutePath)}"), image);
                    }
                    chapter.IsDownloaded = true;
                    _localService.Upsert(manga);
                }
                manga.DownloadStatus = DownloadStatus.Ended;
                _localService.Upsert(manga);
            }
            catch (Exception)
            {
                // Cancelled or failed: what was saved stays; the manga offers the download again.
                manga.DownloadStatus = DownloadStatus.Ended;
                _localService.Upsert(manga);
            }
            finally
            {
                // A later download of the same manga keeps its own token.
                ((ICollection<KeyValuePair<Guid, CancellationTokenSource>>)_downloads).Remove(new KeyValuePair<Guid, CancellationTokenSource>(manga.Id, cts));
            }
        }
    }
}
