/*
 * Defines the option sets for app language, which chapters to download, and when to preload, with
 * each preload choice tagged by a DisplayString key for its label.
 */
using Prism.Mvvm;
using FentaVex.Core.Common;

namespace FentaVex.Mobile.Models
{
    public enum Language
    {
        System,
        VI,
        EN
    }

    public enum DownloadOption
    {
        All,
        Unread,
        FromLastUnread
    }

    public enum PreloadMode
    {
        [DisplayString("PreloadMode_Disable")]
        Disable,
        [DisplayString("PreloadMode_WifiOnly")]
        WifiOnly,
        [DisplayString("PreloadMode_Always")]
        Always
    }
}
