/*
 * Applies a batch of definition-registry changes keyed by Guid as one undoable step. Each entry's
 * prior values are recorded just before that entry is changed. Undo replays the recorded values
 * through the same two registry A calls.
 */
using App.Facility;
using App.Support2;
using Commands;
using System;
using System.Collections.Generic;

namespace App.Edits
{
    internal class BulkPropertyChangeCommand : IUndoableAction
    {
        private readonly ProjectController controller;

        private readonly FacilityModel model;

        /// <summary>
        /// Each tuple holds the id, an int and a string that go to A together, and a second int
        /// that goes to A alone.
        /// </summary>
        private readonly List<Tuple<Guid, int, string, int>> changes;

        private List<Tuple<Guid, int, string, int>> previousValues;

        public BulkPropertyChangeCommand(ProjectController controller, FacilityModel model, List<Tuple<Guid, int, string, int>> changes)
        {
            this.controller = controller;
            this.model = model;
            this.changes = changes;
        }

        public void Do()
        {
            // Rebuilt on every Do, so a redo records the values that are current at that moment.
            this.previousValues = new List<Tuple<Guid, int, string, int>>();
            // With no host window the null-conditional yields null, and a using statement on null
            // skips the dispose, so no long-operation notice is shown.
            using (this.controller.GetHostWindow()?.NotifyInLongOperation())
            {
                foreach (Tuple<Guid, int, string, int> change in this.changes)
                {
                    // The value from B(id) fills both int slots of the record. For example, change
                    // (g, 3, "X", 5), where B(g) returns 1 and the reference name is "Y", is
                    // recorded as (g, 1, "Y", 1).
                    this.previousValues.Add(Tuple.Create<Guid, int, string, int>(change.Item1, this.model.GetDefinitionRegistry().B(change.Item1), this.model.GetDefinitionRegistry().GetReferenceNameById(change.Item1), this.model.GetDefinitionRegistry().B(change.Item1)));
                    this.model.GetDefinitionRegistry().A(change.Item1, change.Item2, change.Item3);
                    this.model.GetDefinitionRegistry().A(change.Item1, change.Item4);
                }
            }
        }

        public void Undo()
        {
            using (this.controller.GetHostWindow()?.NotifyInLongOperation())
            {
                foreach (Tuple<Guid, int, string, int> change in this.previousValues)
                {
                    // Undo makes the single-int call before the three-argument one, the opposite
                    // order to Do.
                    this.model.GetDefinitionRegistry().A(change.Item1, change.Item4);
                    this.model.GetDefinitionRegistry().A(change.Item1, change.Item2, change.Item3);
                }
            }
        }

        public override string ToString()
        {
            return LocalizedStrings.EditInternalReferences();
        }
    }
}
