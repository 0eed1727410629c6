/*
 * Defines a property that holds a reference to a single transporter. It is validated against the
 * Transporter object type, and each table row gets a RequestDispatcher instance. The referenced
 * element type is the transporter definition looked up for the model context in HwY.
 */
using AddInContexts;
using App.Elements;
using App.Model;
using App.Transporters;

namespace App.Tokens
{
    [Dorvetec.Containers.PropertyDefinitionName("TransporterProperty")]
    internal class TransporterPropertyDefinition : App.Properties.ObjectReferenceProperty, GalteZa.ITransporterInstanceReferencePropertyDefinition, GalteZa.ITransporterInstanceReferenceTableColumn
    {
        public TransporterPropertyDefinition (string name) : base(name, Dorvetec.DorvetecEnums.ValidObjectType.Transporter)
        {
        }

        public override PropertyInstance CreateInstance (TableRow row)
        {
            return new RequestDispatcher(this, row);
        }
        public override string GetGridObjectClassName ()
        {
            return ResourceStrings.awH();
        }
        public override string GetGridObjectDescription ()
        {
            return ResourceStrings.awg();
        }
        protected override ElementDefinitionBase ElementReferenceValueTypeCore
        { get { return TransporterDefinition.GetFromContext(HwY); } }
        /// <summary>
        /// Reference values are indexed, and a table column of this property is typed as a
        /// transporter list.
        /// </summary>
        public override bool ElementReferenceValueIsIndexed
        { get { return true; } }
        public override Dorvetec.ListType? TableColumnListType
        { get { return Dorvetec.ListType.Transporter; } }
    }
}
