using System;
using System.Threading;
using System.Threading.Tasks;

namespace FentaVex.Mobile.Services
{
    /// <summary>
    /// IsSyncing lets callers see whether a bookmark sync is already in progress before starting
    /// another.
    /// </summary>
    public interface ISyncService
    {
        /// <summary>
        /// Return the flag whether syncing Bookmarked mangas
        /// </summary>
        bool IsSyncing { get; }

        /// <summary>
        /// Return last synced date and time
        /// </summary>
        DateTime LastSyncDateTime { get; }

        /// <summary>
        /// Synchronize the bookmarked mangas in cloud, to local device
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns></returns>
        Task SyncBookmarkedMangas(CancellationToken cancellationToken = default(CancellationToken));
    }
}
