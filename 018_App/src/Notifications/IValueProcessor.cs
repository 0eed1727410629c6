/*
 * IValueProcessor prepares against an element, then evaluates it with a restore handle.
 * IListRestorer issues opaque object handles for a list or list item being removed, and later
 * takes each handle back along with the restored list, index and item.
 */
namespace Notifications
{
    internal interface IValueProcessor
    {
        void Prepare(App.Processing.FacilityElement pElement);
        object Evaluate(App.Processing.FacilityElement pElement, object pRestoreHandle);
    }

    internal interface IListRestorer
    {
        object RestoreHandleForListRemoving(ParameterGrid.qn pList);
        void ListRestored(ParameterGrid.qn pList, object pRestoreHandle);
        object RestoreHandleForListItemRemoving(ParameterGrid.qn pList, Outflow.OS pItem);
        void ListItemRestored(ParameterGrid.qn pList, int pIndex, Outflow.OS pItem, object restoreHandle);
    }
}
