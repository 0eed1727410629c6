/*
 * Removes a data importer through the shared bindable removal step. It works on the model's import
 * connector list and restores saved bindings with RestoreImportDataBindings.
 */
using App.EditHelpers;
using App.Facility;
using App.Properties;
using System.ComponentModel;
using ValueProviders;

namespace App.Support2
{
    internal class ImportDataBindingCommand : BindableRemoveCommand<DataImporter>
    {
        public ImportDataBindingCommand(DataImporter importer, FacilityModel model)
            : base(importer, model)
        {
        }

        protected override BindingList<DataImporter> ListFrom(FacilityModel model)
        {
            return model.GetImportDataConnectors();
        }

        protected override void RestoreAddInBindings(ITableBindings bindings, object state)
        {
            bindings.RestoreImportDataBindings(state);
        }

        public override string ToString()
        {
            // A null item or a null name puts an empty string into the message.
            return string.Format(LocalizedStrings.RemoveGridDataImporterAction(), (object)this.GetItem()?.Name ?? string.Empty);
        }
    }
}
