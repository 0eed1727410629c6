/*
 * Receives a searchable item, its key and a model record as context.
 */
namespace Licensing
{
    public interface ISearchTarget
    {
        void SetSearchItem(ISearchableItem objSearchableObject, object key, Grids.ModelRecord objSearchContext);
    }
}
