/*
 * Refreshes the bookmarked manga: each stored bookmark is fetched again through its website's
 * remote service, takes the site's data through CopyRemoteData, and is written back with Bookmark,
 * which also updates any history copy. IsSyncing is true for the whole run.
 */
using FentaVex.Core.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FentaVex.Mobile.Services
{
    /// <summary>
    /// Re-reads every bookmarked manga from its website into the local store, one after another.
    /// </summary>
    public class SyncService : ISyncService
    {
        private readonly ILocalService _localService;
        private readonly IWebsiteProvider _websiteProvider;

        public SyncService(ILocalService localService, IWebsiteProvider websiteProvider)
        {
            _localService = localService;
            _websiteProvider = websiteProvider;
        }

        public bool IsSyncing { get; private set; }

        public DateTime LastSyncDateTime { get; private set; }

        public async Task SyncBookmarkedMangas(CancellationToken cancellationToken = default)
        {
            IsSyncing = true;
            try
            {
                foreach (var manga in _localService.GetListBookmark())
                {
                    var remoteManga = await _websiteProvider.GetRemoteService(manga.Website).GetMangaAsync(manga.Url, cancellationToken);
                    manga.CopyRemoteData(remoteManga);
                    // The bookmark copy, and the history copy where there is one.
                    _localService.Bookmark(manga);
                }
                // Reached only when no fetch threw or was cancelled, so a failed run keeps the
                // previous time, in UTC.
                LastSyncDateTime = DateTime.UtcNow;
            }
            finally
            {
                // Cleared even when a fetch throws, and the exception still reaches the caller.
                IsSyncing = false;
            }
        }
    }
}
