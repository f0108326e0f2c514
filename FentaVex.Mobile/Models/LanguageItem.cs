/*
 * Pairs a Language entity with the name shown for it.
 */
using FentaVex.Core.Entities;

namespace FentaVex.Mobile.Models
{
    public class LanguageItem
    {
        public LanguageItem(Language language, string displayName)
        {
            Language = language;
            DisplayName = displayName;
        }
        public Language Language { get; set; }
        public string DisplayName { get; set; }
    }
}
