/*
 * Binds a file connector, looked up by GUID, to a property schema and a value store, and exposes
 * the pair to naming, the property grid and XML persistence. The constructor finds the connector,
 * lets it define the schema, then builds the value store from that schema. FileConnectionList
 * holds a facility's connections, gives new ones unique names and reads and writes them inside one
 * wrapping element. FileConnectionSchema and FileConnectionPropertyBag wrap the schema and the
 * current values when they are handed to the connector.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec;
using Constraints;
using App.Definitions;
using PropertyGrid;
using App.Facility;
using App.Model;
using App.Tables;
using Parsing;
using ValueProviders;
using AgentStatistics;
using AddInContexts;
using Csv;

namespace App.FunctionBases
{
    internal class FileConnection : IItemDescriptor, IGridObject
    {
        /// <summary>
        /// Kept apart from the connector so that WriteXml can still store the ID when no connector
        /// was found for it.
        /// </summary>
        private readonly System.Guid definitionId;
        /// <summary>
        /// Set only from the DefinitionName attribute while reading, and used by WriteXml only when
        /// Definition is null.
        /// </summary>
        private string definitionName;
        private readonly IFileConnector connector;

        public FileConnection(System.Guid uid, FacilityModel facility, ModelContext context)
        {
            definitionId = uid;
            owner = facility;
            this.Name = string.Empty;

            // If GetProvider gives null, the registry singleton is used instead; the connector
            // found can still be null, which is why the next line and Definition are used with
            // null checks.
            this.connector = (GetProvider(context) ?? FileConnectorRegistry.Instance).GetFileConnectorFor(uid);
            schema = new AddInPropertySet();

            // The schema object must exist before this call so the connector can fill it, and the
            // value store below must come after it so it is built on the finished schema; with no
            // connector the schema is left as constructed.
            this.connector?.DefineSchema(new FileConnectionSchema(GetSchema()));
            // This store is only the initial one: ReadElement replaces it when a stored parameter
            // element is read.
            SetDataSet(new PropertyValueStore(GetSchema(), new DataCache(), facility, facility.Runtime?.HWG, true));
        }
        public static IFileConnectorCollection GetProvider(ModelContext context)
        {
            return context.A<IFileConnectorCollection>(ModelContext.ModelKeys.dQt);
        }
        public static void SetProvider(ModelContext context, IFileConnectorCollection provider)
        {
            context.A(ModelContext.ModelKeys.dQt, provider);
        }
        public ILibraryFileStore CreateInstance2()
        {
            // The connector receives the current values wrapped in a property bag; this returns
            // null when no connector was found.
            return this.Definition?.CreateInstance(new FileConnectionPropertyBag(GetDataSet().GetCollection(null)));
        }

        #region IItemDescriptor

        public string Name { get; set; }
        public string Description { get; set; } = string.Empty;

        public IFileConnector Definition
        {
            get { return this.connector; }
        }

        private readonly FacilityModel owner;
        [SpecialName]
        public FacilityModel GetOwner()
        {
            return this.owner;
        }

        private readonly AddInPropertySet schema;
        [SpecialName]
        private AddInPropertySet GetSchema()
        {
            return this.schema;
        }

        private PropertyValueStore dataSet;
        [SpecialName]
        public PropertyValueStore GetDataSet()
        {
            return this.dataSet;
        }

        [SpecialName]
        public void SetDataSet(PropertyValueStore value)
        {
            this.dataSet = value;
        }

        public Object Item
        {
            get { return this; }
        }

        public String Group
        {
            get { return ResourceStrings.pL(); }
        }

        public int GroupImportance
        {
            get { return 0; }
        }


        /// <summary>Item display name</summary>
        public String DisplayName
        {
            get { return this.Name; }
        }

        public String ObjectType
        {
            get { return ResourceStrings.pl(); }
        }

        /// <summary>Item display category</summary>
        public String Category
        {
            get { return String.Empty; }
        }

        /// <summary>Icon index</summary>
        public int IconIndex
        {
            get { return -1; }
        }

        /// <summary>Icon state index</summary>
        public int StateIconIndex
        {
            get { return -1; }
        }

        /// <summary>Icon image</summary>
        public System.Drawing.Image Icon
        {
            get { return null; }
        }

        public string Summary
        {
            get { return string.Empty; }
        }

        /// <summary>Renames an item to an allowed name</summary>
        public void Rename (string arenameTo)
        {
            this.Name = arenameTo;
        }

        /// <summary>Returns true if renaming to an allowed name</summary>
        public bool CanRenameTo (string arenameTo, ref string asuggestRenameTo)
        {
            // When NameComparer.a gives true for the current and the requested name, both checks
            // are skipped and the rename is allowed.
            if (!NameComparer.a(Name, arenameTo))
            {
                // On failure, asuggestRenameTo may carry a suggested name back to the caller.
                if (!NameValidator.TryValidateName(arenameTo, ref asuggestRenameTo))
                {
                    return false;
                }
                // Uniqueness is checked case-insensitively against the owner's connections; the
                // lookup matches on the candidate passed in.
                if (!NameValidator.TryValidateUniqueName(arenameTo, ref asuggestRenameTo, (string candidate) => this.GetOwner().GetFileConnections().FirstOrDefault(xp => xp.Name.Equals(candidate, StringComparison.OrdinalIgnoreCase))))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion IItemDescriptor


        #region Serializable

        /// <summary>XML element name used to persist XML data</summary>
        private const string XmlElementName = "FileConnection";

        private bool ReadXml(XmlReader areader)
        {
            // Attributes go to ReadAttributes and child elements to ReadElement, which loads the
            // stored parameter values.
            return XmlHelper.A(areader, XmlElementName, ReadAttributes, ReadElement);
        }

        private void ReadAttributes(XmlReader areader)
        {
            XmlHelper.A(areader, "Name", ReadName);
            XmlHelper.A(areader, "Description", ReadDescription);
            XmlHelper.A(areader, "DefinitionName", ReadDefinitionName);

            // The parameters are ignored here. They will be set with PropertyValueStore.ReadXml().
        }

        /// <summary>Persist xml data</summary>
        public void WriteXml(XmlWriter awriter)
        {
            awriter.WriteStartElement(XmlElementName);

            XmlHelper.B(awriter, "Name", Name);
            XmlHelper.B(awriter, "Description", Description);

            // Falls back to the name read from XML, so a connection whose connector is missing
            // keeps its stored definition name and ID when saved again.
            XmlHelper.B(awriter, "DefinitionName", this.Definition?.Name ?? this.definitionName);
            XmlHelper.A(awriter, "DefinitionID", this.Definition?.UniqueID ?? definitionId);

            // Parameter values are written as a child element, which ReadElement reads back on
            // load.
            this.GetDataSet().WriteXml(awriter);

            awriter.WriteEndElement();
        }

        /// <summary>
        /// Returns null when the reader is not on a FileConnection element, and
        /// FileConnectionList.ReadXml then reports false.
        /// </summary>
        public static FileConnection ReadFrom(XmlReader areader, LoadContext afa, FacilityModel afx)
        {
            if (areader.Name == XmlElementName)
            {
                // Stays Guid.Empty unless the DefinitionID callback runs; the ID has to be known
                // before construction because the constructor looks up the connector with it.
                var uid = System.Guid.Empty;
                XmlHelper.A(areader, "DefinitionID", (System.Guid g) => uid = g);

                var na = new FileConnection(uid, afx, afx.HXo);
                // Runs after construction, so the store read here replaces the one the constructor
                // built.
                na.ReadXml(areader);

                return na;
            }

            return null;
        }

        private string GetName()
        {
            return this.Name;
        }

        private void SetName(string value)
        {
            this.Name = value;
        }

        private string GetDescription()
        {
            return this.Description;
        }

        private void SetDescription(string value)
        {
            this.Description = value;
        }

        private void ReadName(string av)
        {
            this.Name = av;
        }

        private void ReadDescription(string av)
        {
            this.Description = av;
        }

        private void ReadDefinitionName(string av)
        {
            this.definitionName = av;
        }

        /// <summary>Special callback made by validate element to create a parameter element</summary>
        private bool ReadElement(XmlReader areader)
        {
            // Parsed against the schema the connector already defined in the constructor, using
            // the owner's cache when one is reachable.
            var ns = PropertyValueStore.ReadXml(areader, GetSchema(), true, this.GetAddInDataCache(), GetOwner(), GetOwner().Runtime?.HWG);
            if (ns != null)
            {
                // The parsed store replaces the whole store, not single values.
                this.SetDataSet(ns);
                return true;
            }

            // Internal error. The element could not be parsed.
            return false;
        }

        private IAddInDataCache GetAddInDataCache()
        {
            // Any null link in this chain leads to a new DataCache instead.
            var ns = GetOwner()?.Runtime?.HWG?.bb();
            return ns ?? new DataCache();
        }

        #endregion Serializable

        public string GetGridObjectClassName()
        {
            return "File Store Connection";
        }

        public string GetGridObjectDescription()
        {
            return string.Empty;
        }

        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <summary>
        /// Adds two header items, puts Name and Description under the first and the schema-driven
        /// parameters under the second, then returns the same list it was given.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext propertyBagDefinition)
        {
            var av = PropertyGridItem.A(ResourceStrings.DE(), (string)null, (PropertyGridItem)null, (string)null, true);
            items.Add(av);
            var ns = PropertyGridItem.A(ResourceStrings.Dl(), (string)null, (PropertyGridItem)null, (string)null, true);
            items.Add(ns);

            // Edits to the name go through SetName only after CanRenameTo accepts them, so grid
            // renames follow the same validation and uniqueness rules.
            items.Add(new PropertyGridItem(ResourceStrings.pK(), (PropertyGridItem)av, (object)this.Name, (object)this.Name, PropertyGridFeel.edit, ResourceStrings.pk(), (IGridProperty)new GridPropertyBase<string>(this.GetName, this.SetName, (PropertyValidator<string>)CanRenameTo, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IObjectCollection>)null, (Func<System.Drawing.Color>)null)));
            items.Add(new PropertyGridItem(ResourceStrings.pJ(), (PropertyGridItem)av, (object)this.Description, (object)string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.pj(), (IGridProperty)new GridPropertyBase<string>(this.GetDescription, this.SetDescription, (PropertyValidator<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IObjectCollection>)null, (Func<System.Drawing.Color>)null)));

            // Rows come from the schema and the current value collection, placed under the second
            // header.
            this.GetDataSet().AddGridItems(this.GetSchema(), ns, items, this.GetDataSet().GetCollection(null), (INamedDorvetecCollection<IAddInPropertyValue>[])null, (PropertyValueStore)null, (Func<Table2.ColumnFactory>)null);

            return items;
        }
    }
}

namespace Constraints
{
    using App.FunctionBases;

    internal class FileConnectionList : BindingList<FileConnection>
    {
        // XML element name used to persist items
        private const string XmlElementName = "FileConnections";

        /// <summary>
        /// Passed on to every connection created or read here, which takes its context from this
        /// owner.
        /// </summary>
        private readonly FacilityModel owner;

        [SpecialName]
        public FacilityModel GetOwner()
        {
            return this.owner;

        }

        public FileConnectionList(FacilityModel facility)
        {
            this.owner = facility;
        }

        public FileConnection CreateConnection(System.Guid apKeyID)
        {
            var caai = new FileConnection(apKeyID, this.GetOwner(), this.GetOwner().HXo);
            // The base name is the connector's name, or "FileConnection" when no connector was
            // found; ContainsName compares with ==, so the match is exact and case-sensitive.
            var name = NameValidator.MakeUniqueName(caai.Definition?.Name ?? "FileConnection", (ag) => this.ContainsName(ag));
            caai.Name = name;
            // Adding to the BindingList raises its list-changed notification for bound views.
            this.Add(caai);

            return caai;
        }

        private bool ContainsName(string name)
        {
            return this.Any(t => t.Name == name);
        }

        #region Persistance

        internal void WriteXml(XmlWriter awriter, XmlWriteContext pps)
        {
            // An empty list writes no FileConnections element at all.
            if (Count > 0)
            {
                awriter.WriteStartElement(XmlElementName);

                foreach (var caal in this)
                {
                    caal.WriteXml(awriter);
                }

                awriter.WriteEndElement();
            }
        }

        public bool ReadXml(XmlReader areader, LoadContext afa)
        {
            return XmlHelper.A(areader, XmlElementName, null, (xmlReader) =>
            {
                // Each child element becomes one connection, added in document order; a child that
                // is not a FileConnection element makes the callback return false.
                var caak = FileConnection.ReadFrom(areader, afa, this.GetOwner());
                if (caak != null)
                {
                    this.Add(caak);
                    return true;
                }

                return false;
            });
        }
        #endregion Persistance
    }
}

namespace App.FunctionBases
{
    /// <summary>
    /// Lets the connector's DefineSchema work on the connection's own schema object through
    /// ISchemaHolder, with Schema and GetSchema both returning the one instance given to the
    /// constructor.
    /// </summary>
    internal class FileConnectionSchema : ISchemaHolder
    {
        private readonly AddInPropertySet schema;

        public FileConnectionSchema(AddInPropertySet schema)
        {
            this.schema = schema;
        }

        public IAddInProperties Schema
        {
            [SpecialName]
            get
            {
                return GetSchema();
            }
        }

        [SpecialName]
        public AddInPropertySet GetSchema()
        {
            return schema;
        }
    }

    /// <summary>
    /// Carries the value collection from the data set's GetCollection(null) to the connector's
    /// CreateInstance, with no copying or filtering of its own.
    /// </summary>
    internal class FileConnectionPropertyBag : IPropertyBag
    {
        // Properties
        readonly INamedDorvetecCollection<IAddInPropertyValue> properties;

        public FileConnectionPropertyBag(INamedDorvetecCollection<IAddInPropertyValue> prop)
        {
            properties = prop;
        }

        public INamedDorvetecCollection<IAddInPropertyValue> Properties
        {
            get { return this.properties; }
        }
    }
}
