/*
 * Lets an expression treat a repeating property as a row set. It answers the
 * RowSetReferenceInstruction overrides for row and column counts and for row and cell references.
 * Row references carry the property and a null table in a RowReferenceInfo. A cell read opens a
 * table cell cursor on the property's RepeatGroup, taken from the object's definition. The value
 * comes from the property instance at the requested column.
 */
using AddInContexts;
using App.Bindings;
using App.Definitions;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.Tables;
using AutoCompleteProviders;
using Engine;

namespace App.Inventory {
    internal class RowSetReference : RowSetReferenceInstruction {
        private readonly RepeatingPropertyDefinition repeatingProperty;

        private RepeatingPropertyDefinition RepeatingProperty {
            get {
                return repeatingProperty;
            }
        }

        public RowSetReference(RepeatingPropertyDefinition property, int level) : base(level) {
            repeatingProperty = property;
        }

        protected override object ScopeObject {
            get {
                return this.RepeatingProperty;
            }
        }

        protected override string RowSetName {
            get {
                return this.RepeatingProperty.Name;
            }
        }

        /// <summary>
        /// The group is taken from the original object's definition before objectRunSpace is
        /// switched to its parent, if it has one. Swapping the two lines would look the group up on
        /// the parent.
        /// </summary>
        protected override int RowCount(IRunSpaceContext tokenRunSpace, ElementRunSpace elementRunSpace, ObjectRunSpace objectRunSpace) {
            RepeatGroup group = (RepeatGroup)objectRunSpace.Definition.dVz[this.RepeatingProperty.dup];
            objectRunSpace = objectRunSpace.ParentObjectRunSpace2 ?? objectRunSpace;
            return group.A(tokenRunSpace, objectRunSpace, (ElementRunSpace)null);
        }

        protected override int ColumnCount() {
            // One column for each child definition of the repeating property.
            return this.RepeatingProperty.ChildDefinitions.Count;
        }

        protected override ExpressionValue DoRowSetReferenceOrImplicitRowReference(ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace) {
            return (ExpressionValue)new RowReferenceInfo((Table2)null, this.RepeatingProperty, objectRunSpace, (ElementRunSpace)null);
        }

        protected override ExpressionValue DoExplicitRowReference(ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, int row, int rowToken) {
            RowReferenceInfo info = new RowReferenceInfo((Table2)null, this.RepeatingProperty, objectRunSpace, (ElementRunSpace)null);
            return new ExpressionValue(new ExplicitRow(row, new System.Nullable<int>(rowToken), false, info));
        }

        /// <summary>
        /// Row and column arrive 1-based. Row 2, column 3 opens the cursor at row index 1 and reads
        /// slot index 2.
        /// </summary>
        protected override ExpressionValue DoExplicitRowAndColumnReference(ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, int row, int rowToken, int column, IRunSpaceContext tokenRunSpace, ObjectRunSpace callerRunSpace, ElementRunSpace callerElement, bool flag, IRuleReporter errorReporter) {
            RepeatGroup group = (RepeatGroup)objectRunSpace.Definition.dVz[this.RepeatingProperty.dup];
            objectRunSpace = objectRunSpace.ParentObjectRunSpace2 ?? objectRunSpace;
            using (TableCellCursor cursor = group.A(row - 1, tokenRunSpace, objectRunSpace, (ElementRunSpace)null, DefinitionKind.CRg)) {
                PropertyDefinitionSet definitions = this.RepeatingProperty.ChildDefinitions;
                int columnIndex = column - 1;
                // A column past the child definitions reports the 1-based column, the group name
                // and the column count. Example: column 5 with 4 definitions reports 5.
                if (columnIndex < definitions.Count) {
                    ResolvedSlot<PropertyInstance> slot = cursor.GetSlot<PropertyInstance>(columnIndex);
                    // An empty slot falls through to AnyValue, as does the out-of-range case.
                    if (slot.HasValue()) {
                        return (ExpressionValue)slot.GetValue().A(tokenRunSpace, objectRunSpace, callerElement, elementRunSpace, flag, row - 1);
                    }
                } else {
                    errorReporter.ReportError(string.Format(ResourceStrings.Mm(), (object)(columnIndex + 1), (object)group.Name, (object)definitions.Count), tokenRunSpace, objectRunSpace, elementRunSpace);
                }
            }
            return ExpressionValue.AnyValue;
        }

        public override bool MakesPropertyReference(PropertyDefinition definition) {
            // Comparing as object forces reference identity and bypasses any overloaded equality
            // operator.
            return (object)this.RepeatingProperty == (object)definition;
        }
    }
}
