/*
 * Exposes a RowSet definition as a property during statement verification. References can point to
 * the whole row set, to one row, or to a single row-and-column cell. Row counts and cell lookups
 * go through the table reference property that the holder stores under the row set's
 * RowSetPropertyName, and they use the outer source when one exists. Row and column arguments
 * arrive 1-based and are turned into 0-based indices before use.
 */
using App.Model;
using System;

using Dorvetec.SMX.Scope;
using Dorvetec.SMX.Discrete;

using static Dorvetec.SMX.Value.Statics;
using Dorvetec.SMX.Values;
using Dorvetec.SMX.Elements;
using Dorvetec.SMX.Interfaces;
using Dorvetec.SMX.PropertyDefinitions;
using Dorvetec.SMX.Time;
using Dorvetec.SMX.Updateable;
using App.Bindings;
using App.Facility;
using PropertyGrid;

namespace Dorvetec.SMX.Properties
{
    class RowSetProperty : PropertyHolderProperty
    {
        /// <summary>
        /// The definition this property wraps; it also serves as the scope object and as the
        /// identity checked by MakesPropertyReference.
        /// </summary>
        private readonly RowSet m_rowSet;
        protected RowSet TheRowSet => m_rowSet;

        public RowSetProperty(RowSet definition, int columnCount)
            : base(columnCount)
        {
            m_rowSet = definition;
        }

        protected override object ScopeObject => TheRowSet;

        #region Statement verification
        protected override string RowSetName => TheRowSet.Name;
        protected override int RowCount(IStatementVerificationContext context, PropertyReference property, PropertyReferenceSource source)
        {
            // The holder's data property under RowSetPropertyName must be a
            // TableReferenceProperty, or this cast throws.
            TableReferenceProperty tableProp = (TableReferenceProperty)source.PropertyHolder.DataProperties[TheRowSet.RowSetPropertyName];

            // When the reference is nested, rows are counted against the enclosing source; at the
            // top level the given source is used unchanged.
            source = source.OuterSource ?? source;
            return tableProp.RowCount(context, source, null);
        }

        protected override int ColumnCount()
        {
            return TheRowSet.Columns.Count;
        }
        protected override PropertyReferenceResult DoRowSetReferenceOrImplicitRowReference(PropertyReferenceSource source, PropertyReference property)
        {
            return new RowSetPropertyReferenceResult(null, TheRowSet, source, null);
        }

        protected override PropertyReferenceResult DoExplicitRowReference(PropertyReferenceSource source, PropertyReference property, int explicitRow, int column)
        {
            RowSetPropertyReferenceResult rsprResult = new RowSetPropertyReferenceResult(null, TheRowSet, source, null);
            // The explicit row and column are wrapped around a row-set result, so the cell is
            // resolved later through an implicit-column reference.
            return new PropertyReferenceResult(new ImplicitColumnPropertyReference(explicitRow, column, false, rsprResult));
        }

        protected override PropertyReferenceResult DoExplicitRowAndColumnReference(PropertyReferenceSource source, PropertyReference property, int row, int columnIndex, int column,
            IStatementVerificationContext context, PropertyReferenceSource callContext, PropertyReference callProperty, bool addRunEvent,
            ErrorReporter errorReporter)
        {
            var tableProp = (TableReferenceProperty)source.PropertyHolder.DataProperties[TheRowSet.RowSetPropertyName];
            source = source.OuterSource ?? source;

            using RowScope rowScope = tableProp.EnsureRow(row - 1, context, source, null);
            // The row scope above was taken for the 0-based row, so row 3 reads index 2. It is
            // disposed when the method returns, after the cell value has been read.
            ColumnBase col = TheRowSet.Columns;
            var colIndex = column - 1;
            // With 3 columns, column 3 gives index 2 and passes, while column 4 gives index 3 and
            // is reported as an error.
            if (colIndex < col.Count)
            {
                RowScopeValue<PropertyInstance> temp = rowScope.Get<PropertyInstance>(colIndex);
                // An empty cell falls through to InvalidResult without reporting any error.
                if (temp.HasValue)
                {
                    return temp.Value.PropertyReferenceValue(context, source, callProperty, property, addRunEvent, row - 1);
                }
            }
            else
            {
                // The message shows the 1-based column number, the table property's name and the
                // number of columns available.
                errorReporter.ReportError(string.Format(ResMan.GetString("RowSetProperty_theColumnDoesntExistMessage"), colIndex + 1, tableProp.Name, col.Count), context, source, property);
            }
            return PropertyReferenceResult.InvalidResult;
        }
        #endregion

        /// <summary>
        /// Matches only when the given definition is this very RowSet object, compared by reference
        /// rather than by name.
        /// </summary>
        public override bool MakesPropertyReference(PropertyDefinition property)
        {
            return ReferenceEquals(TheRowSet, property);
        }
    }
}
