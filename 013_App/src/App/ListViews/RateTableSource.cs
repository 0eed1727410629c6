using System.ComponentModel;
using AddInRegistry;
using App.Commands;
using App.EditHelpers;
using App.Facility;
using App.Support2;
using App.Model;
using Commands;
using Dorvetec;
using PropertyGrid;
using AutoCompleteProviders;

namespace App.ListViews
{
    /// <summary>
    /// List view of a model's rate tables; adding a rate table goes through the project's undo
    /// manager.
    /// </summary>
    internal class RateTableSource : ListViewBase<IItemDescriptor>
    {
        public readonly BindingList<IItemDescriptor> Items;

        private readonly FacilityModel facility;

        protected override IBindingList ListViewItemsCore => Items;

        public RateTableSource(ProjectController parent, ExperimentRunner project)
            : base(parent)
        {
            facility = project.aY();
            Items = new DescriptorBindingList(parent, facility, new IBindingList[] { facility.GetRateTables() });
        }

        protected override PropertyGridContext ObjectSelectionContext => facility;

        /// <summary>
        /// No view state of its own is saved.
        /// </summary>
        protected override string XmlViewStateElementName => null;

        /// <summary>
        /// Adds a rate table with a name not yet used in the model.
        /// </summary>
        public void AddRateTable()
        {
            GetController().GetProjectContext().HUX.A(new AddRateTableCommand(facility, new RateTable(facility.GetUniqueName("RateTable"))));
        }

        public void AddItem() => AddRateTable();

        /// <summary>
        /// Adds a rate table at the end of the model's rate tables; Undo removes it.
        /// </summary>
        private class AddRateTableCommand : IUndoableAction
        {
            private readonly FacilityModel facility;
            private readonly RateTable table;

            public AddRateTableCommand(FacilityModel facility, RateTable table)
            {
                this.facility = facility;
                this.table = table;
            }

            public void Do()
            {
                facility.GetRateTables().Add(table);
            }

            public void Undo()
            {
                facility.GetRateTables().Remove(table);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddRateTable(), table.Name, facility.Name);
            }
        }
    }
}
