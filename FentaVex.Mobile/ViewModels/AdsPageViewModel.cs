/*
 * View model for the ads page; it holds no state, no commands and no logic.
 */
using Prism.Mvvm;
using FentaVex.Mobile.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FentaVex.Mobile.ViewModels
{
    public class AdsPageViewModel : BindableBase
    {
        public AdsPageViewModel()
        {
        }
    }
}
