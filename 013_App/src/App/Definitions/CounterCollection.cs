/*
 * Holds the named parameter values for one add-in element and exposes them in three ways: to
 * add-ins as per-scenario views, to a property grid as editable rows, and to XML for saving and
 * loading. PropertyValueStore owns a single name-to-value dictionary, and every other type here
 * reads or writes that dictionary. PropertyValueCollection and ScenarioPropertyValue are
 * per-scenario views that resolve a value only when Value is read, expanding template strings
 * against that scenario's properties at that moment. PropertyGridEditor shows one definition's
 * value, falling back to a defaults store, and writes converted edits back before raising
 * PropertyChanged. Values flagged for encryption are wrapped in EncryptedValue, masked for
 * display, and passed through ExperimentRunner.Encrypt and Decrypt on the way to and from XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using AddInLoader;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Experimentation;
using App.Facility;
using App.Inventory;
using App.Model;
using App.ResourceLocations;
using App.Tables;
using Csv;
using Parsing;
using PropertyGrid;
using GalteZa;
using GalteZa.Extensions;
using Targets;
using PropertyGridFeel = Dorvetec.PropertyGridFeel;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace App.Definitions
{
    #region BehaviorCollection

    /// <summary>
    /// Reference property whose choice is a BehaviorRule. It tells the base class to key rules by
    /// their guid and gives the attribute name that carries that guid.
    /// </summary>
    internal class BehaviorRuleStore : ReferencePropertyBase<BehaviorRule, TravelSteeringType, TravelSteeringBehaviorPropertyDefinition>
    {
        #region Construction

        public BehaviorRuleStore(TravelSteeringBehaviorPropertyDefinition Parent, TableRow scenario) : base(Parent, scenario)
        {
        }

        #endregion

        #region Methods

        public BehaviorRule Behavior()
        {
            // Returns whatever the base reports as the current item. c() dereferences this result
            // directly, so a rule must already be chosen before c() is called.
            return GetCurrentItem();
        }

        protected override Guid GuidOf(BehaviorRule behavior)
        {
            return behavior.GetGuid();
        }

        /// <summary>The properties of the rule chosen (its parameters), to be set by name.</summary>
        public TableRow c() => Behavior().propertyGroup;

        /// <summary>
        /// Attribute name handed to the base class for the selected rule's guid.
        /// </summary>
        protected override string RuleGuidAttributeName => "BehaviorGuid";

        #endregion
    }

    #endregion

    #region AddInPropertyValue

    /// <summary>
    /// Handle that pairs one property name with one scenario and holds no value itself. Each read
    /// of Value goes back to the owning store, so it reflects later edits and the scenario's
    /// current properties.
    /// </summary>
    internal class ScenarioPropertyValue : IAddInPropertyValue
    {
        private readonly PropertyValueStore _owner;
        private readonly ObjectInstance _scenario;
        private readonly string _name;

        public ScenarioPropertyValue(string Name, PropertyValueStore  ownerCollection, ObjectInstance scenario)
        {
            _name = Name;
            _owner = ownerCollection;
            _scenario = scenario;
        }

        private PropertyValueStore GetOwner()
        {
            return _owner;
        }

        private ObjectInstance Scenario => _scenario;

        public string Name => _name;

        /// <summary>
        /// A null owner gives null. Otherwise GetValue unwraps encrypted values, expands template
        /// strings, or returns the raw value, and it returns null for a name that has since been
        /// removed.
        /// </summary>
        public object Value => GetOwner()?.GetValue(Name, Scenario);
    }

    #endregion

    #region AddInPropertyValues
    /// <summary>
    /// Scenario-bound view over a store; GetCollection builds a new one on every call. Lookups,
    /// counting and enumeration are all forwarded to the store along with the scenario.
    /// </summary>
    internal class PropertyValueCollection : INamedDorvetecCollection<IAddInPropertyValue>
    {
        #region Construction

        private readonly PropertyValueStore _store;
        private readonly ObjectInstance _scenario;

        public PropertyValueCollection(PropertyValueStore propertyValuesClass, ObjectInstance scenario)
        {
            _store = propertyValuesClass;
            _scenario = scenario;
        }

        public PropertyValueStore GetStore()
        {
            return _store;
        }

        public ObjectInstance Scenario => _scenario;

        /// <summary>
        /// Goes through FindValue: a null name throws ArgumentNullException, and an unknown name
        /// gives null.
        /// </summary>
        public IAddInPropertyValue this[string name] => GetStore().FindValue(name, Scenario);

        /// <summary>
        /// Every call throws, so callers must enumerate or look up by name.
        /// </summary>
        public IAddInPropertyValue this[int index] => throw new NotSupportedException("Indexing by number is not supported. Use foreach() enumeration, or index by string name.");

        /// <summary>
        /// Counts the stored names; the scenario has no effect on the count.
        /// </summary>
        public int Count => GetStore().CountValues();

        public IEnumerator<IAddInPropertyValue> GetEnumerator()
        {
            // Each pass yields new ScenarioPropertyValue handles over the store's current keys.
            return GetStore().EnumerateValues(Scenario);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
    #endregion

    #region AddInPropertyValuesClass

    /// <summary>
    /// Represents a collection of Parameter/Value pair to supply to an instance of add-in element.
    /// </summary>
    internal class PropertyValueStore : INotifyPropertyChanged
    {
        #region Construction
        private readonly AddInPropertySet _declaration;
        private readonly FacilityModel _model; // Model
        private readonly AddInDataSource _project; // Project
        private readonly IAddInDataCache _dataCache;
        /// <summary>
        /// The one dictionary shared with every PropertyGridEditor and the static helpers. Entries
        /// are raw values, strings that may hold template tokens, EncryptedValue wrappers, or null.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// These two names are used by both WriteXml and ReadXml, so renaming either one stops
        /// previously saved values from being read.
        /// </summary>
        private const string ValuesElementName = "AddInPropertyValues";

        private const string ValueElementName = "AddInPropertyValue";

        private PropertyChangedEventHandler _propertyChanged;

        private EventHandler _changed;

        /// <summary>
        /// Initializes with defValues.
        /// </summary>
        public PropertyValueStore(AddInPropertySet propertyValuesDeclaration, IAddInDataCache dataCache,
            FacilityModel model, AddInDataSource project, bool fill)
        {
            _declaration = propertyValuesDeclaration;
            _dataCache = dataCache;
            _model = model;
            _project = project;
            // With fill set, each declared definition is seeded with its default, converted to the
            // declared type. ReadEntry later overwrites only the names it finds in XML. A default
            // that cannot be converted, such as "abc" for a double, throws out of the constructor.
            if (fill && propertyValuesDeclaration != null)
            {
                foreach (PropertyDefinition def in propertyValuesDeclaration.GetDefinitions())
                {
                    object v = Convert.ChangeType(def.DefaultValue, def.GetValueType());
                    if (def.ValueShouldBeEncrypted)
                    {
                        // Wrapping at seed time matters because SetValue keeps the wrapper on
                        // later writes and WriteXml encrypts only wrapped values. A null default
                        // yields a wrapper whose plain text is null.
                        v = new EncryptedValue(v != null ? v.ToString() : null);
                    }

                    this.GetValues()[def.Name] = v;
                }
            }
        }
        #endregion

        #region Properties

        public INamedDorvetecCollection<IAddInPropertyValue> GetCollection(ObjectInstance scenario)
        {
            return new PropertyValueCollection(this, scenario);
        }

        /// <summary>
        /// Alias of GetCollection; it likewise returns a new view on each call.
        /// </summary>
        public INamedDorvetecCollection<IAddInPropertyValue> GetValuesFor(ObjectInstance scenario) => GetCollection(scenario);

        private AddInPropertySet GetDeclaration()
        {
            return _declaration;
        }

        private FacilityModel GetModel()
        {
            return _model;
        }

        private AddInDataSource Project => _project;

        public bool HasExpressions()
        {
            // Only plain strings are checked; an EncryptedValue is not a string, so its text is
            // never scanned for tokens.
            foreach (object o in this.GetValues().Values)
            {
                string value = o as string;
                if (value != null && TemplateExpander.ContainsTokens(value))
                {
                    return true;
                }
            }

            return false;
        }

        public IAddInDataCache GetDataCache() => _dataCache;
        #endregion

        #region Methods

        public Dictionary<string, object> GetValues()
        {
            return _values;
        }

        /// <summary>
        /// Keeps the plain text in memory. The wrapper marks the value as secret so that MaskValue
        /// hides it and WriteXml encrypts it; ReadEntry creates it from decrypted text.
        /// </summary>
        public class EncryptedValue
        {
            private readonly string _plainValue;

            public string GetPlainValue()
            {
                return _plainValue;
            }

            public EncryptedValue(string value)
            {
                _plainValue = value;
            }
        }

        public IEnumerator<IAddInPropertyValue> EnumerateValues(ObjectInstance scenario)
        {
            foreach (KeyValuePair<string, object> kvp in this.GetValues())
            {
                // Only the key is captured here, and the value is resolved later when Value is
                // read. Changing the dictionary while this enumeration is running makes Dictionary
                // throw InvalidOperationException.
                yield return CreateValue(kvp.Key, scenario);
            }
        }

        private IAddInPropertyValue CreateValue(string name, ObjectInstance scenario)
        {
            return new ScenarioPropertyValue(name, this, scenario);
        }

        internal object GetValue(string name, ObjectInstance scenario)
        {
            // The branches are checked in order: an unknown name gives null, an EncryptedValue
            // gives its plain text without any expansion, a string is expanded, and anything else
            // is returned unchanged.
            if (this.GetValues().TryGetValue(name, out object o))
            {
                if (o is EncryptedValue encryptedWrapper)
                {
                    return encryptedWrapper.GetPlainValue();
                }

                if (o is string value)
                {
                    // Each token is resolved by finding a property with a matching name (via
                    // NameComparer) in the scenario's propertyGroup across all rule origins. A
                    // null scenario or a missing property gives null for that token. The time zone
                    // is null if the model or its runtime is missing.
                    return TemplateExpander.Expand(value,
                        propertyName =>
                        {
                            PropertyInstance pv = scenario?.propertyGroup.Find(v => NameComparer.AreEqual(v.Name, propertyName),
                                RuleOrigin.All);
                            return pv?.StringValue;
                        }, GetModel()?.Runtime?.GetSettings().GetTimeZoneId());
                }

                return o;
            }

            return null;
        }

        /// <summary>
        /// Hides secrets for display. An unflagged value that is not wrapped is returned unchanged.
        /// A wrapper with text "abc" becomes "***". A null, empty or unwrapped flagged value
        /// becomes an empty string, so flagged or wrapped input never comes back as its own text.
        /// </summary>
        private static object MaskValue(object v, bool encrypted)
        {
            if (!encrypted && !(v is EncryptedValue))
            {
                return v;
            }

            if (v == null)
            {
                return string.Empty;
            }

            if (v is EncryptedValue encryptedValue)
            {
                if (string.IsNullOrEmpty(encryptedValue.GetPlainValue()))
                {
                    return string.Empty;
                }

                return "***";
            }

            return string.Empty;
        }

        public static bool TryGetValue2(Dictionary<string, object> propertyValues, string
            name, bool encrypted, out object value)
        {
            value = null;
            // Returns false only when the dictionary is null or lacks the name, which is what lets
            // callers fall back. A stored null still returns true, so it hides any default.
            if (propertyValues != null && propertyValues.TryGetValue(name, out
                    object val))
            {
                value = MaskValue(val, encrypted);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Once a value is wrapped it stays wrapped. For example, with old value
        /// EncryptedValue("a"), setting "b" with encrypted false stores EncryptedValue("b"). A null
        /// value is stored as plain null and drops the wrapper, so the next write is wrapped only
        /// if the flag is set.
        /// </summary>
        public static void SetValue(Dictionary<string, object> values, string name,
            bool encrypted, object value)
        {
            values.TryGetValue(name, out object old);
            if (value != null)
            {
                if (encrypted || old is EncryptedValue)
                {
                    value = new EncryptedValue(value.ToString());
                }
            }

            values[name] = value;
        }

        /// <summary>
        /// <b>defaultPropertyValues</b> is allowed to be null.
        /// If supplied, they have lower precidece than a value stored in <b>this</b>
        /// class.
        /// </summary>
        private class PropertyGridEditor : IGridProperty, IFileDialogInfo, IXmlSchemaSource, IFlagSource
        {
            /// <summary>
            /// One grid row for a single definition. It holds the store's dictionary by reference,
            /// so SetProperty changes the store directly. Its display data is computed from sibling
            /// properties, the hierarchy, the data cache, the model and the project.
            /// </summary>
            private readonly PropertyDefinition _definition;
            private readonly System.Type _propertyType;
            private readonly string _name;
            private readonly Dictionary<string, object> _values;
            private readonly Dictionary<string, object> _defaultValues;
            private readonly PropertyValueStore _owner;
            private readonly INamedDorvetecCollection<IAddInPropertyValue> _properties;
            private readonly INamedDorvetecCollection<IAddInPropertyValue>[] _hierarchicalProperties;
            private readonly bool _encrypted;
            private readonly IAddInDataCache _dataCache;
            private readonly FacilityModel _model;
            private readonly AddInDataSource _project;
            private readonly Func<Table2.ColumnFactory> _getTargetXsd;

            public PropertyGridEditor(PropertyDefinition def, Dictionary<string, object> values,
                Dictionary<string, object>
                defaultPropertyValues, PropertyValueStore owner, INamedDorvetecCollection<IAddInPropertyValue>
                    properties,
                INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, IAddInDataCache dataCache, FacilityModel
                    model,
                AddInDataSource project, Func<Table2.ColumnFactory> getTargetXSDFunc)
            {
                _definition = def;
                _propertyType = def.GetValueType();
                _name = def.Name;
                _values = values;
                _defaultValues = defaultPropertyValues;
                _owner = owner;
                _properties = properties;
                _hierarchicalProperties = hierarchicalProperties;
                _encrypted = def.ValueShouldBeEncrypted;
                _dataCache = dataCache;
                _model = model;
                _project = project;
                _getTargetXsd = getTargetXSDFunc;
            }

            private PropertyDefinition GetDefinition()
            {
                return _definition;
            }

            public System.Type PropertyType => _propertyType;

            public System.Type ValueType => PropertyType;

            public string ErrorText => null;

            public string[] DisplayedValuesNeeded()
            {
                // Only list and file definitions offer a fixed set of choices, computed from
                // sibling and hierarchical properties; every other kind returns null.
                if (this.GetDefinition() is ListSchemaProperty listProperty)
                {
                    return listProperty.GetValues(_properties, _hierarchicalProperties, _dataCache, new EditorContext(_model));
                }

                if (this.GetDefinition() is FileSchemaProperty fileProperty)
                {
                    return fileProperty.GetValues(_properties, _hierarchicalProperties, _dataCache, _project);
                }

                return null;
            }

            public IObjectCollection GetChildren()
            {
                if (this.GetDefinition() is CollectionSchemaProperty collectionProperty)
                {
                    // The collection is seeded with the current text, masked if the value is
                    // secret. SetText is handed over as the write-back, so text coming from it
                    // goes through SetProperty's conversion and change notification.
                    return new Targets.PropertyValueCollection(_owner, collectionProperty, GetProperty()?.ToString(), SetText);
                }

                return null;
            }

            public Color GetColor()
            {
                return Color.Empty;
            }

            public bool HasValidator()
            {
                return false;
            }

            public int ImageIndex()
            {
                return -1;
            }

            public bool IsEnabled()
            {
                return true;
            }

            public bool IsVisible()
            {
                return true;
            }

            public void SetEnabled(bool value)
            {
            }

            public bool ValidateProperty(object Value, ref string msg)
            {
                return true;
            }

            public object GetProperty()
            {
                // Own value first, then the defaults store, then null. Both lookups go through
                // MaskValue, so secret rows show "***" or an empty string.
                if (TryGetValue2(_values, _name, _encrypted, out object value))
                {
                    return value;
                }

                if (TryGetValue2(_defaultValues, _name, _encrypted, out object defValue))
                {
                    return defValue;
                }

                return null;
            }

            public void SetProperty(object newvalue)
            {
                object v = null;
                try
                {
                    // Converts with Convert.ChangeType. With FeatureFlags.DebugEnabled off, a
                    // conversion failure such as "abc" for a double is swallowed and the edit is
                    // dropped with no event; with it on, the exception propagates.
                    v = Convert.ChangeType(newvalue, PropertyType);
                }
                catch when (!FeatureFlags.DebugEnabled)
                {
                    return;
                }

                SetValue(_values, _name, _encrypted, v);
                // Raises PropertyChanged with the definition's name; the store's separate Changed
                // event is not raised here.
                _owner.RaisePropertyChanged(_name);
            }

            public ReferenceRole Type
            {
                get
                {
                    // File definitions map to Secondary, directory definitions to Tertiary, and
                    // all other kinds to Primary.
                    if (this.GetDefinition() is FileSchemaProperty)
                    {
                        return ReferenceRole.Secondary;
                    }

                    if (this.GetDefinition() is DirectorySchemaProperty)
                    {
                        return ReferenceRole.Tertiary;
                    }

                    return ReferenceRole.Primary;
                }
            }

            public string InitialDirectory
            {
                get
                {
                    if (this.GetDefinition() is FileSchemaProperty fileProperty)
                    {
                        return fileProperty.GetInitialDirectory(_properties, _hierarchicalProperties, _dataCache, _project);
                    }

                    if (this.GetDefinition() is DirectorySchemaProperty)
                    {
                        // For directories, the dialog starts at the row's current value.
                        return GetProperty()?.ToString();
                    }

                    return null;
                }
            }

            public string Filter
            {
                get
                {
                    if (this.GetDefinition() is FileSchemaProperty fileProperty)
                    {
                        return fileProperty.FileFilter;
                    }

                    return null;
                }
            }

            bool IFlagSource.Flag
            {
                // True only for text definitions marked multi-line.
                get { return this.GetDefinition() is TextProperty{IsMultiLine: true}; }
            }

            public GridTextSet GetXmlAndTargetXsd()
            {
                GridTextSet r = new GridTextSet();
                // Primary text is set only for string-list definitions. The secondary and tertiary
                // texts come from a fresh call to the callback each time, when one was supplied.
                if (this.GetDefinition() is StringListSchemaProperty stringListProperty)
                {
                    r.SetPrimaryText(stringListProperty.GetXml(_properties, _hierarchicalProperties, _dataCache));
                }

                if (_getTargetXsd != null)
                {
                    Table2.ColumnFactory info = _getTargetXsd();
                    r.SetSecondaryText(info.FirstName);
                    r.SetTertiaryText(info.SecondName);
                }

                return r;
            }

            private void SetText(string text)
            {
                SetProperty(text);
            }
        }
        #endregion

        #region Xml Serialization

        public void WriteXml(XmlWriter writer)
        {
            // An empty store writes no element at all, and ReadXml returns null unless the reader
            // is positioned on that element. Entries are written sorted by key, so the output
            // order does not depend on dictionary order.
            if (this.GetValues().Count > 0)
            {
                writer.WriteStartElement(ValuesElementName);
                foreach (KeyValuePair<string, object> kvp in this.GetValues().OrderBy(entry
                    => entry.Key))
                {
                    writer.WriteStartElement(ValueElementName);

                    XmlHelper.WriteAttribute(writer, "Name", kvp.Key);
                    if (kvp.Value is EncryptedValue)
                    {
                        EncryptedValue casted =
                            kvp.Value as EncryptedValue;
                        // A secret with blank plain text writes no value element. ReadEntry then
                        // finds neither Value nor EncryptedValue and skips the entry, so after
                        // reload that name holds only its seeded default, if any.
                        if (!string.IsNullOrWhiteSpace(casted.GetPlainValue()))
                        {
                            string encryptedValue =
                                ExperimentRunner.Encrypt(casted.GetPlainValue());
                            XmlHelper.WriteElement(writer, "EncryptedValue", encryptedValue);
                        }
                    }
                    else
                    {
                        // Invariant culture keeps numbers portable; for example 2.5 is written as
                        // "2.5" whatever the current locale. A null value writes neither Value nor
                        // Type, leaving only Name, which ReadEntry discards.
                        string stringValue = kvp.Value == null ? null : Convert.ToString(kvp.Value, CultureInfo.InvariantCulture);
                        if (stringValue != null)
                            XmlHelper.WriteElement(writer, "Value", stringValue);
                    }

                    Type dataType = kvp.Value?.GetType();

                    if (dataType != null)
                    {
                        // Only double, string and bool get a type name. Any other runtime type,
                        // EncryptedValue included, writes an empty Type.
                        string type = string.Empty;
                        if (dataType == typeof(double))
                            type = "Double";
                        else if (dataType == typeof(string))
                            type = "String";
                        else if (dataType == typeof(bool))
                            type = "Boolean";

                        XmlHelper.WriteElement(writer, "Type", type);
                    }

                    writer.WriteEndElement(); // End Element
                }

                writer.WriteEndElement(); // End AddInPropertyValues Element.
            }
        }

        private bool ReadValuesElement(XmlReader reader)
        {
            // ReadEntries handles the children. The returned flag is what ReadXml uses to choose
            // between returning the store and returning null.
            return XmlHelper.ReadElement(reader, ValuesElementName, null, ReadEntries);
        }

        public static PropertyValueStore ReadXml(XmlReader reader, AddInPropertySet propValueDeclaration, bool fill,
            IAddInDataCache dataCache,
            FacilityModel model, AddInDataSource project)
        {
            // The store is built only when the reader is positioned on the values element. Filling
            // with defaults happens before reading, so names missing from the XML keep their
            // defaults.
            if (reader.Name == ValuesElementName)
            {
                PropertyValueStore r = new PropertyValueStore(propValueDeclaration, dataCache, model, project, fill);
                if (r.ReadValuesElement(reader))
                {
                    return r;
                }
            }

            return null;
        }

        private bool ReadEntries(XmlReader reader)
        {
            return XmlHelper.ReadElement(reader, ValueElementName, ReadEntry, null);
        }

        private void ReadEntry(XmlReader reader)
        {
            string name = null;
            string value = null;
            string encrypted = null;
            string type = null;
            XmlHelper.ReadValue(reader, "Name", (text) => name = text);
            XmlHelper.ReadValue(reader, "Value", (text) => value = text);
            XmlHelper.ReadValue(reader, "EncryptedValue", (text) => encrypted = text);
            XmlHelper.ReadValue(reader, "Type", (text) => type = text);

            // An entry without a usable name is ignored.
            if (string.IsNullOrWhiteSpace(name))
                return;
            object v = null;

            // EncryptedValue takes priority over Value and Type; it is decrypted and rewrapped so
            // the value stays secret.
            if (!string.IsNullOrWhiteSpace(encrypted))
            {
                v = new EncryptedValue(ExperimentRunner.Decrypt(encrypted));
            }
            else if (type != null)
            {
                Type t = null;
                // Type names are matched case-insensitively. A name matching none of the three
                // leaves t null, and v stays null.
                if (string.Compare(type, "Double", true) == 0)
                    t = typeof(double);
                else if (string.Compare(type, "String", true) == 0)
                    t = typeof(string);
                else if (string.Compare(type, "Boolean", true) == 0)
                    t = typeof(bool);
                if (t != null)
                {
                    if (value != null)
                    {
                        try
                        {
                            // With FeatureFlags.DebugEnabled off, text that fails to convert, such
                            // as "yes" for Boolean, becomes null; with it on, the exception
                            // propagates.
                            v = Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
                        }
                        catch when (!FeatureFlags.DebugEnabled)
                        {
                            v = null;
                        }
                    }
                }
            }

            // An entry is stored only when Value or EncryptedValue was present. A Value with a
            // missing or unrecognized Type is therefore stored as null, overriding any seeded
            // default.
            if (value != null || encrypted != null)
                this.GetValues()[name] = v;
        }

        /// <summary>
        /// Adds one grid row per definition in the declaration passed in, and every row writes into
        /// this store's dictionary. The defaults store is optional and supplies values only for
        /// names this store lacks.
        /// </summary>
        internal void AddGridItems(AddInPropertySet propertyValuesDeclaration, PropertyGridItem categoryItem, GridItemList prop,
            INamedDorvetecCollection<IAddInPropertyValue> properties,
            INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, PropertyValueStore
                defaultPropertyValues = null,
            Func<Table2.ColumnFactory> getTargetXSDFunc = null)
        {
            foreach (PropertyDefinition def in propertyValuesDeclaration.GetDefinitions())
            {
                Dictionary<string, object> values = GetValues();

                PropertyGridEditor pv = new PropertyGridEditor(def, values,
                    defaultPropertyValues?.GetValues(),
                    this, properties, hierarchicalProperties, GetDataCache(), GetModel(), Project, getTargetXSDFunc);
                // The row starts from the masked value, so a secret row holds "***" or an empty
                // string rather than the plain text.
                object value = pv.GetProperty();
                PropertyGridFeel pgf = PropertyGridFeel.edit;
                // The first match wins. Bool and list definitions get list; file gets
                // buttoneditlist; directory, collection and string-list get buttonedit; multi-line
                // text gets buttonedit; credential gets credentialEdit; anything else gets edit.
                if (def.GetValueType() == typeof(bool) || def is ListProperty)
                    pgf = PropertyGridFeel.list;
                else if (def is FileSchemaProperty)
                    pgf = PropertyGridFeel.buttoneditlist;
                else if (def is DirectorySchemaProperty || def is CollectionSchemaProperty || def is StringListSchemaProperty)
                    pgf = PropertyGridFeel.buttonedit;
                else if (def is TextProperty textProperty && textProperty.IsMultiLine)
                    pgf = PropertyGridFeel.buttonedit;
                else if (def is CredentialProperty)
                    pgf = PropertyGridFeel.credentialEdit;

                PropertyGridItem item = new PropertyGridItem(def.Name, categoryItem, value,
                    def.DefaultValue,
                    pgf, def.Description, pv);
                // A blank display name leaves the row showing the definition's name.
                if (!string.IsNullOrWhiteSpace(def.DisplayName))
                {
                    item.DisplayName = def.DisplayName;
                }

                prop.Add(item);
            }
        }

        public IAddInPropertyValue FindValue(string name, ObjectInstance scenario)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            // Only stored names are found; defaults and declarations are not consulted.
            if (this.GetValues().ContainsKey(name))
            {
                return CreateValue(name, scenario);
            }

            return null;
        }

        public int CountValues()
        {
            return this.GetValues().Count;
        }
        #endregion

        #region Events

        public event PropertyChangedEventHandler
            PropertyChanged
            {
            // Handlers are combined by hand; RaisePropertyChanged is what invokes them, after each
            // grid edit.
            add => _propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(_propertyChanged, value);
            remove => _propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(_propertyChanged, value);
        }

        internal void RaisePropertyChanged(string propertyName)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void RaiseChanged()
        {
            _changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Separate from PropertyChanged and carries no property name; it is fired only by
        /// RaiseChanged.
        /// </summary>
        internal event EventHandler Changed
        {
            add => _changed = (EventHandler)Delegate.Combine(_changed, value);
            remove => _changed = (EventHandler)Delegate.Remove(_changed, value);
        }

        #endregion
    }
    #endregion
}
