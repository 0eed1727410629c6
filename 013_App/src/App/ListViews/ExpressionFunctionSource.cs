using System.Collections.Generic;
using System.ComponentModel;
using AddInRegistry;
using App.Commands;
using App.EditHelpers;
using App.Facility;
using App.Model;
using App.Support;
using App.Support2;
using Commands;
using Dorvetec;
using PropertyGrid;
using ValueProviders;

namespace App.ListViews
{
    /// <summary>
    /// List view of a model's functions; adding and removing a function go through the project's
    /// undo manager.
    /// </summary>
    internal class ExpressionFunctionSource : ListViewBase<IItemDescriptor>
    {
        public readonly BindingList<IItemDescriptor> Items;

        private readonly ChildQuery functions;

        private readonly FacilityModel facility;

        protected override IBindingList ListViewItemsCore => Items;

        public override List<string> AdditionalFieldNames => new List<string> { "Description" };

        public ExpressionFunctionSource(ProjectController parent, ChildQuery functions, ExperimentRunner project)
            : base(parent)
        {
            Items = new DescriptorBindingList(parent, (PropertyGridContext)project.aY(), new IBindingList[] { functions });
            this.functions = functions;
            facility = project.aY();
        }

        protected override PropertyGridContext ObjectSelectionContext => facility;

        public override string Description => LocalizedStrings.ExpressionFunctionView_Description();

        /// <summary>
        /// No view state of its own is saved.
        /// </summary>
        protected override string XmlViewStateElementName => null;

        /// <summary>
        /// Adds a function with a name not yet used in the model.
        /// </summary>
        public void AddFunction()
        {
            GetController().GetProjectContext().HUX.A(new AddFunctionCommand(functions, facility, new ExpressionFunctionItem(facility.GetUniqueName("Function"))));
        }

        public void DeleteSelectedFunction()
        {
            if (GetSelectedItem()?.Item is ExpressionFunctionItem function)
            {
                GetController().GetProjectContext().HUX.A(new RemoveFunctionCommand(functions, facility, function));
            }
        }

        /// <summary>
        /// Adds a function at the end of the model's functions; Undo removes it.
        /// </summary>
        private class AddFunctionCommand : IUndoableAction
        {
            private readonly ChildQuery functions;
            private readonly FacilityModel facility;
            private readonly ExpressionFunctionItem function;

            public AddFunctionCommand(ChildQuery functions, FacilityModel facility, ExpressionFunctionItem function)
            {
                this.functions = functions;
                this.facility = facility;
                this.function = function;
            }

            public void Do()
            {
                functions.Add(function);
            }

            public void Undo()
            {
                functions.Remove(function);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddExpressionFunction(), function.Name, facility.Name);
            }
        }

        /// <summary>
        /// Removes a function; Undo puts it back at its former position.
        /// </summary>
        private class RemoveFunctionCommand : IUndoableAction
        {
            private readonly ChildQuery functions;
            private readonly FacilityModel facility;
            private readonly ExpressionFunctionItem function;
            private readonly int index;

            public RemoveFunctionCommand(ChildQuery functions, FacilityModel facility, ExpressionFunctionItem function)
            {
                this.functions = functions;
                this.facility = facility;
                this.function = function;
                index = functions.IndexOf(function);
            }

            public void Do()
            {
                functions.Remove(function);
            }

            public void Undo()
            {
                functions.Insert(index, function);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveExpressionFunction(), function.Name, facility.Name);
            }
        }
    }
}
