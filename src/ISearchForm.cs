/*
 * Marker interface with no members; BaseSearchForm implements it.
 */
namespace torrelio
{
    public interface ISearchForm
    {
    }
}
