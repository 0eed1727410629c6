/*
 * Defines the node kind of named list, giving ListDefinition the "Nodes" label, node list type,
 * auto-complete type and icon, and the XML element name it writes and reads.
 */
#pragma warning disable 1591

namespace App.Facility
{
    using App.Properties;
    using App.Containers;
    using App.Memory;

    internal class NodeListObject : ListDefinition
    {
        internal const string XmlTypeNameValue = "NodeList";

        public NodeListObject(NodeListProperty aa, string ab) : base(aa, ab)
        {
        }

        protected override string ListTypeDescription => "Nodes";

        public override Dorvetec.ListType ListType => Dorvetec.ListType.Node;

        public override string ItemTypeName() => "Node List";

        protected internal override Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType => Dorvetec.AutoCompleteChoiceType.NodeList;

        protected internal override ColorIndex AutoCompleteChoiceIconIndex => ColorIndex.Member40;

        /// <summary>
        /// WriteToXml and ReadFromXml use this as the outer element name.
        /// </summary>
        public override string XmlTypeName => XmlTypeNameValue;
    }
}

#pragma warning restore 1591
