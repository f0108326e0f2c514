/*
 * Navigation helpers: ReadNow picks a chapter and opens the reader page on it, and
 * DisplayNotSupportDialog shows the localized not-supported alert with an OK button.
 */
using FentaVex.Core.Entities;
using FentaVex.Mobile.Resources;
using Prism.Navigation;
using Prism.Services;
using System.Linq;
using System.Threading.Tasks;

namespace FentaVex.Mobile.Helpers
{
    public static class NavigationExtensions
    {
        /// <summary>
        /// Opens the reader at the chapter read last, else at the first one; a manga without
        /// chapters opens nothing.
        /// </summary>
        public static void ReadNow(this INavigationService navigationService, Manga manga)
        {
            // Chapters with no ReadedAt drop out and the latest read time wins, so chapters read
            // at 10:00 and 12:00 give the 12:00 one. A null manga or a null chapter list leaves
            // chapter null.
            var chapter = manga?.Chapters?.Where(x => x.ReadedAt.HasValue).OrderByDescending(x => x.ReadedAt).FirstOrDefault()
                ?? manga?.Chapters?.FirstOrDefault();
            if (chapter == null)
            {
                return;
            }
            // The navigation task is not awaited, so ReadNow returns before the reader page has
            // opened.
            navigationService.NavigateAsync("ReadMangaPage", new NavigationParameters
            {
                { "manga", manga },
                { "chapter", chapter }
            });
        }

        public static Task DisplayNotSupportDialog(this IPageDialogService pageDialogService) =>
            pageDialogService.DisplayAlertAsync(StringResources.Dialog_NotSupport_Title, StringResources.Dialog_NotSupport_Message, StringResources.Dialog_OK);
    }
}
