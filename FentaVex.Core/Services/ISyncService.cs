using FentaVex.Core.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System;

namespace FentaVex.Core.Services
{
    /// <summary>
    /// Contract for pulling data from one Website into the local database; every method takes an
    /// optional cancellation token. The two list overloads return a count of synced titles and may
    /// report batches of titles through progress; the genre sync matches genres by Name rather than
    /// Id, because the site's Id scheme may change, and is meant for the first sync only.
    /// </summary>
    public interface ISyncService
    {
        /// <summary>
        /// Nhà phát hành
        /// </summary>
        Website Website { get; }

        /// <summary>
        /// Đồng bộ Manga (từ Nhà phát hành về cơ sở dữ liệu local)
        /// </summary>
        /// <returns>Số lượng Manga đã đồng bộ</returns>
        Task<int> UpdateListMangaAsync(
             CancellationToken cancellationToken = default,
             IProgress<IList<Manga>> progress = default);

        /// <summary>
        /// Đồng bộ Manga theo danh sách được truyền vào (từ Nhà phát hành về cơ sở dữ liệu local)
        /// </summary>
        /// <param name="existedMangas">Danh sách Manga cần cập nhật thông tin</param>
        /// <returns>Số lượng Manga đã đồng bộ</returns>
        Task<int> UpdateListMangaAsync(
            IList<Manga> existedMangas,
            CancellationToken cancellationToken = default,
             IProgress<IList<Manga>> progress = default);

        /// <summary>
        /// Cập nhật thông tin chi tiết Manga
        /// </summary>
        /// <param name="manga">Thông tin đối tượng Manga cần cập nhật (có Id)</param>
        /// <returns>Chi tiết Manga đã được đồng bộ (bao gồm thông tin Chapter)</returns>
        Task<Manga> UpdateMangaAsync(Manga manga
            , CancellationToken cancellationToken = default);

        /// <summary>
        /// Đồng bộ đồng bộ Danh sách thể loại
        /// <para> * Lưu ý:</para>
        /// <para> - Method này chỉ nên được gọi ra khi đồng bộ lần đầu</para>
        /// <para> - Vì cấu trúc đánh Id trên website có thể thay đổi, method này sẽ đồng bộ dựa trên Name</para>
        /// </summary>
        /// <returns>Danh sách thể loại đã được đồng bộ</returns>
        Task<IList<Genre>> UpdateListGenreAsync(CancellationToken cancellationToken = default);
    }
}
