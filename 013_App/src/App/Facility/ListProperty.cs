using App.Model;

namespace App.Facility
{
    /// <summary>
    /// A property whose value names one of the model's lists of instances, of the kind given when it
    /// is made (an object list, a node list): a step's resource or object list name. A row's value of
    /// it is a ViewBinding.
    /// </summary>
    internal class ListProperty : App.Properties.InstanceListPropertyDefinition, GalteZa.INodeInstanceListReferencePropertyDefinition, GalteZa.INodeInstanceListReferenceTableColumn, GalteZa.IObjectInstanceListReferenceTableColumn
    {
        private readonly Dorvetec.ListType listType;

        public ListProperty(string name, Dorvetec.ListType listType) : base(name)
        {
            this.listType = listType;
            // As with the transporter lists, the value starts empty and is stored as list data.
            this.duQ = NullString;
            this.duY = Dorvetec.DataFormat.List;
        }

        public override Dorvetec.ListType ListType => listType;

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new App.Expressions2.ViewBinding(this, row);
        }
    }
}
