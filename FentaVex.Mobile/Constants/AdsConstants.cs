using System.Collections.Generic;

namespace FentaVex.Mobile.Constants
{
    public static class AdsConstants
    {
        /// <summary>
        /// Words that describe what the user reads now, for the banners to match.
        /// </summary>
        public static List<string> Keywords { get; set; } = new List<string>();
    }
}
