namespace App.Properties
{
    using App.Bindings;
    using App.Definitions;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using App.Tables;
    using AutoCompleteProviders;

    /// <summary>
    /// The group's rows while a model runs, read in the context of a running object: a group that
    /// names a repeat group of the model its object stands in reads that group's value on the
    /// running object (followed up while it names another); the data group of a table reads the
    /// table's rows as the owning object holds them.
    /// </summary>
    internal partial class RepeatGroup
    {
        /// <summary>The group a repeating property makes for a row: its rows' values follow the property's child definitions.</summary>
        public RepeatGroup(RepeatingPropertyDefinition definition, TableRow row)
            : this(definition, row, definition.ChildDefinitions)
        {
        }

        /// <summary>The number of rows the group has for the running object.</summary>
        public int GetRowCount(IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element)
        {
            ObjectRunSpace ownerRunSpace = null;
            Table2 table = ResolveTable(context, objectRunSpace, ref ownerRunSpace, ref element, out string tableName);
            if (table != null)
                return table.FindRowIndex(context, element, ownerRunSpace);
            return ResolveRepeatGroup(objectRunSpace, ref ownerRunSpace)?.Rows.Count ?? 0;
        }

        public int CountRows(IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element) => GetRowCount(context, objectRunSpace, element);

        /// <summary>The group evaluated as a number: its row count for the running object.</summary>
        public int A(IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element) => GetRowCount(context, objectRunSpace, element);

        /// <summary>
        /// The key of the group's rows for the running object: the row holding the group whose rows
        /// are read (this one, or the repeat group it names on the object) with the object run
        /// space it is read on.
        /// </summary>
        public new TableKey A(IRunSpaceContext context, ObjectRunSpace objectRunSpace)
        {
            ObjectRunSpace holder = objectRunSpace;
            RepeatGroup group = ResolveRepeatGroup(objectRunSpace, ref holder);
            return new TableKey(group?.GetRow(), holder);
        }

        /// <summary>
        /// Opens a cursor on the row at the index for the running object, from the run's pool; the
        /// caller disposes it, which hands it back.
        /// </summary>
        public TableCellCursor GetRow(int index, IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, DefinitionKind kind)
        {
            return objectRunSpace.GetRunSpaceContext().GetCursorPool().Rent(this, context, objectRunSpace, element, index, kind);
        }

        public TableCellCursor OpenRow(int index, IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, DefinitionKind kind) => GetRow(index, context, objectRunSpace, element, kind);

        public TableCellCursor GetRowCursor(int index, IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, DefinitionKind kind) => GetRow(index, context, objectRunSpace, element, kind);

        public TableCellCursor A(int index, IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, DefinitionKind kind) => GetRow(index, context, objectRunSpace, element, kind);

        /// <summary>
        /// The table whose rows the group is (the data group of a table), with the object run space
        /// that holds the table's rows and the table's name as read there; null for any other group.
        /// </summary>
        public Table2 ResolveTable(IRunSpaceContext context, ObjectRunSpace objectRunSpace, ref ObjectRunSpace ownerRunSpace, ref ElementRunSpace tableElementRunSpace, out string tableName)
        {
            TableSource source = new TableSource((Owner?.definition as TableDefinition)?.Engine?.GetParentTable(), this, objectRunSpace, tableElementRunSpace, null);
            tableName = source.Table != null ? source.QualifiedName : null;
            if (source.Table != null)
                ownerRunSpace = source.RunSpace;
            return source.Table;
        }

        /// <summary>
        /// The group whose rows are read for the running object: this one, or, for a group naming a
        /// repeat group of the model its object stands in, that group's value on the object (followed
        /// up to the object above while it names another); templateContainer is set to the object it
        /// is read on. Null when the named group is missing.
        /// </summary>
        public RepeatGroup ResolveRepeatGroup(ObjectRunSpace objectRunSpace, ref ObjectRunSpace templateContainer)
        {
            if (!IsAReference() || objectRunSpace == null)
                return this;
            templateContainer = objectRunSpace;
            return (ResolveReference(objectRunSpace.Definition) as RepeatGroup)?.ResolveRepeatGroup(objectRunSpace.ParentObjectRunSpace2, ref templateContainer);
        }
    }
}
