/*
 * Bundles two undoable steps into one: adding an input parameter to the facility, then assigning
 * that new parameter as a property grid value. Do runs them in that order and Undo reverses them.
 * As a result, the property never refers to a parameter that has not been added yet or has already
 * been removed.
 */
using System;
using App.Caching;
using App.Facility;
using App.ListViews;
using App.Model;
using Commands;
using PropertyGrid;
using ValueProviders;

namespace App.Edits
{
    internal class CompositeEditUndoable : IUndoableAction
    {
        private InputParameterSource.AddParameterAction _addParameter;
        private PropertyValueEdit _assignParameter;

        internal CompositeEditUndoable(ProjectController controller, FacilityModel facility, InputParameter2 parameter, PropertyDefinitionSet definitions, PropertyGridController grid, IGridObject target, PropertyGridItem item)
        {
            _addParameter = new InputParameterSource.AddParameterAction(controller, facility, parameter);
            // New value is left null here; it is filled in Do once the parameter exists. The edit reads no grid context.
            _assignParameter = new PropertyValueEdit(grid, controller.GetCurrentRun(), target, null, item, null, false, false);
        }

        public void Do()
        {
            _addParameter.Do();
            // This must follow _addParameter.Do, because the parameter to assign only exists once
            // it has been added.
            _assignParameter.SetNewValue(_addParameter.GetAddedParameter());
            _assignParameter.Do();
        }

        public void Undo()
        {
            _assignParameter.Undo();
            _addParameter.Undo();
        }

        public override string ToString()
        {
            return _addParameter.ToString() + Environment.NewLine + _assignParameter.ToString();
        }
    }
}
