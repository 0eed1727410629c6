/*
 * Represents one row result of a table element: it reports whether a target is set, gets its
 * hierarchical name from the table's row naming, and copies values position by position from
 * another row.
 */
using App.Modeling;
using App.Resolving;
using Harvesting;
using ObjectRuntime;
using EvaluationResult = App.Elements.ElementRunSpace;
using Destination = App.Facility.ObjectRunSpace;

namespace Shapes
{
    internal class TableRowData : EvaluationResult
    {
        public TableRowData(Destination destination, ElementOwner owner, ItemInfo itemInfo) : base(destination, owner, itemInfo)
        {
        }

        public bool HasTarget()
        {
            return Target != null;
        }

        public override string HierarchicalName
        {
            get
            {
                // Requires the element's definition to be a TableDefinition, because the as-cast
                // otherwise yields null and the chained call throws.
                return (Element.Definition as TableDefinition).GetTable().GetRowNaming().GetHierarchicalName(Target, this);
            }
        }

        internal void CopyFrom(TableRowData source)
        {
            // Copies only when both rows hold the same number of values; otherwise the row stays
            // unchanged and no error is raised.
            if (Values.Length == source.Values.Length)
            {
                for (var i = 0; i < Values.Length; i++)
                {
                    ModelValue target = Values[i];
                    ModelValue value = source.Values[i];
                    target.CopyFrom(value);
                }
            }
        }
    }
}
