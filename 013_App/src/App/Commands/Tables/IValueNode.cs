namespace App.Commands.Tables
{
    using App.ViewStates;

    /// <summary>
    /// A node of the watch and debug trees: a name, the kind of value it shows, and whether its value
    /// changed. The tree asks each node to update its value when the run moves on.
    /// </summary>
    internal interface IValueNode
    {
        string Name { get; }

        ColumnKind Type { get; }

        /// <summary>True when the last update changed the value (the tree shows it highlighted).</summary>
        bool ValueChanged { get; }

        void UpdateValue(bool forceUpdate);
    }
}
