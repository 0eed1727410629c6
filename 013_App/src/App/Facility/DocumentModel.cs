using App.Expressions2;
using App.Model;

namespace App.Facility
{
    /// <summary>
    /// Property type whose value names a list of nodes (a step's or routing group's node list).
    /// </summary>
    internal class DocumentModel : App.Properties.InstanceListPropertyDefinition, GalteZa.INodeInstanceListReferencePropertyDefinition, GalteZa.INodeInstanceListReferenceTableColumn
    {
        public DocumentModel(string name) : base(name)
        {
            // The value starts empty and the property is stored as list data.
            this.duQ = NullString;
            this.duY = Dorvetec.DataFormat.List;
        }

        public override Dorvetec.ListType ListType => Dorvetec.ListType.Node;

        /// <summary>
        /// A row's value is a DocumentView, which the steps read the list name through.
        /// </summary>
        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new DocumentView(this, row);
        }
    }
}
