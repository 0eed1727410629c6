namespace App.ResourceLogs
{
    /// <summary>
    /// The control that shows the project tree, as the tree's model drives it.
    /// </summary>
    internal interface ITreeView
    {
        /// <summary>Moves the item to the given position among its parent's sub-items.</summary>
        void SetItemParentIndex(ITreeItem item, int index);

        void EnsureItemVisible(ITreeItem item);

        void ExpandItem(ITreeItem item);

        void ClearSelection();

        /// <summary>Told once the tree holds a newly opened project.</summary>
        void ProjectLoaded();
    }
}
