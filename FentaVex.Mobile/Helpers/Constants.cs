namespace FentaVex.Mobile.Helpers
{
    /// <summary>
    /// Glyphs of the material design icon font.
    /// </summary>
    public static class Constants
    {
        public const string IconDeletePermanentlyOutline = "\U000F0A7A";
    }
}
