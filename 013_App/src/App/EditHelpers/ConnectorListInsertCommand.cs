/*
 * Removes an importer's active configuration as an undoable step and puts it back on undo. The
 * configuration and its position value are both taken in the constructor. Do therefore removes
 * whatever was active at construction, and Undo reinserts it at that position and makes it active
 * again.
 */
using App.Facility;
using App.Support;
using App.Support2;
using Commands;
using Csv;
using ValueProviders;

namespace App.EditHelpers
{
    internal class ConnectorListInsertCommand : IUndoableAction
    {
        private readonly ImporterBase importer;

        private readonly FacilityModel model;

        private readonly Configuration2 configuration;

        private readonly int index;

        private ImporterBase GetImporter()
        {
            return this.importer;
        }

        private FacilityModel GetModel()
        {
            return this.model;
        }

        public ConnectorListInsertCommand(ImporterBase importer, FacilityModel model)
        {
            this.importer = importer;
            this.model = model;
            this.configuration = this.GetImporter().GetActiveConfiguration();
            // The int from SequenceHelper.A, called with the configurations and
            // IsRemovedConfiguration as its predicate, is the position later passed to
            // InsertConfiguration.
            this.index = SequenceHelper.A<Configuration2>(this.GetImporter().GetConfigurations(), new System.Func<Configuration2, bool>(this.IsRemovedConfiguration));
        }

        public void Do()
        {
            this.GetImporter().RemoveConfiguration(this.configuration);
        }

        public void Undo()
        {
            this.GetImporter().InsertConfiguration(this.index, this.configuration);
            this.GetImporter().SetActiveConfiguration(this.configuration);
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.RemoveGridDataAddInActiveConfigurationAction(), (object)this.configuration.GetName(), (object)this.GetImporter().Name);
        }

        private bool IsRemovedConfiguration(Configuration2 candidate)
        {
            // Reference comparison against the configuration captured in the constructor.
            return candidate == this.configuration;
        }
    }
}
