/*
 * A filter options type with no members and an empty constructor.
 */
namespace SelraVik.Models
{
    public class FilterOptions
    {
        public FilterOptions()
        {}
    }
}
