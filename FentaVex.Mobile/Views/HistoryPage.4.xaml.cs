namespace FentaVex.Mobile.Views
{
    using System;
    using FentaVex.Core.Entities;

    public partial class HistoryPage
    {
        private sealed class MangaAccessors
        {
            /// <summary>
            /// Always reports true, even for a null entry; any null check is left to the getter and
            /// setter.
            /// </summary>
            private static (Manga, bool) PairThumbnailTarget(Manga e) => (e, true);

            private static (Manga, bool) PairNameTarget(Manga e) => (e, true);

            /// <summary>
            /// Returns (value, true) when the entry exists and (null, false) when it is null, so a
            /// caller can tell a missing entry from a null thumbnail.
            /// </summary>
            private static (string, bool) GetThumbnail(Manga e) => e switch
            {
                not null => (e.Thumbnail, true),
                _ => default
            };

            /// <summary>
            /// A null entry is ignored rather than throwing, so setting a value on a missing
            /// history entry does nothing.
            /// </summary>
            private static void SetThumbnail(Manga e, string x)
            {
                if (e is not null)
                    e.Thumbnail = x;
            }

            private static object BoxThumbnailTarget(Manga e) => e;

            private static (string, bool) GetName(Manga e) => e switch
            {
                not null => (e.Name, true),
                _ => default
            };

            private static void SetName(Manga e, string x)
            {
                if (e is not null)
                    e.Name = x;
            }

            private static object BoxNameTarget(Manga e) => e;

            private static (string, bool) GetWebsite(Manga e) => e switch
            {
                not null => (e.Website, true),
                _ => default
            };

            private static void SetWebsite(Manga e, string x)
            {
                if (e is not null)
                    e.Website = x;
            }

            private static object BoxWebsiteTarget(Manga e) => e;

            private static (Manga, bool) PairReadedAtTarget(Manga e) => (e, true);

            /// <summary>
            /// A null entry gives (null, false); an entry that exists but was never read gives
            /// (null, true).
            /// </summary>
            private static (DateTime?, bool) GetReadedAt(Manga e) => e switch
            {
                not null => (e.ReadedAt, true),
                _ => default
            };

            private static void SetReadedAt(Manga e, DateTime? x)
            {
                if (e is not null)
                    e.ReadedAt = x;
            }

            private static object BoxReadedAtTarget(Manga e) => e;
        }
    }
}
