using FentaVex.Mobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FentaVex.Mobile.ViewModels;
using FentaVex.Core.Entities;

namespace FentaVex.Mobile.Views
{
    public partial class DiscoverPage : ContentPage
    {
    }
}
