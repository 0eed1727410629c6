/*
 * Defines the transporter kind of named list, supplying the "Transporters" group label,
 * transporter list type, auto-complete type and icon, and the XML element name that ListDefinition
 * serializes under.
 */
#pragma warning disable 1591

namespace App.Facility
{
    using App.Properties;
    using App.Containers;
    using App.Memory;

    internal class TransporterListObject : ListDefinition
    {
        internal const string XmlTypeNameValue = "TransporterList";

        public TransporterListObject(TransporterListProperty aa, string ab) : base(aa, ab)
        {
        }

        protected override string ListTypeDescription => "Transporters";

        public override Dorvetec.ListType ListType => Dorvetec.ListType.Transporter;

        public override string ItemTypeName() => "Transporter List";

        protected internal override Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType => Dorvetec.AutoCompleteChoiceType.TransporterList;

        protected internal override ColorIndex AutoCompleteChoiceIconIndex => ColorIndex.Member41;

        /// <summary>
        /// WriteToXml and ReadFromXml use this as the outer element name.
        /// </summary>
        public override string XmlTypeName => XmlTypeNameValue;
    }
}

#pragma warning restore 1591
