/*
 * Defines a list-valued property whose list type is Transporter. Each table row gets a
 * ListProperty instance bound to this definition. The property grid's class name and description
 * come from resource strings, and building the grid items is handed to the inherited a method.
 */
using AddInContexts;
using App.Definitions;
using App.Model;
using PropertyGrid;

namespace App.Tokens
{
    [Dorvetec.Containers.PropertyDefinitionName("TransporterListProperty")]
    internal class TransporterListPropertyDefinition : App.Properties.InstanceListPropertyDefinition, GalteZa.ITransporterInstanceListReferencePropertyDefinition, GalteZa.ITransporterInstanceListReferenceTableColumn
    {
        /// <summary>
        /// Besides the name passed to the base class, the constructor sets the inherited duQ to
        /// NullString and duY to the list data format.
        /// </summary>
        public TransporterListPropertyDefinition (string name) : base(name)
        {
            this.duQ = NullString;
            this.duY = Dorvetec.DataFormat.List;
        }
        public override Dorvetec.ListType ListType => Dorvetec.ListType.Transporter;
        public override PropertyInstance CreateInstance (TableRow row)
        {
            return new ListProperty(this, row);
        }
        public override string GetGridObjectClassName ()
        {
            return ResourceStrings.awf();
        }
        public override string GetGridObjectDescription ()
        {
            return ResourceStrings.awF();
        }
        public override GridItemList GetGridPropertyItemList (GridItemList collection, PropertyGridContext processType)
        {
           return this.a(collection, processType);
        }
    }
}
