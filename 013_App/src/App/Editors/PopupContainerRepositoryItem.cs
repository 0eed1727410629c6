using DevExpress.XtraEditors.Repository;

namespace App.Editors
{
    /// <summary>
    /// The editor of a ribbon edit item that drops down a popup container.
    /// </summary>
    internal class PopupContainerRepositoryItem : RepositoryItemPopupContainerEdit
    {
    }
}
