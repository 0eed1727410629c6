/*
 * Removes a grid data exporter through the shared bindable removal step. It works on the model's
 * exporter list and restores saved bindings with RestoreExportDataBindings.
 */
using App.EditHelpers;
using App.Facility;
using App.Properties;
using System.ComponentModel;
using ValueProviders;

namespace App.Support2
{
    internal class ExportDataBindingCommand : BindableRemoveCommand<GridDataExporter>
    {
        public ExportDataBindingCommand(GridDataExporter exporter, FacilityModel model)
            : base(exporter, model)
        {
        }

        protected override BindingList<GridDataExporter> ListFrom(FacilityModel model)
        {
            return model.GetGridExporters();
        }

        protected override void RestoreAddInBindings(ITableBindings bindings, object state)
        {
            bindings.RestoreExportDataBindings(state);
        }

        public override string ToString()
        {
            // A null item or a null name puts an empty string into the message.
            return string.Format(LocalizedStrings.RemoveGridDataExporterAction(), (object)this.GetItem()?.Name ?? string.Empty);
        }
    }
}
