using AutoCompleteProviders;
using App.Expressions3;
using App;
using App.Elements;
using App.Tables;
using App.Facility;
using Engine;
using PropertyGrid;
using AddInContexts;
using App.Model;

namespace App.Properties
{
    class IGanttRowInfo : PropertyInstance
    {
        /// <summary>
        /// Set only by CompileValue after a successful lookup, and reset to null at the start of
        /// every compile.
        /// </summary>
        TableRow foreignRow;

        public IGanttRowInfo
            (ForeignKeyProperty definition, TableRow row)
            :
            base(definition, row)
        {
        }

        public TableRow GetRecordSet()
        {
            return foreignRow;
        }

        /// <summary>
        /// Pairs the parent table with the cached row's dvP. Returns SortKey.Empty when no row is
        /// cached or the parent table is null.
        /// </summary>
        public SortKey GetKeyReference()
        {
            if (foreignRow != null)
            {
                Table2 table = (Bv() as ForeignKeyProperty).ParentTable;
                if (table != null)
                {
                    return new SortKey(table, foreignRow.dvP);
                }
            }
            return SortKey.Empty;
        }

        public TableRow bh() => GetRecordSet();

        public SortKey bI() => GetKeyReference();

        protected override Dorvetec.PropertyGridFeel DefaultFeelName
        {
            get
            {
                return Dorvetec.PropertyGridFeel.list;
            }
        }

        /// <summary>
        /// Once a row is resolved, the getter shows that row's ParentColumn cell rather than the
        /// stored key text. Otherwise it returns the base HXJ. The setter writes base.HXJ directly.
        /// </summary>
        public override string StringValue
        {
            get
            {
                ForeignKeyProperty property = Bv() as ForeignKeyProperty;
                if (property != null
                    &&
                    property.ParentTable != null
                    &&
                    property.ParentColumn != null
                    &&
                    foreignRow != null)
                {
                    return foreignRow[property.ParentColumn.dup].HXJ;
                }
                return base.HXJ;
            }
            set
            {
                base.HXJ = value;
            }
        }

        public override string CompileValue()
        {
            bc();
            // Cleared before anything else so that an empty value or a failed lookup never leaves
            // the row from an earlier value in place.
            foreignRow = null;
            o(HXF);
            // For the empty case, a null result means no error. When the definition's
            // RequiredValue is set, ResourceStrings.MC() is returned instead.
            if (n(null))
            {
                if (Bv().RequiredValue)
                {
                    return ResourceStrings.MC();
                }
                return null;
            }
            ForeignKeyProperty property = Bv() as ForeignKeyProperty;
            if (property.ParentTable != null && property.ParentColumn != null)
            {
                // The stored text goes through the parent column's ToKeyValue before the search,
                // so B is given the column's key form.
                string keyValue = property.ParentColumn.ToKeyValue(HXF);
                TableRow row = property.ParentTable.B(property.ParentColumn,keyValue);
                if (row != null)
                {
                    foreignRow = row;
                    return null;
                }
            }
            // Reached when the parent table or column is null, or when no row matches the key.
            return ResourceStrings.Es();
        }

        public override void UpdateForParentObjectTableChange(Table2 table, ChangeKind kind)
        {
            // Only a CgB change to the parent table itself triggers I(null). Every other table
            // change goes to the base handler.
            if (((Bv() as ForeignKeyProperty).ParentTable == table) && (kind == ChangeKind.CgB))
            {
                I(null);
                return;
            }
            base.UpdateForParentObjectTableChange(table, kind);
        }

        public override void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind kind)
        {
            ForeignKeyProperty property = Bv() as ForeignKeyProperty;
            if ((property.ParentTable == table) && (property.ParentColumn == column) && (kind == ChangeKind.CgB))
            {
                I(null);
                return;
            }
            base.UpdateForParentObjectTableColumnChange(table, column, kind);
        }

        public override void UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, ChangeKind kind)
        {
            ForeignKeyProperty property = Bv() as ForeignKeyProperty;
            // This is narrower than the column check: the key must belong to the parent column,
            // and the changed row must be the exact row cached in foreignRow.
            if ((property.ParentTable == table) && (property.ParentColumn == key.Bv()) && (foreignRow == row) && (kind == ChangeKind.CgB))
            {
                I(null);
                return;
            }
            base.UpdateForParentObjectTableKeyChange(table, row, key, kind);
        }
        
        protected override ExpressionValue GetValueCore
            (IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace otherElement, bool strict)
        {
            ForeignKeyProperty property = Bv() as ForeignKeyProperty;
            if (property != null && property.ParentTable != null && property.ParentColumn != null)
            {
                if (foreignRow != null)
                {
                    // Evaluates the referenced row's cell rather than this property's own text,
                    // passing -1 as the final argument.
                    return
                        (ExpressionValue)foreignRow[property.ParentColumn.dup].A
                            (context, objectRunSpace, element, otherElement, strict, -1);
                }
                else if (property.HXE != null)
                {
                    // When no row was resolved but HXE is set, the result is an ExpressionValue
                    // built from a null ElementRunSpace instead of the base result.
                    return new ExpressionValue((ElementRunSpace)null);
                }
            }
            return base.GetValueCore(context, objectRunSpace, element, otherElement, strict);
        }
    }
}
