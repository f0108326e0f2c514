namespace FentaVex.Mobile.Views {
    using FentaVex.Core.Entities;
    using FentaVex.Mobile.ViewModels;
    using Xamarin.CommunityToolkit.Effects;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class BookmarkPage : ContentPage {
    }
}
