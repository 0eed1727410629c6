namespace App.Model
{
    using App.Facility;
    using App.Tables;
    using App.Elements;
    using AutoCompleteProviders;
    using Dorvetec;
    using PropertyGrid;
    using ValueProviders;

    /// <summary>
    /// The rest of PropertyInstance: its rows in the property grid, initial values, and the changes of
    /// the object's parent definition that a kind of property reacts to (a plain text value reacts to none),
    /// and its reading by add-ins (IPropertyReader) in the run spaces of their execution context,
    /// and as a property of an object's Properties (IProperty: its name, value text and unit).
    /// </summary>
    internal partial class PropertyInstance : GalteZa.IPropertyReader, GalteZa.IProperty, IParentObjectListener
    {
        /// <summary>How the value is edited in the property grid unless a kind of property says otherwise.</summary>
        protected virtual PropertyGridFeel DefaultFeelName => PropertyGridFeel.edit;

        /// <summary>The property-grid row of this value: its name, category, value, default and help text.</summary>
        public virtual PropertyGridItem GetGridItemProperties(PropertyDefinitionSet definitions)
        {
            PropertyDefinition definition = GetDefinition();
            return new PropertyGridItem(
                definition.Name,
                definition.GetCategory(definitions),
                HXJ,
                definition.DefaultString,
                DefaultFeelName,
                definition.GetDisplayName(definitions),
                definition.GetDescription(definitions, false),
                this);
        }

        /// <summary>Adds this value's rows to a list of grid items (one row for a plain value).</summary>
        public virtual void AlternateGetGridItemProperties(PropertyDefinitionSet definitions, GridItemList items)
        {
            items.Add(GetGridItemProperties(definitions));
        }

        /// <summary>
        /// The values the property grid offers for this property: those its definition's value
        /// source gives under the model the property stands in; null when it offers none.
        /// </summary>
        public virtual string[] GetListValues()
        {
            return GetDefinition().ValueProvider?.GetValuesUnder(HXm);
        }

        /// <summary>Takes a saved initial value: Reset puts the default back, the other modes take the saved text.</summary>
        public virtual void ApplyInitialPropertyValue(NameValueProperty value, string prefix, TableRow.ApplyMode mode)
        {
            SetNativeObject(mode == TableRow.ApplyMode.Reset ? GetDefinition().DefaultString : value.PropertyValue);
        }

        /// <summary>
        /// Adds this value to a list of initial values under the given prefix when it differs from
        /// its default, or always when every value is exported.
        /// </summary>
        public virtual void LoadInitialPropertyValue(PendingOperation values, string prefix, InitialValueSource source)
        {
            if (!HasDefaultValue || source == InitialValueSource.ExportAll)
                AddInitialValue(values, prefix, Name, GetCultureInvariantStringValue());
        }

        /// <summary>
        /// Takes the list's initial values that are this property's (NameValueProperty.B) in place of
        /// its own, as PendingOperation.Apply hands them to a row, and returns the text it held
        /// before, what the model keeps to undo the change.
        /// </summary>
        public object A(PendingOperation values)
        {
            object previous = GetCultureInvariantStringValue();
            foreach (NameValueProperty item in new System.Collections.Generic.List<NameValueProperty>(values.GetValues()))
            {
                if (item.BelongsTo(this))
                    ApplyInitialPropertyValue(item, null, TableRow.ApplyMode.Replace);
            }
            return previous;
        }

        /// <summary>Takes the list's values again when a change is undone or redone (state is what the former call returned); returns the text held before, for the reverse step.</summary>
        public object A(PendingOperation values, object state) => A(values);

        /// <summary>Adds this property's default to a list of initial values under the given prefix.</summary>
        public virtual void GetDefaultInitialPropertyValue(PendingOperation values, string prefix = null)
        {
            AddInitialValue(values, prefix, Name, GetDefinition().DefaultString);
        }

        /// <summary>Adds a named value to a list of initial values; the name is "prefix.name", or the name alone with no prefix.</summary>
        internal static void AddInitialValue(PendingOperation values, string prefix, string name, string value)
        {
            NameValueProperty item = new NameValueProperty(values);
            item.SetPropertyName(string.IsNullOrEmpty(prefix) ? name : prefix + "." + name);
            item.PropertyValue = value;
            values.Add(item);
        }

        /// <summary>Tells the collector the objects the value refers to; plain text refers to none.</summary>
        public virtual void CollectReferencedObjects(IReferenceCollector collector)
        {
        }

        public virtual void NotifyObjectParentChanged(FacilityModel parent)
        {
        }

        public virtual void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectLibraryDefinitionChange(FacilityModel definition, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectTableChange(Table2 table, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectTransferPointChange(ExternalNode transferPoint, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectTokenDefinitionChange(App.Tokens.TokenDefinition token, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectWorkScheduleChange(App.Experimentation.WorkSchedule workSchedule, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectNeuralNetworkModelChange(App.FunctionBases.NeuralNetworkModel model, ChangeKind change)
        {
        }

        // The other changes of the parent definition, which a plain value does not react to either.
        void IParentObjectListener.Refresh(ReferenceKind kind) { }
        void IParentObjectListener.UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectStateChange(StateVariable2 state, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectEventChange(App.FunctionBases.EventDefinition eventDefinition, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectMemberElementChange(Element element, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectListChange(App.Properties.ListDefinition list, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectListTupleChange(App.Properties.ListDefinition list, TableRow row, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectInputParameterChange(InputParameter2 parameter, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentElementFunctionHasDuplicateName(string name) { }

        /// <summary>Gives each listener the value holds of its own (beside itself) to the action; a plain value holds none.</summary>
        public virtual void ForEachListener(System.Action<IParentObjectListener> action)
        {
        }

        /// <summary>
        /// The model the property's object stands in: the parent of the object whose row holds the
        /// value, or, for a row of a repeat group, the model of the group's property; null for a
        /// row no object holds.
        /// </summary>
        public FacilityModel HXm
        {
            get
            {
                object owner = GetRow()?.Owner;
                ObjectInstance instance = owner as ObjectInstance;
                if (instance != null)
                    return instance.Parent;
                PropertyInstance ownerProperty = owner as PropertyInstance;
                return ownerProperty?.HXm;
            }
        }

        /// <summary>The object whose row holds the value; null for a row no object holds.</summary>
        public ObjectInstance Owner => GetRow()?.Owner as ObjectInstance;

        public FacilityModel ParentModel => HXm;

        public FacilityModel Facility => HXm;

        /// <summary>The value's unit; a kind of property without units has none.</summary>
        public virtual GalteZa.IUnitBase Unit => null;

        string GalteZa.IProperty.Value
        {
            get => StringValue;
            set => StringValue = value;
        }

        /// <summary>Where a value is held: the object whose row holds it, and the repeat group whose row it is in (null for a value of the object's own row).</summary>
        public sealed class PropertyContainer
        {
            public PropertyContainer(ObjectInstance instance, App.Properties.RepeatGroup repeatGroup)
            {
                Instance = instance;
                RepeatGroup = repeatGroup;
            }

            public ObjectInstance Instance { get; }

            public App.Properties.RepeatGroup RepeatGroup { get; }
        }

        /// <summary>The object holding the value (through the rows of the repeat groups it is in) and the repeat group whose row holds it.</summary>
        public PropertyContainer GetContainer()
        {
            PropertyInstance holder = this;
            while (holder.GetRow()?.Owner is PropertyInstance ownerProperty)
                holder = ownerProperty;
            return new PropertyContainer(holder.Owner, GetRow()?.Owner as App.Properties.RepeatGroup);
        }

        public PropertyContainer GetContext() => GetContainer();

        /// <summary>
        /// The property as named in run-time error messages: its name under the name of the object
        /// (or the property of a repeat group) whose row holds it.
        /// </summary>
        public string GetHierarchicalName()
        {
            object owner = GetRow()?.Owner;
            ObjectInstance instance = owner as ObjectInstance;
            if (instance != null)
                return instance.InstanceName + "." + Name;
            PropertyInstance ownerProperty = owner as PropertyInstance;
            return ownerProperty != null ? ownerProperty.GetHierarchicalName() + "." + Name : Name;
        }

        /// <summary>The value as an object (the referenced object of a reference).</summary>
        public object ValueObject => GetObjectValue;

        /// <summary>Told when the rows of a detail table of the same master changed; a plain value shows none.</summary>
        public virtual void NotifyCousinDetailTableRowsChanged(Table2 detailTable)
        {
        }

        /// <summary>
        /// The value while a model runs, in the given run spaces: the base gives the value's text;
        /// kinds of property compute theirs (a number, a reference, an expression's result).
        /// </summary>
        protected virtual Engine.ExpressionValue GetValueCore(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace otherElement, bool strict)
        {
            return new Engine.ExpressionValue(HXJ);
        }

        /// <summary>Evaluates the property in the given run spaces (the row index of the value's scope, -1 for none).</summary>
        public PropertyValue EvaluateValue(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace otherElement, bool strict, int index)
        {
            return new PropertyValue(GetValueCore(context, objectRunSpace, element, otherElement, strict));
        }

        public PropertyValue A(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace otherElement, bool strict, int index)
        {
            return EvaluateValue(context, objectRunSpace, element, otherElement, strict, index);
        }

        public PropertyValue A(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace otherElement, bool strict)
        {
            return EvaluateValue(context, objectRunSpace, element, otherElement, strict, -1);
        }

        public PropertyValue A(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace otherElement, int index)
        {
            return EvaluateValue(context, objectRunSpace, element, otherElement, false, index);
        }

        public PropertyValue A(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace otherElement)
        {
            return EvaluateValue(context, objectRunSpace, element, otherElement, false, -1);
        }

        public PropertyValue F(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace)
        {
            return EvaluateValue(context, objectRunSpace, null, null, false, -1);
        }

        /// <summary>Evaluates the property in the given run spaces, strictly or not as the caller asks.</summary>
        public PropertyValue Evaluate(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, bool strict)
        {
            return EvaluateValue(context, objectRunSpace, null, null, strict, -1);
        }

        public PropertyValue GetValue(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace)
        {
            return F(context, objectRunSpace);
        }

        public double GetDoubleValue(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace)
        {
            return (double)F(context, objectRunSpace);
        }

        /// <summary>
        /// The value as a number; a reference as 1 when it refers to an element and 0 when to
        /// nothing or when no name is given (as a node's input tests that its node, station or
        /// container is given, and a Transfer step to free space its facility).
        /// </summary>
        public double A(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace)
        {
            Engine.ExpressionValue value = F(context, objectRunSpace);
            return value.ResultType == Dorvetec.ExpressionResultType.ElementReference ? (value.GetElement() != null ? 1d : 0d) : value.ResultType == Dorvetec.ExpressionResultType.Nothing ? 0d : value.GetNumber();
        }

        public double Eval(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace) => GetDoubleValue(context, objectRunSpace);

        public double EvaluateNumber(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace) => GetDoubleValue(context, objectRunSpace);

        /// <summary>The value as a number in the run spaces an add-in's execution context gives.</summary>
        public virtual double GetDoubleValue(GalteZa.IExecutionContext context)
        {
            App.Memory.ExecutionContextBase executionContext = context as App.Memory.ExecutionContextBase;
            if (executionContext == null)
                return (double)EvaluateValue(null, null, null, null, false, -1);
            executionContext.ThrowIfCrossThread();
            return (double)EvaluateValue(executionContext.GetModelObject(), executionContext.GetParentObject(), null, executionContext.GetForeignObject(), false, executionContext.GetScopeLevel());
        }

        /// <summary>The value as text in the run spaces an add-in's execution context gives.</summary>
        public virtual string GetStringValue(GalteZa.IExecutionContext context)
        {
            App.Memory.ExecutionContextBase executionContext = context as App.Memory.ExecutionContextBase;
            if (executionContext == null)
                return (string)EvaluateValue(null, null, null, null, false, -1);
            executionContext.ThrowIfCrossThread();
            return (string)EvaluateValue(executionContext.GetModelObject(), executionContext.GetParentObject(), null, executionContext.GetForeignObject(), false, executionContext.GetScopeLevel());
        }

        /// <summary>The display category a resource's logged records carry: the value's text for the object.</summary>
        public string GetDisplayCategoryName(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace) => EvaluateString(context, objectRunSpace);

        public string EvaluateString(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace)
        {
            return (string)F(context, objectRunSpace);
        }

        public string GetStringValue(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace) => EvaluateString(context, objectRunSpace);

        /// <summary>The value in the given run spaces at the given index, as a resolved slot of a row reads it (the filter and the random stream choice do not change a plain value).</summary>
        public PropertyValue GetFirst(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, App.Expressions2.ConstraintFilter filter, bool usesRunProjectRng, int index)
        {
            return EvaluateValue(context, objectRunSpace, element, null, false, index);
        }

        /// <summary>The value as a number in the given run spaces at the given index.</summary>
        /// <summary>
        /// The value as a number, as ResolvedSlot.TestCondition compares it with 1; a value that is no
        /// number (the text of a name it refers to) counts 1 when it names something and 0 when blank,
        /// so a name that does not resolve is reported and an empty one is not.
        /// </summary>
        public double GetNumericPropertyAsDouble(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, App.Expressions2.ConstraintFilter filter, int index)
        {
            Engine.ExpressionValue value = EvaluateValue(context, objectRunSpace, null, null, false, index);
            if (value.ResultType == Dorvetec.ExpressionResultType.Number || value.ResultType == Dorvetec.ExpressionResultType.Any)
                return value.GetNumber();
            return n(null) ? 0.0 : 1.0;
        }

        /// <summary>
        /// The value as text in the given run spaces at the given index (a plain value has no units to
        /// show or leave out); a value that is no text (a name's number for the resolvers) gives the
        /// text entered, what the run's unresolved-name messages show.
        /// </summary>
        public string GetStringProperty(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, int index, bool units, bool rawValue)
        {
            Engine.ExpressionValue value = EvaluateValue(context, objectRunSpace, null, null, false, index);
            return value.ResultType == Dorvetec.ExpressionResultType.String ? value.GetString() : HXJ;
        }

        public string e(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace) => EvaluateString(context, objectRunSpace);

        public string GetExpressionText(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace) => EvaluateString(context, objectRunSpace);

        /// <summary>The value as an object while a model runs; the base gives its object value, kinds that refer to objects resolve theirs.</summary>
        public virtual object A(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, int index)
        {
            return GetObjectValue;
        }

        public object A(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, int index) => A(context, objectRunSpace, null, index);

        public object E(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace) => A(context, objectRunSpace, null, -1);

        /// <summary>
        /// Whether the value names nothing for the given object: the value it stands for there
        /// (references followed) is empty, so a step that acts on the name it gives has nothing to do.
        /// </summary>
        public bool IsConstantFor(ObjectRunSpace objectRunSpace)
        {
            return string.IsNullOrWhiteSpace(GetElementProperty(null, objectRunSpace, -1, true, false)?.HXJ);
        }

        public bool A(ObjectRunSpace objectRunSpace) => IsConstantFor(objectRunSpace);

        /// <summary>
        /// The property of the model the object stands in that the value names instead of a value
        /// of its own (a property of the same kind); null when the value names none.
        /// </summary>
        private PropertyDefinition ReferencedDefinition
        {
            get
            {
                PropertyDefinition referenced = HXm?.Bw()[HXJ];
                return referenced != null && GetDefinition().QualifyAsValidReference(referenced) ? referenced : null;
            }
        }

        /// <summary>
        /// True when the text names a property of the model the object stands in whose definition is
        /// of the kind T: the value then refers to that property and has no value of its own to compile.
        /// </summary>
        protected bool A<T>(string text, PropertyFlags flags)
        {
            return text != null && HXm?.Bw()[text] is T;
        }

        protected bool TryCompileExpression<T>(string text, PropertyFlags flags) => A<T>(text, flags);

        protected bool shouldBeSkipped<T>(string text, PropertyFlags flags) => A<T>(text, flags);

        /// <summary>Whether the value names a property of the model the object stands in.</summary>
        public bool IsAReference()
        {
            return ReferencedDefinition != null;
        }

        /// <summary>The property of the given object (the model instance the object stands in) that the value names.</summary>
        public PropertyInstance ResolveReference(ObjectInstance context)
        {
            return context?.propertyGroup[HXJ];
        }

        /// <summary>
        /// The property this value stands for in a run: when the value names a property of the model
        /// the object stands in, that property of the object the run space runs; with followReferences,
        /// on up through the objects holding each found property while it names one in turn. Otherwise
        /// (or when the object has no such property) this property.
        /// </summary>
        public PropertyInstance GetElementProperty(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, int index, bool followReferences, bool strict)
        {
            PropertyInstance property = this;
            ObjectRunSpace runSpace = objectRunSpace;
            while (runSpace != null && property.IsAReference())
            {
                PropertyInstance referenced = property.ResolveReference(runSpace.MyElementInstance);
                if (referenced == null)
                    break;
                property = referenced;
                if (!followReferences || ReferenceEquals(runSpace.ParentObjectRunSpace2, runSpace))
                    break;
                runSpace = runSpace.ParentObjectRunSpace2;
            }
            return property;
        }

        /// <summary>
        /// The property this value stands for in a run, as GetElementProperty follows the references
        /// up; the owner is set to the run space of the object above the one whose property was found
        /// (the one the found value is read for).
        /// </summary>
        public PropertyInstance A(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, ref ObjectRunSpace ownerRunSpace)
        {
            PropertyInstance property = this;
            ObjectRunSpace runSpace = objectRunSpace;
            while (runSpace != null && property.IsAReference())
            {
                PropertyInstance referenced = property.ResolveReference(runSpace.MyElementInstance);
                if (referenced == null)
                    break;
                property = referenced;
                ownerRunSpace = runSpace.ParentObjectRunSpace2;
                if (ReferenceEquals(runSpace.ParentObjectRunSpace2, runSpace))
                    break;
                runSpace = runSpace.ParentObjectRunSpace2;
            }
            return property;
        }

        /// <summary>The given object's value of the given property; null with no object.</summary>
        public static PropertyInstance GetInstance(PropertyDefinition definition, ObjectInstance context)
        {
            return context?.propertyGroup[definition.Name];
        }

        /// <summary>The properties of the model the object stands in that this value may name.</summary>
        public virtual PropertyReference[] GetCandidatePropertyReferences()
        {
            return FindCandidateReferences(GetDefinition().GetType(), GetDefinition().QualifyAsValidReference);
        }

        /// <summary>The properties of the model the object stands in of the given kind of definition that match.</summary>
        protected PropertyReference[] FindCandidateReferences(System.Type definitionType, System.Predicate<PropertyDefinition> match)
        {
            return A(HXm, definitionType, match, null, true);
        }

        /// <summary>
        /// The properties of the given kind of definition that match (each one when no match is
        /// given): those of the repeat group given (its child definitions), then, when asked, the
        /// model's own (none without a model).
        /// </summary>
        public static PropertyReference[] A(FacilityModel model, System.Type definitionType, System.Predicate<PropertyDefinition> match, App.Properties.RepeatingPropertyDefinition repeatGroup, bool includeModelProperties)
        {
            System.Collections.Generic.List<PropertyReference> references = new System.Collections.Generic.List<PropertyReference>();
            System.Collections.Generic.List<PropertyDefinition> candidates = new System.Collections.Generic.List<PropertyDefinition>();
            if (repeatGroup?.ChildDefinitions != null)
                candidates.AddRange(repeatGroup.ChildDefinitions);
            if (includeModelProperties && model != null)
                candidates.AddRange(model.Bw());
            foreach (PropertyDefinition candidate in candidates)
            {
                if (definitionType.IsInstanceOfType(candidate) && (match == null || match(candidate)))
                    references.Add(new PropertyReference { ReferenceName = candidate.Name });
            }
            return references.ToArray();
        }

        protected PropertyReference[] A(System.Type definitionType, System.Predicate<PropertyDefinition> match) => FindCandidateReferences(definitionType, match);

        /// <summary>The services of the model the property's object stands in.</summary>
        public AgentStatistics.ModelContext ModelContext => HXm?.HXo;

        /// <summary>
        /// Reports a run-time error of this property: to the handler of the token's run space, else
        /// of the object's run space; with neither it throws.
        /// </summary>
        public void ReportError(string message, AutoCompleteProviders.IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, App.Elements.ElementRunSpace foreignElementRunSpace)
        {
            AutoCompleteProviders.IRunSpaceContext context = tokenRunSpace ?? objectRunSpace;
            App.Bindings.ErrorReporter.Report(context, GetRow()?.Owner as ObjectInstance, this, message, foreignElementRunSpace);
        }

        /// <summary>
        /// What the property evaluated to while a model runs: the expression's value, read as a
        /// number, as text or as the value itself.
        /// </summary>
        public struct PropertyValue
        {
            public readonly Engine.ExpressionValue fbH;

            public PropertyValue(Engine.ExpressionValue value)
            {
                fbH = value;
            }

            public Engine.ExpressionValue Value => fbH;

            public Engine.ExpressionValue ExpressionResult => fbH;

            public Engine.ExpressionValue ResultValue => fbH;

            /// <summary>The value as a number.</summary>
            public double GetResultDouble() => fbH;

            public double A() => GetResultDouble();

            public double ToDouble() => GetResultDouble();

            public static implicit operator double(PropertyValue value) => value.fbH;

            public static implicit operator Engine.ExpressionValue(PropertyValue value) => value.fbH;

            public static explicit operator string(PropertyValue value) => value.fbH;

            public static explicit operator ElementRunSpace(PropertyValue value) => value.fbH;

            /// <summary>The element the value refers to; null when it refers to nothing.</summary>
            public ElementRunSpace GetReferencedElement() => fbH.GetElement();

            public object AsObject() => GetReferencedElement();

            public object B() => GetReferencedElement();

            public override string ToString() => fbH.ToString();
        }

        /// <summary>
        /// Whether the property applies in its row, so that it is shown, edited, offered and listed:
        /// one with no switch property always does. Otherwise the switch property must apply itself,
        /// and its value must be one of the switch values (HXB, a comma-separated list of texts)
        /// when any are given, else its number must meet SwitchNumericCondition against
        /// SwitchNumericValue (an enum's number is that of the label its text names).
        /// </summary>
        public bool bH()
        {
            PropertyDefinition switchDefinition = GetDefinition().SwitchProperty;
            PropertyInstance switchValue = switchDefinition == null ? null : GetRow()?.GetProperty(switchDefinition.Name);
            if (switchValue == null)
                return true;
            if (!switchValue.bH())
                return false;
            if (!string.IsNullOrEmpty(GetDefinition().SwitchValues))
            {
                foreach (string text in GetDefinition().SwitchValues.Split(','))
                {
                    if (Csv.NameComparer.AreEqual(text.Trim(), switchValue.HXJ))
                        return true;
                }
                return false;
            }
            double number = 0;
            if (switchDefinition is App.Storage.EnumPropertyDefinition enumDefinition)
            {
                string[] labels = enumDefinition.GetLabels();
                int[] numbers = enumDefinition.GetEnumValues();
                for (int i = 0; i < labels.Length && i < numbers.Length; i++)
                {
                    if (Csv.NameComparer.AreEqual(labels[i], switchValue.HXJ))
                        number = numbers[i];
                }
            }
            else
            {
                double.TryParse(switchValue.HXJ, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number);
            }
            switch (GetDefinition().SwitchNumericCondition)
            {
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal:
                    return number == GetDefinition().SwitchNumericValue;
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual:
                    return number != GetDefinition().SwitchNumericValue;
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.LessThan:
                    return number < GetDefinition().SwitchNumericValue;
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.GreaterThan:
                    return number > GetDefinition().SwitchNumericValue;
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.BooleanOnly:
                    return number != 0;
                default:
                    return true;
            }
        }

        /// <summary>Whether the value stands in a repeat group's row, whose definitions are the group's own rather than those of the row that holds the group.</summary>
        public bool bg() => GetRow()?.dvO != null;
    }
}
