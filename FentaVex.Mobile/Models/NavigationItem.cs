/*
 * Menu entry data: a title, a font icon and a navigation target.
 */
namespace FentaVex.Mobile.Models
{
    public class NavigationItem
    {
        public string Title { get; set; }
        public string FontIcon { get; set; }
        public string NavigationTo { get; set; }
    }
}
