/*
 * Removes a row, chosen by name, from a list definition as an undoable step. Do searches for the
 * row each time it runs, records its position and hands the row to B. Undo hands the same row and
 * position to A.
 */
using App.Model;
using App.Properties;
using App.Support2;
using Commands;
using Csv;

namespace App.EditHelpers
{
    internal class FindAndRemoveItemCommand : IUndoableAction
    {
        private ListDefinition listDefinition;

        private string name;

        private int index;

        private TableRow row;

        public FindAndRemoveItemCommand(ListDefinition listDefinition, string name)
        {
            this.listDefinition = listDefinition;
            this.name = name;
        }

        public void Do()
        {
            row = null;
            var rows = listDefinition.bW().HXN;
            for (int i = 0; i < rows.Count; i++)
            {
                TableRow candidate = rows[i];
                // The first cell's HXJ is compared with name through NameComparer.a, and the scan
                // stops at the first row that matches.
                if (NameComparer.a(candidate[0].HXJ, name))
                {
                    row = candidate;
                    break;
                }
            }
            // The position is read before B is called, so Undo gets the index the row had before
            // it was removed.
            index = listDefinition.bW().HXN.IndexOf(row);
            listDefinition.bW().B(row);
        }

        public void Undo()
        {
            listDefinition.bW().A(index, row);
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.RemoveFromList(), (object)name, (object)listDefinition.InstanceName);
        }
    }
}
