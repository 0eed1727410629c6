namespace App.ResourceLogs
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// An item of the project tree (the project, its models, experiments, folders, symbols): its
    /// name and icon, its parent and its ordered sub-items. Disposing it lets go of what it listens to.
    /// </summary>
    internal interface ITreeItem : IDisposable
    {
        string Name { get; }

        IList<ITreeItem> SubItems { get; }

        Image Icon { get; }

        ITreeItem ParentID { get; }

        /// <summary>Moves one of this item's sub-items to the given position.</summary>
        void SetSubItemIndex(ITreeItem item, int index);
    }
}
