/*
 * Holds one manga as the app keeps it: what the site gives, such as name, cover, authors, genres,
 * status, counts and chapters, beside what only the device tracks, such as the bookmark, read mode
 * and download and read state. Most properties raise change notifications through
 * EntityBase.SetProperty; Id, OtherNames and IsHot do not. CopyRemoteData refreshes a stored manga
 * from a freshly parsed one and carries each chapter's local state across, then UpdateReadProgress
 * derives the manga-level progress from the chapters.
 */
using FentaVex.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FentaVex.Core.Entities
{
    public class Manga : EntityBase
    {
        private string _thumbnail;
        private List<Author> _authors;
        private List<Genre> _genres;
        private MangaStatus _status;
        private int _readCount;
        private string _description;
        private List<Chapter> _chapters;
        private int _chapterCount;
        private string _website;
        private bool _isBookmark;
        private DateTime? _readedAt;
        private ReadMode _readMode;
        private DownloadStatus _downloadStatus;
        private ReadProgress _readProgress;

        /// <summary>
        /// Names the manga's download folder and keys its running download in DownloadManager, so
        /// it has to stay fixed; CopyRemoteData leaves it untouched.
        /// </summary>
        public Guid Id { get; set; }

        public string Thumbnail { get => _thumbnail; set => SetProperty(ref _thumbnail, value); }

        public List<Author> Authors { get => _authors; set => SetProperty(ref _authors, value); }

        public List<Genre> Genres { get => _genres; set => SetProperty(ref _genres, value); }

        public List<string> OtherNames { get; set; }

        public MangaStatus Status { get => _status; set => SetProperty(ref _status, value); }

        public int ReadCount { get => _readCount; set => SetProperty(ref _readCount, value); }

        public string Description { get => _description; set => SetProperty(ref _description, value); }

        /// <summary>
        /// In reading order: the first chapter has Index 1.
        /// </summary>
        public List<Chapter> Chapters { get => _chapters; set => SetProperty(ref _chapters, value); }

        public int ChapterCount { get => _chapterCount; set => SetProperty(ref _chapterCount, value); }

        /// <summary>
        /// Name of the site the manga comes from.
        /// </summary>
        public string Website { get => _website; set => SetProperty(ref _website, value); }

        public bool IsHot { get; set; }

        public bool IsBookmark { get => _isBookmark; set => SetProperty(ref _isBookmark, value); }

        public DateTime? ReadedAt { get => _readedAt; set => SetProperty(ref _readedAt, value); }

        public ReadMode ReadMode { get => _readMode; set => SetProperty(ref _readMode, value); }

        public DownloadStatus DownloadStatus { get => _downloadStatus; set => SetProperty(ref _downloadStatus, value); }

        public ReadProgress ReadProgress { get => _readProgress; set => SetProperty(ref _readProgress, value); }

        /// <summary>
        /// Takes what the site gives and keeps what only the device knows: the bookmark, read mode,
        /// download status, read times and progress, and which chapters are downloaded (matched by
        /// chapter address).
        /// </summary>
        public void CopyRemoteData(Manga remote)
        {
            Name = remote.Name;
            Url = remote.Url;
            Thumbnail = remote.Thumbnail;
            Authors = remote.Authors;
            Genres = remote.Genres;
            OtherNames = remote.OtherNames;
            Status = remote.Status;
            ReadCount = remote.ReadCount;
            Description = remote.Description;
            Website = remote.Website;
            IsHot = remote.IsHot;

            // Local chapters keyed by address. When two chapters share one address the first wins,
            // and a null address is filed under the empty string so it can still match a remote
            // chapter whose address is null.
            var localChapters = (Chapters ?? new List<Chapter>())
                .GroupBy(x => x.Url)
                .ToDictionary(x => x.Key ?? string.Empty, x => x.First());
            foreach (var chapter in remote.Chapters ?? new List<Chapter>())
            {
                // The local values are written into the remote chapter objects, which become this
                // manga's list below. A remote chapter with no local match keeps what the parser
                // gave it.
                if (localChapters.TryGetValue(chapter.Url ?? string.Empty, out var local))
                {
                    chapter.ReadProgress = local.ReadProgress;
                    chapter.ReadedAt = local.ReadedAt;
                    chapter.IsDownloaded = local.IsDownloaded;
                }
            }
            // Chapters now refers to the remote list itself, and a different list reference raises
            // a change notification. A null remote list leaves Chapters null, which
            // UpdateReadProgress treats as Unread.
            Chapters = remote.Chapters;
            ChapterCount = remote.ChapterCount;
            // Recomputed because the carried-over chapter progress can differ from the state this
            // manga held before the copy.
            UpdateReadProgress();
        }

        /// <summary>
        /// Unread while no chapter has been read, Readed once every chapter is read to the end,
        /// Reading in between.
        /// </summary>
        public void UpdateReadProgress()
        {
            // An empty list also counts as Unread, because All is true when there are no items.
            // For example, progress 100, 40, 0 gives Reading, and 100, 100 gives Readed.
            if (Chapters == null || Chapters.All(x => x.ReadProgress == 0))
            {
                ReadProgress = ReadProgress.Unread;
            }
            else if (Chapters.All(x => x.ReadProgress >= 100))
            {
                ReadProgress = ReadProgress.Readed;
            }
            else
            {
                ReadProgress = ReadProgress.Reading;
            }
        }
    }
}
