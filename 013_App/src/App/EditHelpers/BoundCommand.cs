/*
 * Wraps an export-binding change on a table or a log as an undoable action. Do keeps what the
 * target's binding call returns in savedBinding, and Undo passes that same object to the matching
 * restore method, so Do must run before Undo.
 */
using Commands;

namespace App.EditHelpers
{
    internal class BoundCommand : IUndoableAction
    {
        private readonly App.Tables.Table2 table;
        private readonly App.Elements.ExportableLogBase log;
        /// <summary>
        /// Stays null until Do runs.
        /// </summary>
        private object savedBinding;

        private App.Tables.Table2 GetTable() => table;
        private App.Elements.ExportableLogBase GetLog() => log;
        private object GetSavedBinding() => savedBinding;
        private void SetSavedBinding(object value) => savedBinding = value;

        public BoundCommand(App.Tables.Table2 table)
            : this(table, null)
        {
        }

        public BoundCommand(App.Elements.ExportableLogBase log)
            : this(null, log)
        {
        }

        /// <summary>
        /// Each public constructor passes null for the other target, so at most one is set; a table
        /// would take precedence in every method.
        /// </summary>
        private BoundCommand(App.Tables.Table2 table, App.Elements.ExportableLogBase log)
        {
            this.table = table;
            this.log = log;
        }

        public void Do()
        {
            if (GetTable() != null)
            {
                SetSavedBinding(GetTable().SaveExportBindingState());
                return;
            }

            if (GetLog() != null)
            {
                // Removes the log's currently active export binding, keeping RemoveBinding's
                // result for Undo.
                SetSavedBinding(GetLog().RemoveBinding(GetLog().GetActiveExportBinding()));
            }
        }

        public void Undo()
        {
            if (GetTable() != null)
            {
                GetTable().RestoreExportBinding(GetSavedBinding());
                return;
            }

            if (GetLog() != null)
            {
                GetLog().RestoreBinding(GetSavedBinding());
            }
        }

        public override string ToString()
        {
            if (GetTable() != null)
            {
                // The format string receives the type label and the item's name.
                return string.Format(App.Support2.LocalizedStrings.ActionUnbindExternalDataFromItem(), App.Support2.LocalizedStrings.TableTypeLabel(), GetTable().Name);
            }

            if (GetLog() != null)
            {
                return string.Format(App.Support2.LocalizedStrings.ActionUnbindExternalDataFromItem(), App.Support2.LocalizedStrings.LogTypeLabel(), GetLog().Name);
            }

            // Fallback label when both targets are null.
            return "Unbind data";
        }
    }
}
