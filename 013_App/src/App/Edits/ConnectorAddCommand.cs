/*
 * Creates a data importer in the model by id as an undoable step. The first Do creates it, and
 * Undo records its position and removes it. A redo reinserts that same importer object at the
 * recorded position rather than creating another.
 */
using App.Facility;
using App.Properties;
using App.Support2;
using Commands;
using System;

namespace App.Edits
{
    internal class ConnectorAddCommand : IUndoableAction
    {
        private readonly FacilityModel model; // target model

        private readonly Guid id;

        private readonly string name;

        private int? removedIndex; // position if removed

        private DataImporter importer;

        public ConnectorAddCommand(FacilityModel model, Guid id, string name)
        {
            this.model = model;
            this.id = id;
            this.name = name;
        }

        public void Do()
        {
            // removedIndex stays null until the first Undo, so a value here marks a redo. An
            // importer at index 2 when undone goes back to index 2.
            if (removedIndex.HasValue)
            {
                model.GetImportDataConnectors().Insert(removedIndex.Value, importer);
            }
            else
            {
                importer = model.GetImportDataConnectors().A(id);
            }
        }

        public void Undo()
        {
            removedIndex = model.GetImportDataConnectors().IndexOf(importer);
            model.GetImportDataConnectors().Remove(importer);
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.CreateGridDataImporter(), name);
        }
    }
}
