using System.Collections.Generic;
using System.ComponentModel;
using AddInRegistry;
using App.Commands;
using App.EditHelpers;
using App.ListViews;
using App.Model;
using Commands;
using Dorvetec;
using PropertyGrid;

namespace App.ResourceLogs
{
    /// <summary>
    /// List view of a set of property definitions: a model's properties, or the run properties of
    /// a scripted step. Rows follow the list they were built on.
    /// </summary>
    internal class PropertySource : ListViewBase<IItemDescriptor>
    {
        public readonly BindingList<IItemDescriptor> Items;

        private readonly PropertyGridContext context;

        protected override IBindingList ListViewItemsCore => Items;

        public override List<string> AdditionalFieldNames => new List<string> { "ObjectType", "Description" };

        /// <summary>
        /// The properties of the project's model.
        /// </summary>
        public PropertySource(ProjectController parent, BindingList<PropertyDefinition> properties, ExperimentRunner project)
            : this(parent, properties, (PropertyGridContext)project.aY())
        {
        }

        /// <summary>
        /// Properties owned by another context, such as a scripted step's run properties.
        /// </summary>
        public PropertySource(ProjectController parent, BindingList<PropertyDefinition> properties, PropertyGridContext context)
            : base(parent)
        {
            Items = new DescriptorBindingList(parent, context, new IBindingList[] { properties });
            this.context = context;
        }

        protected override PropertyGridContext ObjectSelectionContext => context;

        public override bool CanRenameItem(IItemDescriptor item)
        {
            return item.Item is IOwnershipCheck && ((IOwnershipCheck)item.Item).IsOwnedBy(context);
        }

        /// <summary>
        /// No view state of its own is saved.
        /// </summary>
        protected override string XmlViewStateElementName => null;

        /// <summary>
        /// Adds a property definition at the end of a set of definitions (the model's properties,
        /// the list this view shows); Undo removes it.
        /// </summary>
        internal class lqv : IUndoableAction
        {
            private readonly PropertyDefinitionSet definitions;
            private readonly PropertyDefinition property;

            public lqv(ProjectController controller, PropertyDefinitionSet definitions, PropertyDefinition property)
            {
                this.definitions = definitions;
                this.property = property;
            }

            public void Do()
            {
                definitions.Add(property);
            }

            public void Undo()
            {
                definitions.Remove(property);
            }

            public override string ToString()
            {
                return string.Format(global::App.Support2.LocalizedStrings.AddProperty(), property.Name);
            }
        }
    }
}
