namespace App.Facility
{
    [Dorvetec.Containers.PropertyDefinitionName("ListProperty")]
    internal class ListPropertyDefinition : global::App.Properties.NumericPropertyDefinition, GalteZa.IListReferencePropertyDefinition, GalteZa.IPropertyDefinition, GalteZa.IListReferenceTableColumn
    {
        public override System.Type NativeObjectType => typeof(string);

        /// <summary>
        /// The list this definition is bound to, or null while no model list with the wanted name
        /// has been found. FindList clears it before each lookup, so a failed lookup leaves it
        /// null.
        /// </summary>
        private global::App.Properties.ListDefinition listDefinition;
        /// <summary>
        /// The list name as set or loaded. ListName falls back to it only while the list is
        /// unbound, so the name survives until the list can be resolved.
        /// </summary>
        private string listName;
        /// <summary>
        /// One caption per row of the bound list, indexed like the list's rows. UpdateCaptions sets
        /// it to null when there is no list or the list is empty.
        /// </summary>
        public string[] DisplayNames;
        /// <summary>
        /// Runs in parallel with DisplayNames. The entry at index i says whether row i is offered
        /// as a value. UpdateCaptions always rebuilds both arrays together, so their lengths match.
        /// </summary>
        public bool[] VisibleFlags;
        /// <summary>The captions the list's items are shown with, as a step definition gives its own (by item, in list order).</summary>
        public string[] Gro
        {
            get => DisplayNames;
            set => DisplayNames = value;
        }
        public ListPropertyDefinition(string name) : this(name, (global::App.Properties.ListDefinition)null)
        {
        }
        /// <summary>
        /// The list is given as a data format with no numeric type. Instances keep the chosen row
        /// index in RealValue and the text in HXJ.
        /// </summary>
        public ListPropertyDefinition(string name, global::App.Properties.ListDefinition list) : base(name, Dorvetec.DorvetecEnums.NumericDataType.None)
        {
            // Setting duQ to NullString makes ListName fall back to the null text when there is
            // neither a bound list nor a stored name.
            duQ = NullString;
            duY = Dorvetec.DataFormat.List;
            listDefinition = list;
            // This stores the list's Name, while the ListName getter reports InstanceName when the
            // list is bound.
            listName = listDefinition?.Name;
            // A full reset is needed because no captions exist yet, so every caption starts as the
            // row's own value and is visible.
            this.UpdateCaptions(true);
        }
        /// <summary>
        /// This rebuilds DisplayNames and VisibleFlags to match the current row count of the bound
        /// list. When resetAll is false, customised captions are kept by index.
        /// </summary>
        private void UpdateCaptions(bool resetAll)
        {
            if (listDefinition != null)
            {
                int count = listDefinition.GetDataSource().HXN.Count;
                if (count > 0)
                {
                    string[] oldNames = DisplayNames;
                    bool[] oldVisible = VisibleFlags;
                    DisplayNames = new string[count];
                    VisibleFlags = new bool[count];
                    for (int i = 0; i < count; i++)
                    {
                        // Each row takes the list's own value when the arrays are being reset,
                        // when the row is new, or when its stored caption is empty and visible.
                        // Otherwise the stored caption and visibility are kept. For example, with
                        // old names ["A", ""] both visible and a list that now has 3 rows: row 0
                        // keeps "A", row 1 is refilled from the list, and row 2 is new.
                        if (resetAll || oldNames == null || i >= oldNames.Length || oldVisible == null || i >= oldVisible.Length || oldNames[i] == string.Empty && oldVisible[i])
                        {
                            // The caption's default is the HXJ of the row's first cell.
                            // WriteXmlBody, SetCaption and CompileValue compare against the same
                            // value.
                            DisplayNames[i] = listDefinition.GetDataSource().HXN[i][0].HXJ;
                            VisibleFlags[i] = true;
                        }
                        else
                        {
                            DisplayNames[i] = oldNames[i];
                            VisibleFlags[i] = oldVisible[i];
                        }
                    }
                    // Returning here skips the clearing below, which only runs when the list is
                    // missing or has no rows.
                    return;
                }
            }
            DisplayNames = null;
            VisibleFlags = null;
        }
        /// <summary>
        /// Custom impementation of CreateInstance
        /// </summary>
        public override App.Model.PropertyInstance CreateInstance(App.Model.TableRow row) => new ListPropertyInstance(this, row);

        /// <summary>
        /// gets a list that will be the list property of element
        /// </summary>
        public global::App.Properties.ListDefinition GetParentObject()
        {
            return listDefinition;
        }

        public global::App.Properties.ListDefinition GetList() => GetParentObject();
        [System.Reflection.Obfuscation(Exclude = true)]
        public string ListName
        { // Complies with IListReferencePropertyDefinition
            get
            {
                // While a list is bound, its current InstanceName wins over the stored name. This
                // lets a renamed list show its new name.
                global::App.Properties.ListDefinition list = listDefinition;
                if (list != null)
                {
                    return list.InstanceName;
                }
                return listName ?? duQ;
            }
            // Every assignment, including the self-assignments in the Update… handlers, rebinds
            // the list, refreshes the captions and calls A with the list-name label.
            set
            {
                listName = value;
                RefreshList();
                this.A(global::AddInContexts.ResourceStrings.tQ(), null);
            }
        }
        /// <summary>
        /// This resolves the name (the stored one, or duQ) against the model and binds it. It then
        /// forwards a rename through the model: ForwardElementRenamed when the name stays
        /// unresolved, and ForwardElementRenamedNotify when it resolved.
        /// </summary>
        private void RefreshList()
        {
            if (this.FindList(listName ?? duQ) != null)
            {
                duy.a(this);
            }
            if (HXD != null)
            {
                if (GetDefaultListName() != null)
                {
                    HXD.ForwardElementRenamed(this, global::AddInContexts.ResourceStrings.tQ());
                }
                else
                {
                    HXD.ForwardElementRenamedNotify(this, global::AddInContexts.ResourceStrings.tQ());
                }
            }
        }
        /// <summary>
        /// gets an error message if the list name cannot be associated with a list in list run space
        /// </summary>
        public string GetDefaultListName()
        {
            if (GetParentObject() == null && !string.IsNullOrEmpty(ListName))
            {
                return global::AddInContexts.ResourceStrings.KZ();
            }
            return null;
        }
        /// <summary>
        /// Without a model (HXD null), the binding is cleared and the captions are left untouched.
        /// </summary>
        private global::App.Properties.ListDefinition FindList(string name)
        {
            global::App.Properties.ListDefinition previous = listDefinition;
            listDefinition = null;
            FacilityModel facility = HXD;
            if (facility != null)
            {
                global::App.Properties.ListDefinition found = facility.FindElementByName(name, false);
                if (found != null)
                {
                    listDefinition = found;
                }
                // When the lookup returns the same list as before, customised captions are kept. A
                // different list, or none, forces a full reset.
                this.UpdateCaptions(!(listDefinition == previous));
            }
            return listDefinition;
        }
        public override string GetGridObjectClassName()
        {
            return global::AddInContexts.ResourceStrings.ts();
        }
        public override string GetGridObjectDescription()
        {
            return global::AddInContexts.ResourceStrings.tT();
        }
        internal override global::App.Expressions2.IValueSource ValueProvider
        {
            get
            {
                // A new provider is returned on each read. Each one reads DisplayNames and
                // VisibleFlags at the time it is called.
                return new ValueProviders.ListPropertyValueProvider(this);
            }
        }
        /// <summary>
        /// fills <paramref name="items"/> with grid item properties
        /// </summary>
        public override global::PropertyGrid.GridItemList GetGridPropertyItemList(global::PropertyGrid.GridItemList items, App.Model.PropertyGridContext context)
        {
            ((App.Model.PropertyDefinition)this).a(items, context);
            // The list category holds a single picker item. Its value, choices and error message
            // come from the private callbacks below, which route through ListName, GetListValues
            // and GetDefaultListName.
            global::PropertyGrid.PropertyGridItem category = items.AddCategory(global::AddInContexts.ResourceStrings.df());
            items.Add(new global::PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.tQ(), category, ListName, string.Empty, Dorvetec.PropertyGridFeel.list, global::AddInContexts.ResourceStrings.tS(), new ValueProviders.GridPropertyBase<string>(new System.Func<string>(GetListNameValue), new System.Action<string>(this.SetListNameValue), (global::PropertyGrid.PropertyValidator<string>)null, new System.Func<string[]>(GetListChoices), new System.Func<string>(GetListError), (System.Func<bool>)null, (System.Func<bool>)null, (System.Func<global::PropertyGrid.IObjectCollection>)null, (System.Func<System.Drawing.Color>)null)));
            // The caption category gets one item whose CaptionListItems provider expands into a
            // row for each list item.
            global::PropertyGrid.PropertyGridItem captionCategory = items.AddCategory(global::AddInContexts.ResourceStrings.cS());
            global::PropertyGrid.PropertyGridItem captionItem = new global::PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.tp(), captionCategory, (object)string.Empty, (object)string.Empty, Dorvetec.PropertyGridFeel.edit, global::AddInContexts.ResourceStrings.tP(), (global::PropertyGrid.IGridProperty)new ListPropertyDefinition.CaptionListItems(this));
            items.Add(captionItem);
            return items;
        }
        /// <summary>
        /// This returns the instance names of all lists in the model, sorted, with NullString
        /// inserted after sorting so it always comes first. Without a model, the result holds only
        /// NullString, or is empty when NullString is null.
        /// </summary>
        internal string[] GetListValues()
        {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            FacilityModel facility = HXD;
            if (facility != null)
            {
                foreach (global::App.Properties.ListDefinition item in facility.GetLists())
                {
                    list.Add(item.InstanceName);
                }
            }
            list.Sort();
            if (NullString != null)
            {
                list.Insert(0, NullString);
            }
            return list.ToArray();
        }
        /// <summary>
        /// Refreshes the property based on a state of a model element that may change a property
        /// </summary>
        public override void Refresh(global::PropertyGrid.ReferenceKind kind)
        {
            // Rebinding happens when an indirect reference changed or when the list is currently
            // unresolved, so a list that appears later gets picked up.
            if (kind == global::PropertyGrid.ReferenceKind.Indirect || this.GetDefaultListName() != null)
            {
                // Copying the getter's result first means a bound list that was renamed is looked
                // up again under its new InstanceName.
                listName = ListName;
                RefreshList();
            }
            base.Refresh(kind);
        }
        public override void UpdateForParentObjectListChange(global::App.Properties.ListDefinition list, global::PropertyGrid.ChangeKind change)
        {
            // For an Erd change to the bound list, reassigning the same name runs the setter. That
            // rebinds the list and refreshes the captions while keeping the customised ones.
            if (list == GetParentObject() && change == global::PropertyGrid.ChangeKind.Erd)
            {
                ListName = ListName;
                return;
            }
            base.UpdateForParentObjectListChange(list, change);
        }
        public override void UpdateForParentObjectListTupleChange(global::App.Properties.ListDefinition list, App.Model.TableRow row, global::PropertyGrid.ChangeKind change)
        {
            // Any row change in the bound list, whatever its kind, goes through the setter. This
            // way DisplayNames follows rows that were added or removed.
            if (list == GetParentObject())
            {
                ListName = ListName;
                return;
            }
            base.UpdateForParentObjectListTupleChange(list, row, change);
        }
        protected override void WriteXmlAttributes(System.Xml.XmlWriter writer, global::Parsing.XmlWriteContext context, App.Model.PropertyDefinitionSet definitions)
        {
            base.WriteXmlAttributes(writer, context, definitions);
            global::Parsing.XmlHelper.a(writer, "List", ListName);
        }
        protected override void WriteXmlBody(System.Xml.XmlWriter writer, global::Parsing.XmlWriteContext context)
        {
            base.WriteXmlBody(writer, context);
            // Only captions that differ from the defaults are written, and only while a list is
            // bound.
            if (DisplayNames == null || DisplayNames.Length == 0 || listDefinition == null)
            {
                return;
            }
            bool captionsStarted = false;
            for (int i = 0; i < DisplayNames.Length; i++)
            {
                // Caption entries past the list's current row count are skipped rather than
                // written.
                if (i >= listDefinition.GetDataSource().HXN.Count)
                {
                    continue;
                }
                string value = listDefinition.GetDataSource().HXN[i][0].HXJ;
                // For example, with list values X and Y, captions X and "Why", and Y hidden, the
                // output is a single Caption with Value=Y, Display=Why and Visible=False.
                if (DisplayNames[i] != value || !VisibleFlags[i])
                {
                    // The Captions wrapper is opened only on the first differing row, and it is
                    // closed further down only if it was opened.
                    if (!captionsStarted)
                    {
                        writer.WriteStartElement("Captions");
                        captionsStarted = true;
                    }
                    writer.WriteStartElement("Caption");
                    global::Parsing.XmlHelper.a(writer, "Value", value);
                    if (DisplayNames[i] != value)
                    {
                        global::Parsing.XmlHelper.a(writer, "Display", DisplayNames[i]);
                    }
                    if (!VisibleFlags[i])
                    {
                        global::Parsing.XmlHelper.a(writer, "Visible", "False");
                    }
                    writer.WriteEndElement();
                }
            }
            if (captionsStarted)
            {
                writer.WriteEndElement();
            }
        }
        protected override void ReadXmlAttributes(System.Xml.XmlReader reader, global::AddInContexts.LoadContext context, App.Model.PropertyDefinitionSet definitions)
        {
            base.ReadXmlAttributes(reader, context, definitions);
            string attribute = reader.GetAttribute("List");
            // A missing or empty attribute keeps the name the constructor gave. Otherwise, setting
            // ListName binds the list and builds DisplayNames and VisibleFlags, which SetCaption
            // needs before it can store anything.
            if (!string.IsNullOrEmpty(attribute))
            {
                ListName = attribute;
            }
        }
        /// <summary>
        /// This finds the first row whose first cell equals value exactly and applies display and
        /// visible to it. An empty display keeps the current caption but still sets visibility. The
        /// method returns false when value is not in the list or the arrays are too short.
        /// </summary>
        private bool SetCaption(string value, string display, bool visible)
        {
            int index = -1;
            if (listDefinition != null)
            {
                for (int i = 0; i < listDefinition.GetDataSource().HXN.Count; i++)
                {
                    if (listDefinition.GetDataSource().HXN[i][0].HXJ == value)
                    {
                        index = i;
                        break;
                    }
                }
            }
            if (index != -1 && DisplayNames != null && VisibleFlags != null && index >= 0 && index < DisplayNames.Length && index < VisibleFlags.Length)
            {
                if (!string.IsNullOrEmpty(display))
                {
                    DisplayNames[index] = display;
                }
                VisibleFlags[index] = visible;
                return true;
            }
            return false;
        }
        protected override bool ReadXmlBody(System.Xml.XmlReader reader, global::AddInContexts.LoadContext context, global::Parsing.INameValidator validator)
        {
            if (base.ReadXmlBody(reader, context, validator))
            {
                return true;
            }
            // This is reached only when the base class did not handle the element.
            return global::Parsing.XmlHelper.A(reader, "Captions", (global::Parsing.XmlHelper.ElementReadAction)null, this.ReadCaptions);
        }

        private string GetListNameValue()
        {
            return ListName;
        }
        private void SetListNameValue(string value)
        {
            ListName = value;
        }
        private string[] GetListChoices()
        {
            return GetListValues();
        }
        private string GetListError()
        {
            return GetDefaultListName();
        }
        private bool ReadCaptions(System.Xml.XmlReader reader)
        {
            return global::Parsing.XmlHelper.A(reader, "Caption", this.ReadCaption, null);
        }
        private void ReadCaption(System.Xml.XmlReader reader)
        {
            string attribute = reader.GetAttribute("Value");
            string attribute2 = reader.GetAttribute("Display");
            string text = reader.GetAttribute("Visible");
            bool visible = true;
            // Any Visible text other than one NameComparer.A matches with "False", including a
            // missing one, leaves the caption visible.
            if (global::Csv.NameComparer.A(text, "False"))
            {
                visible = false;
            }
            // A caption without a Value, or one read while no list is bound, is dropped.
            if (!string.IsNullOrEmpty(attribute) && listDefinition != null)
            {
                this.SetCaption(attribute, attribute2, visible);
            }
        }
        /// <summary>
        /// This grid entry has no value of its own. It lists one editable row with a checkbox for
        /// each item of the owner's bound list.
        /// </summary>
        private class CaptionListItems : ValueProviders.GridPropertyBase<string>, global::PropertyGrid.IGridItemListProvider
        {
            private ListPropertyDefinition owner;
            public CaptionListItems(ListPropertyDefinition definition) : base(null, null, null, null, null, null, null, null, null)
            {
                owner = definition;
            }
            public override System.Type ValueType
            {
                get
                {
                    return null;
                }
            }
            public global::PropertyGrid.GridItemList GetGridPropertyItemList(global::PropertyGrid.GridItemList items, App.Model.PropertyGridContext context)
            {
                if (owner.listDefinition != null)
                {
                    for (int i = 0; i < owner.listDefinition.GetDataSource().HXN.Count; i++)
                    {
                        string value = owner.listDefinition.GetDataSource().HXN[i][0].HXJ;
                        // Each row is labelled with the list value and shows the current caption.
                        // ArrayGridProperty receives the owner's DisplayNames and VisibleFlags
                        // arrays themselves, together with the index, and this code expects them
                        // to hold an entry for each row.
                        items.Add(new global::PropertyGrid.PropertyGridItem(value, (global::PropertyGrid.PropertyGridItem)null, owner.DisplayNames[i], value, Dorvetec.PropertyGridFeel.editWithCheckBox, string.Format(global::AddInContexts.ResourceStrings.to(), value), new global::PropertyGrid.ArrayGridProperty(owner.DisplayNames, owner.VisibleFlags, i)));
                    }
                }
                return items;
            }
        }
    }
    /// <summary>
    /// This holds one object's choice for a list property: the entered text, and once compiled, the
    /// matching row index as RealValue.
    /// </summary>
    internal class ListPropertyInstance : global::App.Properties.NumericProperty, global::PropertyGrid.IGridItemProvider
    {
        private int selectedIndex;
        public ListPropertyInstance(ListPropertyDefinition definition, App.Model.TableRow row) : base(definition, row)
        {
        }
        public override global::PropertyGrid.PropertyGridItem GetGridItemProperties(App.Model.PropertyDefinitionSet definitions)
        {
            // The grid row offers the list values as choices and also allows references to other
            // list properties that IsSameListType accepts.
            return new global::PropertyGrid.PropertyGridItem(Bv().Name, Bv().GetCategory(definitions), HXJ, this.b(definitions), Dorvetec.PropertyGridFeel.list, Bv().GetDisplayName(definitions), Bv().GetDescription(definitions, false), (global::PropertyGrid.IGridProperty)new ValueProviders.ReferencePropertyItem<string>(this, new System.Func<string>(GetValueText), new System.Action<string>(this.SetValueText), new System.Func<string[]>(GetChoices), new System.Func<global::PropertyGrid.PropertyReference[]>(GetCandidatePropertyReferences)));
        }
        public override object GetNativeObject()
        {
            return HXJ;
        }
        public override void UpdateForNewPropertyDefinition()
        {
            this.I(null);
        }
        public override bool ShouldRecompileWhenGivenNewDefinition => true;
        public override bool CanChangeValueDueToDefaultChange => true;
        public override global::PropertyGrid.PropertyReference[] GetCandidatePropertyReferences()
        {
            return this.A(typeof(ListPropertyDefinition), new System.Predicate<App.Model.PropertyDefinition>(IsSameListType));
        }

        /// <summary>
        /// This resolves the text HXF to a row index. Display captions are tried first, and hidden
        /// ones count too. Then come the blank and reference cases, and last the raw first-cell
        /// values. It returns null on success or when the value is blank and not required, and an
        /// error message otherwise.
        /// </summary>
        public override string CompileValue()
        {
            bc();
            // Reset first, so a failed compile leaves no stale index from an earlier value.
            selectedIndex = -1;
            ListPropertyDefinition definition = (ListPropertyDefinition)Bv();
            if (definition.DisplayNames != null)
            {
                int index = 0;
                string[] displayNames = definition.DisplayNames;
                foreach (string text in displayNames)
                {
                    // For example, with list values "r" and "g" and captions "Red" and "g": the
                    // text "Red" matches here at index 0. The text "r" finds no caption, so it
                    // falls through to the row loop below and also gives index 0.
                    if (Csv.NameComparer.a(text, HXF))
                    {
                        RealValue = index;
                        selectedIndex = index;
                        return null;
                    }
                    index++;
                }
            }
            string textToCompile = this.o(HXF);
            if (this.n(null))
            {
                // A blank value is an error only when the definition requires one.
                if (Bv().RequiredValue)
                {
                    return global::AddInContexts.ResourceStrings.MC();
                }
                return null;
            }
            // When A succeeds for the text (presumably a reference to another list property), no
            // row index is looked up.
            if (this.A<ListPropertyDefinition>(textToCompile, App.Model.PropertyInstance.PropertyFlags.fbF))
            {
                return null;
            }
            int rowIndex = 0;
            if (definition.GetParentObject() != null)
            {
                var dataSource = definition.GetParentObject().GetDataSource();
                foreach (App.Model.TableRow item in dataSource.HXN)
                {
                    // Rows are compared by the HXJ of their first cell, in list order, and the
                    // first match wins.
                    if (Csv.NameComparer.a(item[0].HXJ, HXF))
                    {
                        selectedIndex = rowIndex;
                        RealValue = rowIndex;
                        return null;
                    }
                    rowIndex++;
                }
            }
            return global::AddInContexts.ResourceStrings.nx();
        }
        private string GetValueText()
        {
            return HXJ;
        }
        private void SetValueText(string value)
        {
            HXJ = value;
        }
        private string[] GetChoices()
        {
            return GetListValues();
        }
        /// <summary>
        /// Two list properties are compatible when both are unbound, or when both are bound to
        /// lists with the same ListType.
        /// </summary>
        private bool IsSameListType(App.Model.PropertyDefinition candidate)
        {
            ListPropertyDefinition candidateDefinition = candidate as ListPropertyDefinition;
            ListPropertyDefinition ownDefinition = Bv() as ListPropertyDefinition;
            if (candidateDefinition.GetParentObject() == null && ownDefinition.GetParentObject() == null)
            {
                return true;
            }
            if (candidateDefinition.GetParentObject() != null && ownDefinition.GetParentObject() != null && candidateDefinition.GetParentObject().ListType == ownDefinition.GetParentObject().ListType)
            {
                return true;
            }
            return false;
        }
    }
}
namespace App.Properties
{
    internal class StateRunSpaceFactory2 : App.Model.StateValueProperty
    {
        public StateRunSpaceFactory2(App.Model.StateVariable2 context, App.Model.StateValueList modelContext) : base(context, modelContext)
        {
        }
        public override App.Model.StateRunSpace CreateStateRunSpace(global::App.Elements.ElementRunSpace runSpace)
        {
            // The store is created when the state value has dependencies. Otherwise a
            // ListReferenceNode is used.
            if (HasDependencies())
            {
                return new global::App.Expressions2.ListValueStore(this, runSpace);
            }
            return new global::App.Expressions2.ListReferenceNode(this, runSpace);
        }
    }
}
namespace ValueProviders
{
    /// <summary>
    /// The values a list property offers (an object's value, the default): the captions of its
    /// list's shown items in list order, which ListPropertyInstance.CompileValue matches, with the
    /// property's NullString first. The list itself is chosen among the model's lists (GetListValues).
    /// </summary>
    internal class ListPropertyValueProvider : global::App.Expressions2.IValueSource
    {
        private readonly global::App.Facility.ListPropertyDefinition property;

        public ListPropertyValueProvider(global::App.Facility.ListPropertyDefinition property)
        {
            this.property = property;
        }

        /// <summary>
        /// Hidden rows are left out, so positions in the result do not line up with row indices.
        /// For example, with NullString "-", captions A, B and C, and B hidden, the result is ["-",
        /// "A", "C"].
        /// </summary>
        public string[] GetValuesUnder(global::App.Facility.FacilityModel model)
        {
            var values = new System.Collections.Generic.List<string>();
            if (property.NullString != null)
                values.Add(property.NullString);
            // The loop relies on VisibleFlags being at least as long as DisplayNames, which
            // UpdateCaptions ensures by building both arrays together.
            for (int i = 0; property.DisplayNames != null && i < property.DisplayNames.Length; i++)
                if (property.VisibleFlags[i])
                    values.Add(property.DisplayNames[i]);
            return values.ToArray();
        }
    }
}
