/*
 * Search contracts: a searchable item names itself, its project item and type, maps a key to a
 * name, a display name and a searchable value, and submits itself to an ISearchTarget. A display
 * item exposes text for one result row and raises property change notifications.
 */
using System.ComponentModel;

namespace Licensing
{
    public interface ISearchableItem
    {
        string ProjectItemName();
        string ItemName();
        string ItemTypeName();
        string GetNameForKey(object key);
        string GetDisplayNameForKey(object key);
        string SearchableValueFor(object key);
        void SubmitToSearch(ISearchTarget to, Grids.ModelRecord context);
    }

    public interface IDisplayItem : INotifyPropertyChanged
    {
        /// <summary>
        /// DisplayName attributes supply the captions for these properties wherever ComponentModel
        /// metadata is read.
        /// </summary>
        [DisplayName("Value")]
        string ValueText { get; }
        [DisplayName("Property")]
        string PropertyText { get; }
        [DisplayName("Item Name")]
        string ItemNameText { get; }
        [DisplayName("Item Type")]
        string ItemTypeText { get; }
        [DisplayName("Project Item")]
        string ProjectItemText { get; }
        ISearchableItem GetSearchableObject();
        string GetKeyName();
    }
}
