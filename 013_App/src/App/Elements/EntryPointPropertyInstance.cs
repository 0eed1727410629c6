using System.Collections.Generic;
using App.Model;
using App.Tables;

namespace App.Elements
{
    /// <summary>
    /// The entry point of a process step: the property instance that the exits (Connector) of other
    /// steps link to. It lists every exit linked to it; an exit adds itself when it is linked.
    /// </summary>
    internal class EntryPointPropertyInstance : PropertyInstance
    {
        public EntryPointPropertyInstance(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }

        /// <summary>
        /// The exits linked to this entry point.
        /// </summary>
        public List<Connector> ElementItems { get; } = new List<Connector>();

        /// <summary>
        /// The linked exits, under the names the model grid and the commands read them by.
        /// </summary>
        public List<Connector> FXe => ElementItems;

        public List<Connector> Inputs => ElementItems;

        /// <summary>
        /// The step this entry point belongs to (the owner of the step's property row).
        /// </summary>
        public StepBase Source
        {
            get { return GetRow()?.Owner as StepBase; }
        }

        public StepBase FXF => Source;
    }
}
