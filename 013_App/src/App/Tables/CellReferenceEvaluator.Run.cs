using App.Definitions;
using App.Facility;
using App.Properties;
using AutoCompleteProviders;

namespace App.Tables
{
    internal partial class CellReferenceEvaluator
    {
        /// <summary>
        /// The rows the value names for the running object: a table of the model the property's
        /// object stands in, else that model's repeat group as the object holds it.
        /// </summary>
        public TableSource ResolveTableSource(IRunSpaceContext context, ObjectRunSpace objectRunSpace)
        {
            Table2 table = HXm?.GetTables().FindTableGroup(HXJ).GetFirst();
            RepeatGroup group = table == null ? ResolveReference(objectRunSpace?.Definition) as RepeatGroup : null;
            return new TableSource(table, group, objectRunSpace, null, null);
        }

        public new TableSource A(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => ResolveTableSource(context, objectRunSpace);
    }
}
