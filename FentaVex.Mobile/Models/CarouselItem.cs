/*
 * Plain pairing of a title with the view a carousel shows.
 */
using Xamarin.Forms;

namespace FentaVex.Mobile.Models
{
    public class CarouselItem
    {
        public string Title { get; set; }
		public ContentView View { get; set; }
    }
}
