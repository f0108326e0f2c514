/*
 * Site genre: an address and a name, plus a description that raises no notification.
 */
namespace FentaVex.Core.Entities
{
    public class Genre : EntityBase
    {
        public Genre()
        {
        }

        public Genre(string url, string name)
        {
            Url = url;
            Name = name;
        }

        public string Description { get; set; }
    }
}
