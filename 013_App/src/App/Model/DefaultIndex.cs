/*
 * Holds one default value for a state index and derives its 1-based dimension from its position in
 * the owning DefaultIndexCollection. The property grid reads and writes the value through the
 * private GetValue/SetValue delegates. Saving writes a DefaultIndex element with Index and Value
 * children. Loading hands only the Value element to OnValueRead.
 */
namespace App.Model
{
    using System;
    using System.Xml;
    using AddInContexts;
    using Parsing;
    using PropertyGrid;
    using Dorvetec;
    using ValueProviders;

    /// <summary>
    /// The default value for one index of a state.  It is shown as a row in the property grid, where the
    /// value can be edited, and it is written to and read from the model's XML.
    /// </summary>
    class DefaultIndex : IGridObject, GalteZa.IStatePropertyDefaultIndex
    {
        #region Constructor and destructor

        /// <summary>
        /// The constructor only stores the collection and does not add the instance to it; the
        /// caller must add it, or Dimension will not reflect a position.
        /// </summary>
        public DefaultIndex(DefaultIndexCollection collection)
        {
            this.collection = collection;
        }

        #endregion

        #region Property Implementations

        public int Dimension
        {
            get
            {
                // List IndexOf is 0-based, so the first entry is dimension 1; an instance missing
                // from its collection gets -1 + 1 = 0.
                return this.collection.IndexOf(this) + 1;
            }
        }

        public string DefaultIndexValue
        {
            get
            {
                return this.defaultIndexValue;
            }
            set
            {
                this.defaultIndexValue = value;
            }
        }

        #endregion

        #region Source of Model Element's Grid Representation

        public string GetGridObjectClassName()
        {
            return "Default Index Value";
        }

        public string GetGridObjectDescription()
        {
            return "The default value for some state index";
        }

        public string GetGridObjectInstanceName()
        {
            return "Default Index Value";
        }

        public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            PropertyGridItem group = items.AddCategory(ResourceStrings.DE());

            // The grid row edits the value only through the GetValue and SetValue delegates, so
            // grid edits land in DefaultIndexValue.
            items.Add(new PropertyGridItem(ResourceStrings.acA(), group, DefaultIndexValue, DefaultIndexValue, PropertyGridFeel.edit, ResourceStrings.aCY(), new GridPropertyBase<string>(new System.Func<string>(this.GetValue), new System.Action<string>(this.SetValue), null, null, null, null, null, null, null)));

            return items;
        }

        #endregion

        #region Source of IStateDefaultIndex Information

        /// <summary>
        /// The caller supplies index as a 0-based position, so the written Index is one less than
        /// Dimension.
        /// </summary>
        public void WriteXml(XmlWriter xmlWriter, XmlWriteContext context, int index)
        {
            xmlWriter.WriteStartElement(ElementName);

            // Write out the position of this index
            XmlHelper.A(xmlWriter, "Index", index);

            XmlHelper.B(xmlWriter, "Value", DefaultIndexValue);

            xmlWriter.WriteEndElement();
        }

        public bool ReadXml(XmlReader xmlReader, LoadContext context)
        {
            return XmlHelper.A(xmlReader, ElementName, new XmlHelper.ElementReadAction(this.ReadElement), null);
        }

        /// <summary>
        /// A new instance is built only when the reader sits on a DefaultIndex element; otherwise
        /// null is returned so the caller can reject the element.
        /// </summary>
        public static DefaultIndex ReadIndex(XmlReader xmlReader, LoadContext context, DefaultIndexCollection collection)
        {
            if (xmlReader.Name == ElementName)
            {
                DefaultIndex defaultIndex = new DefaultIndex(collection);
                defaultIndex.ReadXml(xmlReader, context);
                return defaultIndex;
            }
            return null;
        }
        #endregion

        #region General Mechanics

        public override string ToString()
        {
            // A null value shows as empty, so a third entry with no value reads "3 : ".
            string str = DefaultIndexValue ?? String.Empty;
            return $"{this.Dimension} : {str}";
        }

        #endregion

        #region Local variable accessors

        private string GetValue()
        {
            return DefaultIndexValue;
        }

        private void SetValue(string value)
        {
            DefaultIndexValue = value;
        }

        /// <summary>
        /// Called for the content of the DefaultIndex element; only the Value child is passed on to
        /// OnValueRead.
        /// </summary>
        private void ReadElement(XmlReader xmlReader)
        {
            XmlHelper.A(xmlReader, "Value", new System.Action<string>(this.OnValueRead));
        }

        private void OnValueRead(string s)
        {
            DefaultIndexValue = s;
        }

        #endregion

        private readonly DefaultIndexCollection collection;

        private string defaultIndexValue;

        private const string ElementName = "DefaultIndex";
    }
}
