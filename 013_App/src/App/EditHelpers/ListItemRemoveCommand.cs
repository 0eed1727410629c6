/*
 * Removes a file connection from the model's connection list as an undoable step and puts it back
 * at its old position on undo.
 */
using App.Facility;
using App.FunctionBases;
using App.Support2;
using Commands;

namespace App.EditHelpers
{
    internal class ListItemRemoveCommand : IUndoableAction
    {
        private readonly FileConnection connection;
        private readonly FacilityModel model;
        private readonly int index;

        private FileConnection GetConnection()
        {
            return this.connection;
        }

        private FacilityModel GetModel()
        {
            return this.model;
        }

        public ListItemRemoveCommand(FileConnection connection, FacilityModel model)
        {
            this.connection = connection;
            this.model = model;
            // The position is fixed when the command is built, not when Do runs. A connection at
            // index 3 at construction is therefore reinserted at 3 by Undo.
            this.index = this.GetModel().GetFileConnections().IndexOf(this.GetConnection());
        }

        public void Do()
        {
            this.GetModel().GetFileConnections().Remove(this.GetConnection());
        }

        public void Undo()
        {
            this.GetModel().GetFileConnections().Insert(this.index, this.GetConnection());
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.RemoveFileStore(), (object)this.GetConnection().Name);
        }
    }
}
