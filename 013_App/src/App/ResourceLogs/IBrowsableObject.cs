namespace App.ResourceLogs
{
    using System;
    using System.Drawing;
    using AgentPopulations;
    using App.Commands;

    /// <summary>
    /// An item that a library or symbol browser shows: its name, category, description and tags, a
    /// thumbnail, and the object the property grid shows when it is selected.
    /// </summary>
    internal interface IBrowsableObject
    {
        string Name { get; }

        string Category { get; }

        string Description { get; }

        Guid UniqueID { get; }

        NamedArguments[] Tags { get; }

        bool IsEditable { get; }

        global::PropertyGrid.IGridObject PropertyGridObject { get; }

        Image GetThumbnail(IHostProvider hostProvider, int width, int height);
    }
}
