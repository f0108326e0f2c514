/*
 * Contract for one remote manga source: listing, searching and loading manga and genres, and
 * resolving chapter images.
 */
using FentaVex.Core.Entities;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FentaVex.Core.Remote
{
	public interface IRemoteWebsite
	{
		Website Website { get; }

		Task<IList<Manga>> GetListMangaAtPageAsync(string baseUrl, int pageIndex, CancellationToken cancellationToken = default(CancellationToken));

		Task<IList<Manga>> Search(string key, CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Unlike the other calls, takes no cancellation token.
		/// </summary>
		Task<IList<Genre>> GetListGenreAsync();

		Task<Manga> GetMangaAsync(string url, CancellationToken cancellationToken = default(CancellationToken));

		Task<IList<string>> GetListImageUrlAsync(string url, CancellationToken token = default(CancellationToken));

		Task<int> GetImageCountAsync(string chapterUrl, CancellationToken token = default(CancellationToken));

		/// <summary>
		/// Pairs with GetImageCountAsync to fetch images one index at a time instead of the full
		/// list.
		/// </summary>
		Task<string> GetChapterImageUrl(string chapterUrl, int index, CancellationToken token = default(CancellationToken));
	}
}
