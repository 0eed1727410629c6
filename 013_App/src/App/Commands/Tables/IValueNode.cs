namespace App.Commands.Tables
{
    using System.Collections.Generic;
    using App.ViewStates;

    /// <summary>
    /// A node of the watch and debug trees: a name, its current value as text, and its child nodes.
    /// The tree asks each node to update its value when the run moves on.
    /// </summary>
    internal interface IValueNode
    {
        string Name { get; }

        string Value { get; }

        /// <summary>The value as the watch tree shows it in its value column.</summary>
        string DisplayValue { get; }

        IList<IValueNode> Items { get; }

        /// <summary>The child nodes as the watch tree lists them (null when there are none).</summary>
        IList<IValueNode> Children { get; }

        ColumnKind Type { get; }

        /// <summary>True when the last update changed the value (the tree shows it highlighted).</summary>
        bool ValueChanged { get; }

        void UpdateValue(bool forceUpdate);
    }
}
