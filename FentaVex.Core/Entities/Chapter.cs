/*
 * One chapter of a manga with its reading state. ReadProgress, ReadedAt and IsDownloaded raise
 * change notifications through EntityBase.SetProperty, while Index does not.
 */
using System;

namespace FentaVex.Core.Entities
{
    public class Chapter : EntityBase
    {
        private int _readProgress;
        private DateTime? _readedAt;
        private bool _isDownloaded;

        /// <summary>
        /// 1-based position in reading order.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Percent read, 0 to 100.
        /// </summary>
        public int ReadProgress
        {
            get => _readProgress;
            set => SetProperty(ref _readProgress, value);
        }

        /// <summary>
        /// NavigationExtensions.ReadNow opens the chapter with the latest ReadedAt, and null means
        /// the chapter was never read.
        /// </summary>
        public DateTime? ReadedAt
        {
            get => _readedAt;
            set => SetProperty(ref _readedAt, value);
        }

        public bool IsDownloaded
        {
            get => _isDownloaded;
            set => SetProperty(ref _isDownloaded, value);
        }
    }
}
