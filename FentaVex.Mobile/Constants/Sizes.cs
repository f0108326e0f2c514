namespace FentaVex.Mobile.Constants
{
    /// <summary>
    /// Screen size in device-independent units, set by the platform at start.
    /// </summary>
    public static class Sizes
    {
        public static double DeviceWidth { get; set; } = 360;
        public static double DeviceHeight { get; set; } = 640;
    }
}
