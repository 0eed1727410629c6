/*
 * Defines a table-reference column whose default string is NullString and whose data format is
 * List. Each row's cell is a CellReferenceEvaluator. The value choices come from a
 * TableValueProvider that lists NullString first.
 */
using App.Model;
using AddInContexts;
using App.Expressions2;
using Targets;

namespace App.Tables
{
    [Dorvetec.Containers.PropertyDefinitionName("TableProperty")]
    internal class TableProperty : PropertyDefinition, GalteZa.ITableReferencePropertyDefinition, GalteZa.ITableReferenceTableColumn
    {
        public TableProperty(string name) : base(name)
        {
            DefaultString = NullString;
            duY = Dorvetec.DataFormat.List;
        }

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new CellReferenceEvaluator(this, row);
        }
        public override string GetGridObjectClassName()
        {
            return ResourceStrings.anQ();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.anq();
        }

        /// <summary>
        /// A new provider is built on every read.
        /// </summary>
        internal override IValueSource ValueProvider
        {
            get
            {
                return new TableValueProvider(NullString);
            }
        }
    }
}
