/*
 * Keeps a binding list of the running entities that belong to one selected agent instance, and
 * refreshes or clears it as the project changes. The constructor hooks the project's state-change
 * and replacement-request events to reload the current selection. It hooks run-end to clear the
 * selection, and facility changes to drop a selection whose name matches a changed object.
 * ApplySelection is the single path that sets the selection and fills or empties the list that
 * FilteredItems exposes.
 */
using AgentModel;
using AgentStatistics;
using App.Facility;
using Commands;
using Csv;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using System;
using System.ComponentModel;
using System.Linq;
using App.Support2;

namespace App.ListViews
{
    internal class SelectionSynchronizer : IDisposable
    {
        #region Member Variables

        private readonly ProjectController parent;
        private readonly ExperimentRunner project;
        private readonly EntityBindingList entities;
        /// <summary>
        /// Currently selected agent; it is null when nothing is selected and after Dispose.
        /// </summary>
        private AgentInstance selected;
        #endregion

        public SelectionSynchronizer(ExperimentRunner project, ProjectController parent)
        {
            this.project = project;
            entities = new EntityBindingList();

            // State changes and replacement requests both re-run ApplySelection with the same
            // agent, rebuilding the list from the active model.
            this.project.AddStateChanged2(new System.EventHandler(this.OnSelectionChanged));
            this.project.AddReplacementRequested(new System.EventHandler(this.OnSelectionChanged));
            this.project.AddRunEnding(new System.EventHandler(this.OnCleared));
            this.project.GetFacilityModel().AddChangedHandler(new System.EventHandler<FacilityModel.DataRecordEventArgs>(this.OnItemRemoved));

            this.parent = parent;
        }

        /// <summary>
        /// Get the project.
        /// </summary>
        public ExperimentRunner ModelHost()
        {
            return this.project;
        }

        #region Parameter Properties

        public AgentInstance SelectedItem
        {
            get { return selected; }
        }
        #endregion

        /// <summary>
        /// Show a symbol's elements.
        /// </summary>
        public void ApplySelection(AgentInstance symbol)
        {
            this.selected = symbol;

            if (symbol != null)
            {
                // The facility element is matched by its instance name against the agent's Name,
                // and it must itself be an AgentInstance.
                var instance = this.project.GetFacilityModel().Elements2.Find(o => o.InstanceName == symbol.Name && o is AgentInstance);
                var content = this.project.ActiveModel;

                if (instance != null && content != null)
                {
                    // Run spaces are taken from the active model's root, with each one's
                    // ChildRunSpaces as the child selector, and kept only where Definition is the
                    // matched instance.
                    var objects = SequenceHelper.A(content.GetRootRunSpace().ChildRunSpaces, po => po.ChildRunSpaces)
                        .Where(po => po.Definition == instance);

                    this.entities.Load((AgentDefinition)instance.definition, objects);

                    return;
                }
            }

            // Reached for a null agent, an agent with no matching element, or no active model; the
            // selection set above stays even though the list is cleared.
            this.entities.ClearAll();
        }

        /// <summary>
        /// Get a list of symbol elements.
        /// </summary>
        public IBindingList FilteredItems()
        {
            return this.entities;
        }

        public string SelectedItemLabel
        {
            get
            {
                if (selected != null)
                {
                    return String.Format(LocalizedStrings.EntityStatesWindowTitle(), this.selected.Name);
                }

                return null;
            }
        }

        #region Event Handlers

        /// <summary>
        /// Respond to the item removed event.
        /// </summary>
        private void OnItemRemoved(Object sender, FacilityModel.DataRecordEventArgs e)
        {
            // Both the changed object and a selection must exist, and the match is by name only.
            if (((FacilityModel.ChangeArgs)e).Object() != null && selected != null)
            {
                if (((FacilityModel.ChangeArgs)e).Object().Name == this.selected.Name)
                {
                    this.selected = null;
                    this.ApplySelection(null);   // remove elements
                }
            }
        }

        /// <summary>
        /// Respond to the object selection event.
        /// </summary>
        private void OnSelectionChanged(Object sender, EventArgs e)
        {
            this.ApplySelection(selected);
        }

        private void OnCleared(object sender, EventArgs e)
        {
            this.ApplySelection(null);   // remove elements
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Handle an event instance select request.
        /// </summary>
        /// <param name="listObject"> the double-clicked object.</param>
        public void SelectObject(Object listObject)
        {
            // With no parent the comparison is null against false, so no message is shown; only an
            // explicit false from ActivateViewElement reports the object as not found.
            if (parent?.ActivateViewElement(this.project, listObject, String.Empty) == false)
            {
                this.parent.GetHostWindow().NotifyInformation(
                    String.Format(
                        LocalizedStrings.EntityStateViewError_ObjectNotFound(),
                        ((Agent2)listObject).Name),
                        false);
            }
        }

        public void Dispose()
        {
            this.entities.Clear();
            this.selected = null;
        }

        #endregion
    }
}
