using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Resources
{
    /// <summary>
    /// The text of a string resource key in the display language, e.g. {res:Translate Setting_Language}.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider) =>
            StringResources.ResourceManager.GetString(Text, StringResources.Culture) ?? Text;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
