using FentaVex.Mobile.Views.Controls;
using System;

namespace FentaVex.Mobile.Services
{
    /// <summary>
    /// Both Show methods return a bool, so callers must check the result to know whether an ad was
    /// actually shown.
    /// </summary>
    public interface IAdsService
    {
        /// <summary>
        /// Preload banner
        /// </summary>
        void PreloadBanner(AdsView.Sizes size);
        /// <summary>
        /// Clear preloaded banner
        /// </summary>
        void ClearPreloadedBanner();
        /// <summary>
        /// Show an interstitial ad.
        /// </summary>
        bool ShowInterstitialAd();

        /// <summary>
        /// Showing the incentive ad.
        /// </summary>
        bool ShowRewardAd(Action onEarnedReward);
    }
}
