/*
 * Models one named element inside a facility: its scope, states, event bindings and property
 * values, plus how it appears in the property grid and in saved XML. At run time an element has no
 * state of its own. Its per-run state lives in ElementRunSpace objects stored in a parent
 * ObjectRunSpace's ElementRunSpaces array, at the slot given by RunSpaceIndex. GetRunSpace,
 * AddNewRunSpace and RemoveExistingRunSpace find, insert and drop those slots. Saving goes through
 * WriteElementXml. Loading goes through CreateFromXml, which resolves the definition, reuses or
 * creates the element and then calls ReadFromXml, whose virtual hooks let subclasses read their
 * own attributes and body.
 */
namespace App.Elements
{
    using AddInContexts;
    using AddInRegistry;
    using App.Diagnostics;
    using App.Facility;
    using App.Memory;
    using App.Model;
    using App.Properties;
    using App.ResourceLocations;
    using App.Storage;
    using App.Support;
    using Csv;
    using Engine;
    using Parsing;
    using PropertyGrid;
    using Dorvetec;
    using GalteZa;
    using Dorvetec.DorvetecEnums;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Xml;
    using ValueProviders;

    internal abstract partial class Element : ObjectInstance, IOwnershipCheck, IItemDescriptor, IRenameValidator, IElementObject, IPropertyObject
    {
        /// <summary>
        /// Event bindings of this element. A run space made from it gets one ElementEvent per
        /// entry, in this same order.
        /// </summary>
        public EventBindingList Events;
        private ElementScope scope;
        /// <summary>
        /// State values of this element. Each entry becomes the StateRunSpace at the same position
        /// in every run space created for the element.
        /// </summary>
        public StateValueList States;
        /// <summary>
        /// Slot of this element's run space in a parent ObjectRunSpace.ElementRunSpaces array.
        /// GetRunSpaceOutOfParent reads that slot and AddNewRunSpace inserts at it, so it has to
        /// match the array's order.
        /// </summary>
        public int RunSpaceIndex;
        private const string ElementXmlName = "Element";
        public static readonly string InstanceNamePropertyName = nameof(InstanceName);
        /// <summary>
        /// Bound to property value 0 by BindPropertyInstanceReferences. It backs IsTrueFor (which
        /// decides reporting) and the Get/SetBoolValue text.
        /// </summary>
        private BooleanProperty booleanProperty;
        /// <summary>
        /// Saved as the AutoCreated attribute. On load, CreateFromXml uses it to reuse an existing
        /// element of the same name, and it changes the Group text.
        /// </summary>
        private bool autoCreated;
        private ObjectReferenceProperty owner;
        public const string NameXmlName = "Name";
        private const string AutoCreatedXmlName = "AutoCreated";
        /// <summary>
        /// True only while ReadFromXml runs. The finally block resets it even when reading throws.
        /// </summary>
        private bool isReading;
        /// <summary>
        /// Name raised when AutoCreated changes, because the Group text depends on AutoCreated.
        /// </summary>
        private static readonly string GroupPropertyName = global::Resources.PropertyNameResolver<Element>.A<string>(e => e.Group);
        [Dorvetec.Containers.AdditionalPropertyBagInstanceTypeListProperty]
        [System.ComponentModel.DisplayName("Public")]
        [Obfuscation(Exclude = true)]
        [System.ComponentModel.Category("General")]
        public bool Public { get { return this.GetScope() == ElementScope.Public; } set { this.SetScope(value ? ElementScope.Public : ElementScope.Private); } }
        public ObjectReferenceProperty Owner { get { return this.owner; } set { this.owner = value; } }

        /// <summary>The definition this element is an instance of, under the names its callers use.</summary>
        public PropertyGridContext dVy => this.definition;
        public PropertyGridContext DefiningModel => this.definition;
        public PropertyGridContext Model => this.definition;
        public PropertyGridContext ParentDefinition => this.definition;

        /// <summary>The element's property values, one for each of its definition's property definitions, by index.</summary>
        public TableRow dVz => this.propertyGroup;
        public TableRow Properties => this.propertyGroup;

        /// <summary>The element's state values under their short name.</summary>
        public StateValueList FWz => this.States;

        /// <summary>The element's event bindings under their short name.</summary>
        public EventBindingList FWZ => this.Events;

        public abstract ElementRunSpace CreateElementRunSpace(ObjectRunSpace parentObjectRunSpace, SimulationRun runContext);

        public abstract int IconIndex { get; }

        /// <summary>
        /// States and Events are created before the property references are bound, and binding
        /// starts at index 0. Because BindPropertyInstanceReferences is virtual, an override runs
        /// here before the derived constructor's body, so it may use only state the base
        /// constructors have set.
        /// </summary>
        protected Element(ElementDefinitionBase type_definition, string instance_name, ElementScope scope) : base(type_definition, instance_name)
        {
            this.scope = scope;
            this.States = new StateValueList(this);
            this.Events = new EventBindingList(this);
            this.BindPropertyInstanceReferences(0);
        }
        /// <summary>
        /// Caches typed references to property values by position and returns the next unused
        /// index. An override can call this first and then keep binding from the returned index.
        /// </summary>
        protected virtual int BindPropertyInstanceReferences(int idx)
        {
            this.booleanProperty = (BooleanProperty)(object)this.propertyGroup[idx++];
            return idx;
        }
        public override string InstanceName
        {
            get { return base.InstanceName; }
            set
            {
                // Only a real change is acted on. The old name is captured before assignment so
                // the parent's RenameGroupItem can find the entry under its previous name.
                if (value != this.InstanceName)
                {
                    string old_name = this.InstanceName;
                    base.InstanceName = value;
                    this.RaisePropertyChanged(InstanceNamePropertyName);
                    if (this.Parent != null) this.Parent.RenameGroupItem(this, old_name);
                }
            }
        }
        protected override bool CaresAboutNameError { get { return false; } }

        [SpecialName]
        public ElementScope GetScope()
        {
            return this.scope;
        }

        [SpecialName]
        public void SetScope(ElementScope scope)
        {
            this.scope = scope;
            this.RaisePropertyChanged(nameof(Public));
        }

        [SpecialName]
        public bool IsPublic()
        {
            return this.scope == ElementScope.Public;
        }

        /// <summary>
        /// Finds this element's run space by starting at the given object run space and climbing
        /// ParentObjectRunSpace2 until that run space's facility relates to this element's Parent
        /// as gMZ, then indexing by RunSpaceIndex. It returns null when either the argument or
        /// Parent is null, or when the top is passed without a match. When the given run space is
        /// this element itself, it is returned directly.
        /// </summary>
        public ElementRunSpace GetRunSpace(ObjectRunSpace parent_object_run_space)
        {
            if (parent_object_run_space == null || this.Parent == null)
            {
                return null;
            }
            if (parent_object_run_space.Definition == this)
            {
                return parent_object_run_space;
            }
            FacilityModel pC_Definition = parent_object_run_space.Definition.definition as FacilityModel;
            ObjectRunSpace current = parent_object_run_space;
            while (pC_Definition.CompareInheritance(this.Parent) != FacilityModel.FacilityRelation.gMZ)
            {
                current = current?.ParentObjectRunSpace2;
                if (current == null)
                {
                    return null;
                }
                pC_Definition = current.Definition.definition as FacilityModel;
                // The argument is moved up too, so the final lookup indexes the ancestor that
                // matched.
                parent_object_run_space = current;
            }
            return this.GetRunSpaceOutOfParent(parent_object_run_space);
        }

        protected virtual ElementRunSpace GetRunSpaceOutOfParent(ObjectRunSpace parent_object_run_space)
        {
            return parent_object_run_space.ElementRunSpaces[this.RunSpaceIndex];
        }

        [SpecialName]
        public int GetParentIndex()
        {
            return 0;
        }

        /// <summary>
        /// Clears the found run space with ResultKind.Member1, then rebuilds the parent's array
        /// without it. Example: [a, b, c] with b removed gives i = 2, the list [a, c] and a new
        /// array of length 2. A one-slot array becomes empty.
        /// </summary>
        public virtual void RemoveExistingRunSpace(ObjectRunSpace parent_object_run_space)
        {
            ElementRunSpace one_element_run_space = this.GetRunSpace(parent_object_run_space);
            if (one_element_run_space == null)
            {
                return;
            }
            one_element_run_space.Clear(ResultKind.Member1);
            int i = parent_object_run_space.ElementRunSpaces.Length - 1;
            if (i <= 0)
            {
                parent_object_run_space.ElementRunSpaces = Array.Empty<ElementRunSpace>();
            }
            else
            {
                List<ElementRunSpace> list = new List<ElementRunSpace>(i);
                for (int i2 = 0; i2 <= i; i2++)
                {
                    ElementRunSpace item = parent_object_run_space.ElementRunSpaces[i2];
                    if (item != one_element_run_space)
                    {
                        list.Add(item);
                    }
                }
                parent_object_run_space.ElementRunSpaces = new ElementRunSpace[i];
                list.CopyTo(parent_object_run_space.ElementRunSpaces);
            }
        }

        /// <summary>
        /// Builds a run space for this element under the given object run space, using the
        /// simulation run taken from that object run space, and puts it at RunSpaceIndex (or as the
        /// only item when the array is null).
        /// </summary>
        public virtual void AddNewRunSpace(ObjectRunSpace pro)
        {
            ElementRunSpace newItem = this.CreateElementRunSpace(pro, ((ElementRunSpace)pro).GetRunSpaceContext());
            if (pro.ElementRunSpaces != null)
            {
                pro.ElementRunSpaces = Element.InsertItem<ElementRunSpace>(pro.ElementRunSpaces, newItem, this.RunSpaceIndex);
            }
            else
            {
                pro.ElementRunSpaces = new ElementRunSpace[1];
                pro.ElementRunSpaces[0] = newItem;
            }
            // With both flags true, Initialize reinitializes every state and then initializes its
            // statistics. The reset branch is skipped because doPositioning is true.
            newItem.Initialize(doPositioning: true, calledDuringRuntimeAdded: true);
        }

        /// <summary>
        /// Returns a new array one longer, with newItem at index and later items shifted right.
        /// Example: [a, b] with x at 1 gives [a, b, null], then the shift gives [a, b, b] and
        /// finally [a, x, b]. An index equal to the old length appends. The index has to lie
        /// between 0 and the old length.
        /// </summary>
        protected static T[] InsertItem<T>(T[] items, T newItem, int index) where T : ElementRunSpace
        {
            int num = items.Length + 1;
            T[] array = new T[num];
            items.CopyTo(array, 0);
            if (index == num - 1)
            {
                array[num - 1] = newItem;
            }
            else
            {
                for (int num2 = array.Length - 1; num2 > index; num2--)
                {
                    array[num2] = array[num2 - 1];
                }
                array[index] = newItem;
            }
            return array;
        }
        public override string GetGridObjectClassName()
        {
            return this.definition.GetGridObjectClassName();
        }
        /// <summary>
        /// Climbing starts at parent.ParentFacility, not at parent itself, so an element whose
        /// Parent is exactly the given facility gives false.
        /// </summary>
        public bool IsInHierarchyOf(FacilityModel parent)
        {
            FacilityModel eroDefinition_;
            for (eroDefinition_ = parent.ParentFacility; eroDefinition_ != null; eroDefinition_ = eroDefinition_.ParentFacility)
            {
                if (this.Parent == eroDefinition_)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds, in order: a basic category, one item per property group of the definition (under
        /// its parent group's category when it has one), the name, description and public items in
        /// the basic category, then the base class's items. The basic category is passed false
        /// afterwards.
        /// </summary>
        public override GridItemList GetGridPropertyItemList(GridItemList GridList, PropertyGridContext UserElicitable)
        {
            ElementDefinitionBase aeDefinition_ = (ElementDefinitionBase)this.definition;
            PropertyGridItem basicGrid = GridList.AddCategory(ResourceStrings.DE());
            foreach (PropertyGroup sgp in aeDefinition_.Bw().A())
            {
                PropertyGridItem yt = null;
                if (sgp.GetParentGroup() is not null) yt = GridList.AddCategory(sgp.GetParentGroup().Name);
                GridList.Add(PropertyGridItem.A(sgp.Name, sgp.GetDisplayName(), yt, sgp.Description, sgp.InitiallyExpanded));
            }

            GridList.Add(new PropertyGridItem(ResourceStrings.Ri(), basicGrid, this.InstanceName, this.InstanceName, PropertyGridFeel.none,
                ResourceStrings.RI(), new InstanceNameProperty(this)));
            GridList.Add(new PropertyGridItem(ResourceStrings.Rh(), basicGrid, Description, Description, PropertyGridFeel.multilineedit, ResourceStrings.RH(), new GridPropertyBase<string>(() => this.Description, vParameter => this.Description = vParameter, null, null, null, null, null, null, null)));
            // Public is offered as a True/False choice and written back as a Public or Private
            // scope.
            GridList.Add(new PropertyGridItem(ResourceStrings.Rj(), basicGrid, this.GetScope() == ElementScope.Public, this.GetScope() == ElementScope.Public, PropertyGridFeel.none, ResourceStrings.RJ(), new GridPropertyBase<bool>(() => this.GetScope() == ElementScope.Public,
                val => this.SetScope(val ? ElementScope.Public : ElementScope.Private),
                () => new string[] { "True", "False" })));
            base.GetGridPropertyItemList(GridList, UserElicitable);
            basicGrid.A(false);
            return GridList;
        }
        protected partial class InstanceNameProperty : GridPropertyBase<string>, IRestorableProperty
        {
            private readonly Element element;
            public InstanceNameProperty(Element element) : base(() => element.InstanceName, value => element.InstanceName = value)
            {
                this.element = element;
            }
            public object SetRestorableProperty(object value, object restorehandle)
            {
                // The using declaration disposes the pending change when the method ends, after
                // the inner Dispose6 scope has closed and ScopeState has been read.
                using var pendingChange = element.Parent?.BeginPendingChange(element, restorehandle);
                if (pendingChange is null)
                {
                    return null;
                }

                using (pendingChange.Dispose6())
                {
                    // A null value leaves the name unchanged but still returns the scope state.
                    if (value != null)
                    {
                        element.InstanceName = value.ToString();
                    }
                }
                return pendingChange.ScopeState();
            }
        }
        public object Item { get { return this; } }

        public string Name { get { return this.InstanceName; } }

        [Obfuscation(Exclude = true)]
        public string Group { get { var category = string.Format(ResourceStrings.iM(), CsvEscaping.A(this.definition.Name)); if (this.AutoCreated) { return string.Format(ResourceStrings.bH(), category); } else { return category; } } }
        public int GroupImportance { get { return 0; } }
        public string DisplayName { get { return this.InstanceName; } }
        public string ObjectType { get { return this.definition.GetGridObjectClassName(); } }
        public string Category { get { return null; } }
        public Image Icon { get { return null; } }
        public int StateIconIndex { get { return 0; } }
        public string Summary { get { return null; } }

        public void Rename(string newName) { this.InstanceName = newName; }

        /// <summary>
        /// Name validation takes its flag from the export settings of the definition's HXo.
        /// </summary>
        public bool CanRenameTo(string text, ref string errMessage) { ExportSettings settings = ExportSettings.A(this.definition.HXo); return this.IsValidInstanceName(text, settings.Bf(), ref errMessage); }

        /// <summary>
        /// Without a parent no rename is allowed. An enabled parent accepts any text unchecked.
        /// Otherwise the text is validated, and on failure the validator's message is replaced with
        /// ResourceStrings.nD().
        /// </summary>
        public bool CanInteractivelyRenameTo(string text, ref string errMessage)
        {
            if (this.Parent == null)
            {
                return false;
            }
            if (this.Parent.IsEnabled())
            {
                return true;
            }
            if (this.IsValidInstanceName(text, false, ref errMessage))
            {
                return true;
            }
            errMessage = ResourceStrings.nD();
            return false;
        }

        public string TypeName { get { return this.ParentName; } }

        internal bool IsTrueFor(ObjectRunSpace objectRunSpace)
        {
            // Evaluates the boolean property against the given object run space. Only a positive
            // result counts as true, so 0 or a negative value is false.
            return (double)this.booleanProperty.F(null, objectRunSpace) > 0;
        }

        public void SetBoolValue(bool val)
        {
            {
                // The property stores expression text, so the bool is written as the literal
                // "True" or "False".
                if (val) this.booleanProperty.HXJ = "True"; else this.booleanProperty.HXJ = "False";
            }
        }

        internal bool GetBoolValue()
        {
            string expression = booleanProperty.HXJ;
            // True only when the stored expression is set and compares as "True", so null gives
            // false.
            return expression != null && NameComparer.A(expression, "True");
        }

        public virtual UnitType GetUnits()
        {
            return (UnitType)0;
        }
        public virtual object NotifyRemoving()
        {
            return null;
        }
        public virtual void NotifyRestored(object uiEventData)
        {
        }
        public virtual bool AutoCreated
        {
            get
            {
                return this.autoCreated;
            }
            set
            {
                this.autoCreated = value;
                // Only the Group change is raised here, not a change for AutoCreated itself.
                this.RaisePropertyChanged(GroupPropertyName);
            }
        }

        /// <summary>
        /// Resolves a saved property name through the definition. A property inside a repeat group
        /// resolves to its cell in the group's last row; for example, with 3 rows it returns
        /// fdk[2][dup], so loading fills the newest row. Other properties are found by their dup
        /// index, and unknown names fall back to the base lookup.
        /// </summary>
        public sealed override PropertyInstance GetPropertyForLoad(string name, LoadContext loadContext)
        {
            ElementDefinitionBase elementDefinition = this.definition as ElementDefinitionBase;
            if (elementDefinition != null)
            {
                PropertyDefinition propertyDefinition = elementDefinition.GetPropertyForLoad(name, loadContext);
                if (propertyDefinition != null)
                {
                    if (propertyDefinition.duy != null && propertyDefinition.duy.dvg != null)
                    {
                        int groupIndex = propertyDefinition.duy.dvg.dup;
                        RepeatGroup repeatGroup = (object)this.propertyGroup[groupIndex] as RepeatGroup;
                        if (repeatGroup != null)
                        {
                            int lastRow = repeatGroup.fdk.Count - 1;
                            return repeatGroup.fdk[lastRow][propertyDefinition.dup];
                        }
                    }
                    return this.propertyGroup[propertyDefinition.dup];
                }
            }
            return base.GetPropertyForLoad(name, loadContext);
        }

        public virtual void NotifyStateInstanceValueChanged()
        {
            // A state value change is passed on to the parent as a glt change, if there is a
            // parent.
            this.Parent?.Update(FacilityModel.ChangeKind.glt);
        }

        public virtual AutoCompleteChoiceType AutoCompleteChoiceType
        {
            get { return AutoCompleteChoiceType.ElementInstance; }
        }

        public virtual ColorIndex AutoCompleteChoiceIconIndex
        {
            get { return ColorIndex.Member5; }
        }

        #region Default XML IO
        /// <summary>
        /// Written as the Type attribute. CreateFromXml feeds that text to
        /// ElementDefinitionBase.FindDefinition, so it has to identify the definition.
        /// </summary>
        protected virtual string XmlType
        {
            get { return this.definition.Name; }
        }
        protected virtual string ReadableXmlType
        {
            get { return this.XmlType; }
        }

        protected virtual void WriteAttributesToXml(XmlWriter writer)
        {
        }

        /// <summary>
        /// The property group writes first, then the subclass hook.
        /// </summary>
        protected virtual void WriteWholeBodyToXml(XmlWriter writer, XmlWriteContext referenceKeyManager)
        {
            this.propertyGroup.C(writer, referenceKeyManager);
            this.WriteAttributesToXml(writer);
        }

        /// <summary>
        /// Writes an Element node with Type, ReadableType (only when it differs from Type),
        /// AutoCreated and Name. Scope is written only when Public and Description only when
        /// non-empty; the body comes last. ReadFromXml and CreateFromXml read back these same
        /// names.
        /// </summary>
        public void WriteElementXml(XmlWriter writer, XmlWriteContext referenceKeyManager)
        {
            writer.WriteStartElement(ElementXmlName);
            Parsing.XmlHelper.a(writer, "Type", this.XmlType);
            if (this.XmlType != this.ReadableXmlType)
            {
                Parsing.XmlHelper.a(writer, "ReadableType", this.ReadableXmlType);
            }
            Parsing.XmlHelper.A(writer, AutoCreatedXmlName, this.AutoCreated);
            Parsing.XmlHelper.a(writer, NameXmlName, this.InstanceName);
            if (this.GetScope() == ElementScope.Public)
            {
                Parsing.XmlHelper.a(writer, "Scope", "Public");
            }
            if (!string.IsNullOrEmpty(this.Description))
            {
                Parsing.XmlHelper.a(writer, "Description", this.Description);
            }
            this.WriteWholeBodyToXml(writer, referenceKeyManager);
            writer.WriteEndElement();
        }

        protected virtual void ReadAttributesFromXml(XmlReader reader, LoadContext documentConversionInfo, Dictionary<string, string> readOnlyItems_)
        {
        }

        protected virtual bool ReadBodyFromXml(XmlReader reader, LoadContext documentConversionInfo)
        {
            return false;
        }

        protected virtual void ReadFromXmlDone(XmlReader reader, LoadContext documentConversionInfo, Dictionary<string, string> readOnlyItems_)
        {
        }

        /// <summary>
        /// The property group gets the first chance at each body node, then the subclass hook.
        /// False means nothing consumed the node.
        /// </summary>
        protected virtual bool ReadWholeBodyFromXml(XmlReader reader, LoadContext documentConversionInfo, string elementName)
        {
            if (this.propertyGroup.ReadXml(reader, documentConversionInfo))
            {
                return true;
            }
            if (this.ReadBodyFromXml(reader, documentConversionInfo))
            {
                return true;
            }
            return false;
        }

        protected virtual bool TrackReadInObjectRenames { get { return false; } }

        protected virtual bool SetInstanceNameOnPaste { get { return true; } }

        /// <summary>
        /// Indicates whether the element is currently reading from XML.
        /// </summary>
        [SpecialName]
        public bool IsReading()
        {
            return this.isReading;
        }

        [SpecialName]
        private void SetReading(bool value)
        {
            this.isReading = value;
        }
        /// <summary>
        /// Reads attributes through a callback, body nodes through ReadWholeBodyFromXml and
        /// completion through ReadFromXmlDone. The same dictionary is handed to
        /// ReadAttributesFromXml and ReadFromXmlDone so values seen early can be used at the end.
        /// </summary>
        public void ReadFromXml(XmlReader reader, LoadContext documentConversionInfo)
        {
            Dictionary<string, string> readOnlyItems_ = new();
            string elementName = reader.Name;

            SetReading(true);
            try
            {
                Parsing.XmlHelper.A(reader, reader.Name, r =>
                {
                    var copiedInstanceName = r.GetAttribute(NameXmlName);

                    var modified = false;
                    // The saved name is applied unless the format is DQw and
                    // SetInstanceNameOnPaste is false.
                    if ((documentConversionInfo.d() == LoadContext.ExperimentFormat.DQw && SetInstanceNameOnPaste) || (documentConversionInfo.d() != LoadContext.ExperimentFormat.DQw))
                    {
                        // A missing or empty name, or one that NameComparer.a matches to the
                        // current name, is skipped.
                        if (!String.IsNullOrEmpty(copiedInstanceName) && !NameComparer.a(copiedInstanceName, InstanceName))
                        {
                            // In the DQw format the parent turns the saved name into a unique one,
                            // so reading can't clash with an existing sibling.
                            if (documentConversionInfo.d() == LoadContext.ExperimentFormat.DQw && Parent != null)
                            {
                                string uniqueName = Parent.GetUniqueName(copiedInstanceName, false);
                                if (InstanceName != uniqueName)
                                {
                                    InstanceName = uniqueName;
                                    modified = true;
                                }
                            }
                            else if (InstanceName != copiedInstanceName)
                            {
                                InstanceName = copiedInstanceName;
                                modified = true;
                            }
                        }
                    }
                    if (modified)
                    {
                        // Runs only when the name actually changed.
                        propertyGroup.Bz();
                    }

                    if (TrackReadInObjectRenames)
                    {
                        // The rename is recorded even when the name did not change, giving an
                        // identical old and new pair.
                        documentConversionInfo.RecordRename(copiedInstanceName, InstanceName);
                    }
                    Parsing.XmlHelper.A(reader, AutoCreatedXmlName, val => AutoCreated = val);

                    // Only Public is applied. A missing Scope attribute leaves the current scope
                    // as it is.
                    if (NameComparer.A(r.GetAttribute("Scope"), "Public"))
                    {
                        SetScope(ElementScope.Public);
                    }

                    // An empty or missing description keeps the existing one.
                    string description = r.GetAttribute(nameof(Description));
                    if (!string.IsNullOrEmpty(description))
                    {
                        Description = description;
                    }

                    ReadAttributesFromXml(reader, documentConversionInfo, readOnlyItems_);
                }, null, r => this.ReadWholeBodyFromXml(r, documentConversionInfo, elementName), r => this.ReadFromXmlDone(r, documentConversionInfo, readOnlyItems_));
            }
            finally
            {
                SetReading(false);
            }
        }
        /// <summary>
        /// Returns null when the reader is not on an Element node or its Type is empty. An unknown
        /// type is reported (through loadContext.C when Type parses as a Guid, otherwise as a
        /// warning) and replaced by a placeholder definition. An auto-created element reuses the
        /// first existing element with that name and element type. Otherwise a new private element
        /// is made under a unique name based on "Element", and ReadFromXml then gives it the saved
        /// name.
        /// </summary>
        public static Element CreateFromXml(XmlReader reader, LoadContext loadContext, FacilityModel facility, AgentStatistics.ModelContext modelContext)
        {
            reader.MoveToContent();
            if (reader.Name == ElementXmlName)
            {
                string typeName = reader.GetAttribute("Type");
                string readableTypeName = typeName;
                Parsing.XmlHelper.A(reader, "ReadableType", val => readableTypeName = val);

                bool auto_created = false;
                Parsing.XmlHelper.A(reader, AutoCreatedXmlName, val => auto_created = val);
                if (!string.IsNullOrEmpty(typeName))
                {
                    ElementDefinitionBase elementDefinition = ElementDefinitionBase.FindDefinition(typeName, modelContext);
                    if (elementDefinition == null)
                    {
                        if (Guid.TryParse(typeName, out Guid result))
                        {
                            loadContext.C(string.Format(ResourceStrings.UG(), readableTypeName));
                        }
                        else
                        {
                            loadContext.AddWarning(string.Format(ResourceStrings.UG(), readableTypeName), null);
                        }
                        elementDefinition = PlaceholderElementDefinition.CreateDefinition(loadContext.GetContext());
                    }
                    Element element = null;
                    if (auto_created)
                    {
                        string elName = string.Empty;
                        Parsing.XmlHelper.A(reader, NameXmlName, val => elName = val);
                        if (!string.IsNullOrWhiteSpace(elName))
                        {
                            element = facility.EnumerateElements(elName, elementDefinition.ElementType, Guid.Empty).FirstOrDefault();
                        }
                    }
                    if (element == null)
                    {
                        element = facility.A(elementDefinition, facility.GetUniqueName(ElementXmlName), ElementScope.Private, false);
                    }
                    element.ReadFromXml(reader, loadContext);
                    return element;
                }
            }
            return null;
        }
        #endregion
    }
}
