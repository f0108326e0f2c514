/*
 * Static helpers for bindings to a manga's Thumbnail, Name, Website and ReadedAt. Each getter
 * returns the value together with a success flag, each setter writes the value, and each Box or
 * Pair helper hands back the manga itself as the target.
 */
namespace FentaVex.Mobile.Views
{
    using System;
    using FentaVex.Core.Entities;

    public partial class HistoryPage
    {
        private sealed class MangaAccessors
        {
            /// <summary>
            /// Pair helpers report true even for a null manga; only the getters check for null.
            /// </summary>
            private static (Manga, bool) PairThumbnailTarget(Manga manga) => (manga, true);

            private static (Manga, bool) PairNameTarget(Manga manga) => (manga, true);

            /// <summary>
            /// A null manga gives default, which is (null, false). That lets a caller tell "no
            /// manga" apart from a manga whose Thumbnail is null, which gives (null, true).
            /// </summary>
            private static (string, bool) GetThumbnail(Manga manga) => manga switch
            {
                not null => (manga.Thumbnail, true),
                _ => default
            };

            /// <summary>
            /// On a null manga the setter does nothing rather than throw.
            /// </summary>
            private static void SetThumbnail(Manga manga, string value)
            {
                if (manga is not null)
                    manga.Thumbnail = value;
            }

            private static object BoxThumbnailTarget(Manga manga) => manga;

            private static (string, bool) GetName(Manga manga) => manga switch
            {
                not null => (manga.Name, true),
                _ => default
            };

            private static void SetName(Manga manga, string value)
            {
                if (manga is not null)
                    manga.Name = value;
            }

            private static object BoxNameTarget(Manga manga) => manga;

            private static (string, bool) GetWebsite(Manga manga) => manga switch
            {
                not null => (manga.Website, true),
                _ => default
            };

            private static void SetWebsite(Manga manga, string value)
            {
                if (manga is not null)
                    manga.Website = value;
            }

            private static object BoxWebsiteTarget(Manga manga) => manga;

            private static (Manga, bool) PairReadedAtTarget(Manga manga) => (manga, true);

            /// <summary>
            /// A null manga gives (null, false); a manga with no read time gives (null, true).
            /// </summary>
            private static (DateTime?, bool) GetReadedAt(Manga manga) => manga switch
            {
                not null => (manga.ReadedAt, true),
                _ => default
            };

            private static void SetReadedAt(Manga manga, DateTime? value)
            {
                if (manga is not null)
                    manga.ReadedAt = value;
            }

            private static object BoxReadedAtTarget(Manga manga) => manga;
        }
    }
}
