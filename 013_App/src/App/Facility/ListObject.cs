/*
 * Defines the string kind of named list, supplying the labels, list type, auto-complete icon and
 * XML element name that ListDefinition reads when it describes, serializes and offers items.
 */
#pragma warning disable 1591

namespace App.Facility
{
    using System;
    using App.Properties;
    using App.Containers;
    using App.Memory;

    internal class ListObject : ListDefinition
    {
        internal const string XmlTypeNameValue = "StringList";

        public ListObject(StringListProperty aa, string ab) : base(aa, ab)
        {
        }

        protected override string ListTypeDescription => "Strings";

        public override Dorvetec.ListType ListType => Dorvetec.ListType.String;

        public override string ItemTypeName() => "String List";

        protected internal override Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType => Dorvetec.AutoCompleteChoiceType.StringList;

        protected internal override ColorIndex AutoCompleteChoiceIconIndex => ColorIndex.Member38;

        public override string XmlTypeName => XmlTypeNameValue;

        /// <summary>
        /// This kind alone reports itself as numbered with zero-based row numbers; the node, object
        /// and transporter lists keep the base default of false for both.
        /// </summary>
        public override bool IsANumberedList => true;

        public override bool RowNumbersAreZeroBased => true;
    }
}

#pragma warning restore 1591
