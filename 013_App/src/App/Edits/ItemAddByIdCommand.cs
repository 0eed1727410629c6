/*
 * Creates a file connection from an id as an undoable step. The first Do creates it, and Undo
 * records its position and removes it. A redo reinserts that same connection object at the
 * recorded position.
 */
using App.Facility;
using App.FunctionBases;
using App.Support2;
using Commands;
using System;

namespace App.Edits
{
    internal class ItemAddByIdCommand : IUndoableAction
    {
        private readonly FacilityModel model;
        private readonly Guid id;
        private readonly string name;
        private FileConnection connection;
        private int? removedIndex;

        public ItemAddByIdCommand(FacilityModel model, Guid id, string name)
        {
            this.model = model;
            this.id = id;
            this.name = name;
        }

        public void Do()
        {
            // Reinserting needs both a recorded position and an existing connection; otherwise a
            // new connection is created from id.
            if (removedIndex.HasValue && connection != null)
            {
                model.GetFileConnections().Insert(removedIndex.Value, connection);
            }
            else
            {
                connection = model.GetFileConnections().CreateConnection(id);
            }
        }

        public void Undo()
        {
            // With no connection, Undo changes nothing and removedIndex keeps its previous value.
            if (connection != null)
            {
                removedIndex = model.GetFileConnections().IndexOf(connection);
                model.GetFileConnections().Remove(connection);
            }
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.CreateFileStore(), name);
        }
    }
}
