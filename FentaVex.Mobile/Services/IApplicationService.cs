namespace FentaVex.Mobile.Services
{
    /// <summary>
    /// Platform actions sit behind this interface so shared code can reach the store, toasts,
    /// system UI and cache without referencing the platform.
    /// </summary>
    public interface IApplicationService
    {
        /// <summary>
        /// Clean exit from app. 
        /// </summary>
        void ExitApp();

        /// <summary>
        /// Open App on Play Store
        /// </summary>
        void OpenStore();

        /// <summary>
        /// Open MangaReact App on Play Store
        /// </summary>
        void OpenMangaReactStore();

        /// <summary>
        /// Shows the a short time toast.
        /// </summary>
        /// <param name="text">The text.</param>
        void ShowShortTimeToast(string text);

        /// <summary>
        /// Shows the long time toast.
        /// </summary>
        /// <param name="text">The text.</param>
        void ShowLongTimeToast(string text);

        /// <summary>
        /// Hides the system UI.
        /// </summary>
        void HideSystemUI();

        /// <summary>
        /// Shows the system UI.
        /// </summary>
        void ShowSystemUI();

        /// <summary>
        /// Clear App's cache.
        /// </summary>
        void ClearCache();
    }
}
