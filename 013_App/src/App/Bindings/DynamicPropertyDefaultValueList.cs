/*
 * Holds a dynamic rule's default sub-property values as a list and saves them as one XML wrapper
 * element. Values made through Create get the owning rule and property definition set given at
 * construction. FromXml and ReadXml take the parent and definition set as arguments and pass them
 * to each parsed value. WriteXml and FromXml form a round trip: an empty list writes no element,
 * and FromXml yields null unless the reader sits on that element. The explicit interface members
 * expose the same list through the read-only and mutable collection interfaces.
 */
namespace App.Bindings
{
    using System.Collections.Generic;

    using App.Tables;

    using Parsing;

    using AddInContexts;

    using GalteZa;

    using App.Model;

    internal class DynamicPropertyDefaultValueList : List<DefaultSubPropertyValue>, IUserRuleDynamicPropertyDefaultValues
    {
        private const string ElementName = "DefaultDynamicPropertyValues";
        /// <summary>
        /// Owner and definitions are stored only so that Create can build new values; reading takes
        /// its parent and definitions from its arguments.
        /// </summary>
        private readonly DynamicRuleBase owner;
        private readonly PropertyDefinitionSet definitions;

        public DynamicPropertyDefaultValueList(DynamicRuleBase parent, PropertyDefinitionSet propertyDefinitions)
        {
            this.owner = parent;
            this.definitions = propertyDefinitions;
        }

        /// <summary>
        /// An empty list writes nothing, so no empty wrapper element appears; otherwise each value
        /// writes itself inside one ElementName element.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer, XmlWriteContext context)
        {
            if (this.Count > 0)
            {
                writer.WriteStartElement(ElementName);
                foreach (DefaultSubPropertyValue value in this)
                {
                    value.WriteXml(writer, context);
                }

                writer.WriteEndElement();
            }
        }

        public bool ReadXml(System.Xml.XmlReader reader, LoadContext context, DynamicRuleBase parent, PropertyDefinitionSet propertyDefinitions)
        {
            // Each child element is parsed with the given parent and definitions. A parsed value
            // is appended in document order and the callback returns true; a null parse adds
            // nothing and returns false.
            return XmlHelper.ReadElement(reader, ElementName, null, element => { DefaultSubPropertyValue value = DefaultSubPropertyValue.FromXml(element, context, parent, propertyDefinitions); if (value != null) { this.Add(value); return true; } else { return false; } });
        }

        /// <summary>
        /// Returns null when the reader is not on an ElementName element. The result of ReadXml is
        /// not checked, so the list returned may be empty.
        /// </summary>
        public static DynamicPropertyDefaultValueList FromXml(System.Xml.XmlReader reader, LoadContext context, DynamicRuleBase parent, PropertyDefinitionSet propertyDefinitions)
        {
            if (reader.Name == ElementName)
            {
                DynamicPropertyDefaultValueList list = new DynamicPropertyDefaultValueList(parent, propertyDefinitions);
                list.ReadXml(reader, context, parent, propertyDefinitions);
                return list;
            }

            return null;
        }

        #region IDorvetecCollection<IUserRuleDynamicPropertyDefaultValue> Members

        IUserRuleDynamicPropertyDefaultValue IDorvetecCollection<IUserRuleDynamicPropertyDefaultValue>.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        IEnumerator<IUserRuleDynamicPropertyDefaultValue> IEnumerable<IUserRuleDynamicPropertyDefaultValue>.GetEnumerator()
        {
            // Casting the list enumerator relies on IEnumerator<T> covariance, since each element
            // is a DefaultSubPropertyValue usable as the interface type.
            return (IEnumerator<IUserRuleDynamicPropertyDefaultValue>)this.GetEnumerator();
        }

        #endregion IDorvetecCollection<IUserRuleDynamicPropertyDefaultValue> Members

        #region IMutableDorvetecCollection<IUserRuleDynamicPropertyDefaultValue> Members

        public IUserRuleDynamicPropertyDefaultValue Create()
        {
            // The new value is appended at the end and bound to the owner and definitions given to
            // the constructor.
            DefaultSubPropertyValue value = new DefaultSubPropertyValue(owner, definitions);
            this.Add(value);
            return value;
        }

        public bool Remove(IUserRuleDynamicPropertyDefaultValue value)
        {
            // An argument of another type becomes null, which can only match a null entry.
            return base.Remove(value as DefaultSubPropertyValue);
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IUserRuleDynamicPropertyDefaultValue>.RemoveRange(int index, int count)
        {
            this.RemoveRange(index, count);
        }

        #endregion IMutableDorvetecCollection<IUserRuleDynamicPropertyDefaultValue> Members
    }
}
