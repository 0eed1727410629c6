/*
 * Creates a grid data exporter in the model by id as an undoable step. The first Do creates it
 * through the exporter list's A, and Undo records its position and removes it. A redo reinserts
 * that same exporter object at the recorded position.
 */
using App.Facility;
using App.Properties;
using App.Support2;
using Commands;
using System;

namespace App.Edits
{
    internal class FlowItemAddCommand : IUndoableAction
    {
        private readonly FacilityModel model; // target model

        private readonly Guid id;

        private readonly string name;

        private int? removedIndex; // position if removed

        private GridDataExporter exporter;

        public FlowItemAddCommand(FacilityModel model, Guid id, string name)
        {
            this.model = model;
            this.id = id;
            this.name = name;
        }

        public void Do()
        {
            // removedIndex is null until the first Undo, so a value here means this Do is a redo.
            if (removedIndex.HasValue)
            {
                model.GetGridExporters().Insert(removedIndex.Value, exporter);
            }
            else
            {
                exporter = model.GetGridExporters().A(id);
            }
        }

        public void Undo()
        {
            removedIndex = model.GetGridExporters().IndexOf(exporter);
            model.GetGridExporters().Remove(exporter);
        }


        public override string ToString()
        {
            return string.Format(LocalizedStrings.CreateGridDataExporter(), name);
        }
    }
}
