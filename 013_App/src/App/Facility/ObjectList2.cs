/*
 * Defines the object kind of named list, supplying the "Objects" group label, object list type,
 * auto-complete type and icon, and the XML element name that ListDefinition uses for
 * serialization.
 */
#pragma warning disable 1591

namespace App.Facility
{
    using System;
    using App.Properties;
    using App.Containers;
    using App.Memory;

    internal class ObjectListObject : ListDefinition
    {
        internal const string XmlTypeNameValue = "ObjectList";

        public ObjectListObject(ObjectListProperty aa, string ab) : base(aa, ab)
        {
        }

        protected override string ListTypeDescription => "Objects";

        public override Dorvetec.ListType ListType => Dorvetec.ListType.Object;

        public override string ItemTypeName() => "Object List";

        protected internal override Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType => Dorvetec.AutoCompleteChoiceType.ObjectList;

        protected internal override ColorIndex AutoCompleteChoiceIconIndex => ColorIndex.Member39;

        /// <summary>
        /// WriteToXml and ReadFromXml use this as the outer element name.
        /// </summary>
        public override string XmlTypeName => XmlTypeNameValue;
    }
}

#pragma warning restore 1591
