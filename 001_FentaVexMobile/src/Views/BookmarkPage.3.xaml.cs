namespace FentaVex.Mobile.Views {
    using FentaVex.Core.Entities;
    using FentaVex.Mobile.ViewModels;
    using Xamarin.CommunityToolkit.Effects;
    using Xamarin.CommunityToolkit.UI.Views;
    using Xamarin.CommunityToolkit.Converters;
    using Xamarin.CommunityToolkit.Behaviors;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class BookmarkPage : ContentPage {
    }
}
