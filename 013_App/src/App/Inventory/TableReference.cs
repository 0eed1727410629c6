/*
 * Lets an expression treat a Table2 as a row set, optionally prefixed by a keyword. Row and cell
 * references carry the table in a RowReferenceInfo. The element run space is included only when a
 * keyword was given. A cell read resolves the explicit row and either evaluates a property at the
 * column or returns a state value. Columns beyond the table's property definitions address the row
 * element's StateRunSpaces. BareTable and InfixPrefix expose the table and keyword to callers that
 * format or inspect the reference.
 */
using AddInContexts;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.Tables;
using AutoCompleteProviders;
using Engine;

namespace App.Inventory {
    internal class TableReference : RowSetReferenceInstruction {
        private readonly Table2 table;

        private readonly string keyword;

        private Table2 Table {
            get {
                return table;
            }
        }

        private string Keyword {
            get {
                return keyword;
            }
        }

        /// <summary>
        /// A null keyword means the reference was written without one. That drops the element run
        /// space from row references and keeps the base infix prefix.
        /// </summary>
        private bool HasKeyword {
            get {
                return Keyword != null;
            }
        }

        public TableReference(Table2 table, string candidateKeyword, int level) : base(level) {
            this.table = table;
            keyword = candidateKeyword;
        }

        protected override object ScopeObject {
            get {
                return this.Table;
            }
        }

        protected override string RowSetName {
            get {
                return this.Table.Name;
            }
        }

        protected override int RowCount(IRunSpaceContext tokenRunSpace, ElementRunSpace elementRunSpace, ObjectRunSpace objectRunSpace) {
            return this.Table.FindRowIndex(tokenRunSpace, elementRunSpace, objectRunSpace);
        }

        protected override int ColumnCount() {
            // Columns are the table's property definitions followed by a further bF() columns,
            // which the cell lookup serves from state run spaces.
            return this.Table.GetScopeContext().GetPropertyDefinitionCount() + this.Table.GetScopeContext().bF();
        }

        protected override ExpressionValue DoRowSetReferenceOrImplicitRowReference(ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace) {
            return (ExpressionValue)new RowReferenceInfo(this.Table, (RepeatingPropertyDefinition)null, objectRunSpace, this.HasKeyword ? elementRunSpace : null);
        }

        protected override ExpressionValue DoExplicitRowReference(ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, int row, int rowToken) {
            RowReferenceInfo info = new RowReferenceInfo(this.Table, (RepeatingPropertyDefinition)null, objectRunSpace, this.HasKeyword ? elementRunSpace : null);
            return new ExpressionValue(new ExplicitRow(row, new System.Nullable<int>(rowToken), false, info));
        }

        /// <summary>
        /// Example with 4 property definitions: column 2 gives columnIndex 1, a property read.
        /// Column 6 gives columnIndex 5 and stateIndex 1, a state read, if the sum allows it.
        /// </summary>
        protected override ExpressionValue DoExplicitRowAndColumnReference(ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, int row, int rowToken, int column, IRunSpaceContext tokenRunSpace, ObjectRunSpace callerRunSpace, ElementRunSpace callerElement, bool flag, IRuleReporter errorReporter) {
            RowReferenceInfo info = new RowReferenceInfo(this.Table, (RepeatingPropertyDefinition)null, objectRunSpace, this.HasKeyword ? elementRunSpace : null);
            ExplicitRow explicitRow = new ExplicitRow(row, new System.Nullable<int>(rowToken), false, info);
            int columnIndex = column - 1;
            if (columnIndex < this.Table.GetScopeContext().GetPropertyDefinitionCount()) {
                using (ElementResolver resolver = explicitRow.ResolveRow(tokenRunSpace, callerRunSpace, callerElement, new System.Nullable<int>(columnIndex), errorReporter)) {
                    // When resolver.A() is null, an error naming the row number and table is
                    // reported and AnyValue is returned.
                    if (resolver.A() != null) {
                        return (ExpressionValue)resolver.A()[columnIndex].A(tokenRunSpace, objectRunSpace, callerElement, elementRunSpace, flag, resolver.B());
                    }
                    errorReporter.ReportError($"Could not resolve row {row} to a valid row in table '{this.Table.Name}'", tokenRunSpace, callerRunSpace, elementRunSpace);
                }
            } else if (columnIndex < this.Table.GetScopeContext().GetPropertyDefinitionCount() + this.Table.GetScopeContext().bF() && objectRunSpace != null) {
                ElementRunSpace rowRunSpace = explicitRow.ResolveElement(tokenRunSpace, callerRunSpace, callerElement, errorReporter);
                int stateIndex = columnIndex - this.Table.GetScopeContext().GetPropertyDefinitionCount();
                StateRunSpace state;
                if (rowRunSpace == null) {
                    state = null;
                } else {
                    state = rowRunSpace.StateRunSpaces[stateIndex];
                }
                // A row that resolves to no element, or a missing state, yields AnyValue rather
                // than an error.
                if (state == null) {
                    return ExpressionValue.AnyValue;
                }
                return state.ExpressionValue;
            }
            return ExpressionValue.AnyValue;
        }

        /// <summary>
        /// The table is returned only for a plain reference with no parameters and no keyword. Any
        /// parameter or keyword gives null.
        /// </summary>
        internal Table2 BareTable {
            get {
                if (ParameterCount == 0 && Keyword == null) {
                    return this.Table;
                }
                return null;
            }
        }

        public override bool MakesTableReference(Table2 other) {
            return (object)this.Table == (object)other;
        }

        /// <summary>
        /// With a keyword, the prefix is the keyword and a dot, for example "Rows."; without one
        /// the base prefix is kept.
        /// </summary>
        protected override string InfixPrefix {
            get {
                if (Keyword == null) {
                    return base.InfixPrefix;
                }
                return string.Concat(Keyword, ".");
            }
        }
    }
}
