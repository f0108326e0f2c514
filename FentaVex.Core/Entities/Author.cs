/*
 * Site author, holding only the name and address that EntityBase keeps.
 */
namespace FentaVex.Core.Entities
{
    public class Author : EntityBase
    {
    }
}
