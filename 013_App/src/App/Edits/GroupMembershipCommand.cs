/*
 * Swaps a table's row set between two lists as one undoable step. The constructor snapshots the
 * table's current rows and property columns. Do fills the table with the snapshot rows and Undo
 * fills it with the rows passed in; each first clears the table and detaches the rows that leave.
 * When keepColumns is false, Do calls G on each snapshot column and Undo clears the scope context.
 */
using App.Model;
using App.Support2;
using App.Tables;
using Commands;
using System.Collections.Generic;

namespace App.Edits
{
    internal class GroupMembershipCommand : IUndoableAction
    {
        private readonly ProjectController controller;

        private readonly Table2 table;

        private readonly bool keepColumns;

        private readonly List<TableRow> newRows;

        private readonly List<TableRow> oldRows;

        private readonly List<PropertyDefinition> oldColumns;

        public GroupMembershipCommand(ProjectController controller, Table2 table, List<TableRow> newRows, bool keepColumns)
        {
            this.controller = controller;
            this.table = table;
            this.keepColumns = keepColumns;
            this.newRows = newRows;
            // Both snapshots are copied into new lists, so later changes to the store's list or to
            // the column set do not alter them.
            this.oldRows = new List<TableRow>(table.GetNameStore().d());
            this.oldColumns = new List<PropertyDefinition>(table.GetScopeContext().GetPropertyColumns());
        }

        internal string GetName()
        {
            return this.table.Name;
        }

        internal int GetCount()
        {
            return this.oldRows.Count;
        }

        public void Do()
        {
            // Three scopes nest here: a long-operation notice when a controller and host window
            // exist, the parent's suspend scope, and the name store's C scope. They are disposed
            // in reverse order.
            using (this.controller?.GetHostWindow()?.NotifyInLongOperation())
            {
                using (this.table.Parent.SuspendScope())
                {
                    using (this.table.GetNameStore().C())
                    {
                        if (!this.keepColumns)
                        {
                            foreach (PropertyDefinition column in this.oldColumns)
                            {
                                this.table.GetScopeContext().G(column);
                            }
                        }
                        this.table.ClearRows();
                        foreach (TableRow row in this.newRows)
                        {
                            // Rows leaving the table get dvn set to null.
                            row.dvn = null;
                        }
                        foreach (TableRow row in this.oldRows)
                        {
                            // Each row entering the table gets a fresh value from D in dvn before
                            // it is added to the store's list.
                            row.dvn = this.table.GetNameStore().D();
                            this.table.GetNameStore().d().Add(row);
                        }
                    }
                }
            }
        }

        public void Undo()
        {
            using (this.controller?.GetHostWindow()?.NotifyInLongOperation())
            {
                using (this.table.Parent.SuspendScope())
                {
                    using (this.table.GetNameStore().C())
                    {
                        this.table.ClearRows();
                        foreach (TableRow row in this.oldRows)
                        {
                            row.dvn = null;
                        }
                        foreach (TableRow row in this.newRows)
                        {
                            row.dvn = this.table.GetNameStore().D();
                            this.table.GetNameStore().d().Add(row);
                        }
                        // Undo clears the scope context after the rows go in, whereas Do handles
                        // the columns before clearing the rows.
                        if (!this.keepColumns)
                        {
                            this.table.GetScopeContext().Clear();
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            // The count shown is the snapshot row count, the same value GetCount returns.
            return string.Format(LocalizedStrings.ImportGridData(), this.oldRows.Count, this.table.Name);
        }
    }
}
