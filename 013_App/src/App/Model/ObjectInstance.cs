/*
 * Holds one named object built from a PropertyGridContext definition, with its property values
 * kept in a TableRow (propertyGroup) that most calls here pass straight through to. The
 * constructor registers the object in definition.BX() unless the definition is a factory, and
 * DestroyInstance removes it again. The owning FacilityModel (Parent) is used for name checks,
 * change notices and search indexing, and those steps are skipped while Parent is null. Name
 * edits, property updates and repeat-group events feed through NotifyPropertyChanged and
 * NotifyModelChanged, which reach Parent.Update only while the parent's runtime is editing that
 * model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using App.Bindings;
using App.Experimentation;
using App.Facility;
using App.Memory;
using App.Properties;
using AddInContexts;
using AgentStatistics;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Resources;
using w;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using ICaptionProvider = Publishing.ICaptionProvider;
using IMultilineChecker = LibraryServices.IMultilineChecker;
using IReferencePropertyResolver = Publishing.IReferencePropertyResolver;

namespace App.Model
{
	/// <summary>
	/// Abstract base whose many interfaces are met almost entirely by reading the definition and
	/// the propertyGroup row, with virtual hooks that subclasses override to change naming,
	/// visibility, search and repeat-group behaviour.
	/// </summary>
	internal abstract class ObjectInstance : IGridObject, IAutoCompleteSource, INotifyPropertyChanged, IOwnershipCheck, GalteZa.IPropertyObject, ISearchable, IReferencePropertyResolver, IDefaultValueProvider, IFieldEditability, ICaptionProvider, IMultilineChecker
	{
		#region Fields

		protected string instanceName;
		private string description;
		/// <summary>
		/// Public and read across the class; the constructor sets it and nothing here reassigns it.
		/// </summary>
		public PropertyGridContext definition;
		private FacilityModel parent;
		/// <summary>
		/// Built in the constructor, so it is non-null for the life of the object; the Parent
		/// setter, DestroyInstance and the grid code enumerate it without a null check.
		/// </summary>
		public TableRow propertyGroup;

		public TableRow dVz => propertyGroup;

		/// <summary>
		/// Used as the Category attribute value on Description below.
		/// </summary>
		protected const string CategoryGeneral = "General";
		protected const string CategoryAdvancedOptions = "Advanced Options";

		#endregion

		#region Parent

		[System.ComponentModel.Browsable(false)]
		public FacilityModel Parent {
			get { return parent; }
			set {
				// Runs before the field is assigned, so an override still sees the old Parent.
				OnParentChangedWhatever();
				parent = value;
				// Each property in the row is told of the new parent after the field changes, so
				// it can read the updated value.
				for (var properties = propertyGroup.GetValuesEnumerator(); properties.MoveNext();) {
					properties.Current.NotifyObjectParentChanged(parent);
				}
			}
		}

		[System.ComponentModel.Browsable(false)]
		public FacilityModel HXP {
			get { return Parent; }
			set { Parent = value; }
		}

		protected virtual void OnParentChangedWhatever() { }

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="definition"></param>
		/// <param name="instanceName"></param>
		public ObjectInstance(PropertyGridContext definition, string instanceName)
		{
			// A null name gets a generated one: definition.c is called with definition.BV() + 1,
			// and the name is definition.Name followed by whatever BV() then returns.
			if (instanceName == null) {
				definition.c(definition.BV() + 1);
				instanceName = definition.Name + definition.BV();
			}

			this.instanceName = instanceName;
			description = string.Empty;
			this.definition = definition;
			// The row is created from definition.Bw() with this object as its owner, before any
			// property notification can reach the instance.
			propertyGroup = new TableRow(definition.Bw(), this, null, 0);

			// do not add to list if we're creating an declare namespace factory
			if (!definition.IsJustAFactory) {
				// Factory definitions are not tracked; DestroyInstance checks the same flag so add
				// and remove stay paired.
				definition.BX().Add(this);
			}
		}

		#endregion

		#region InstanceName and ToString handling

		/// <summary>
		/// Called to verify that we'll allow a rename of the instance name.
		/// </summary>
		/// <param name="oldName"></param>
		/// <param name="newName"></param>
		/// <returns>true if allowed: InstanceName will be updated.</returns>
		protected virtual bool InstanceNameChanging(string oldName, string newName) { return true; }

		/// <summary>
		///  Called after a rename of instance name has successfully completed.
		/// </summary>
		/// <param name="oldName"></param>
		/// <param name="newName"></param>
		protected virtual void InstanceNameChanged(string oldName, string newName) {
			if (Parent != null) {
				// Lets the parent update its own entry under the new name; skipped for an
				// unparented object.
				Parent.RenameEntry(oldName, newName, this);
			}
		}

		/// <summary>
		/// The class name of the Dorvetec object (i.e. the implementing type)
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public string ParentName {
			get { return definition.Name; }
		}

		/// <summary>
		/// The name used to identify it.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude=true)]
		public virtual string InstanceName {
			get { return instanceName; }
			set {
				// The error is taken before the change so that the setter can tell whether this
				// rename moved the name between valid and invalid.
				var oldError = GetNameError();
				var oldName = instanceName;
				// A subclass that returns false makes the assignment a silent no-op, with no
				// notification.
				if (!InstanceNameChanging(oldName, value)) return;
				instanceName = value;
				InstanceNameChanged(oldName, instanceName);
				// The change is announced under "Name", not "InstanceName".
				this.RaisePropertyChanged("Name");
				if (Parent != null) {
					var newError = GetNameError();
					// Only transitions are forwarded: valid to invalid calls
					// ForwardElementRenamed, invalid to valid calls ForwardElementRenamedNotify;
					// if the state is unchanged, neither is sent.
					if (oldError == null && newError != null) {
						Parent.ForwardElementRenamed(this, "Name");
					} else if (oldError != null && newError == null) {
						Parent.ForwardElementRenamedNotify(this, "Name");
					}
				}
			}
		}

		/// <summary>
		/// Overriding this to false stops PropertyUpdating from handing changed properties to the
		/// search index.
		/// </summary>
		protected virtual bool SubmitPropertiesForSearch {
			get { return true; }
		}

		/// <summary>
		/// Unlike the InstanceName setter, this forwards the current state unconditionally, picking
		/// the call from whether GetNameError now reports an error.
		/// </summary>
		public void NotifyNameStateChanged() {
			if (Parent != null) {
				if (GetNameError() != null) {
					Parent.ForwardElementRenamed(this, "Name");
				} else {
					Parent.ForwardElementRenamedNotify(this, "Name");
				}
			}
		}

		#endregion

		/// <summary>
		/// Get/Set the description property.
		/// </summary>
		[Dorvetec.Containers.AdditionalPropertyBagInstanceTypeListProperty]
		[System.Reflection.Obfuscation(Exclude = true)]
		[System.ComponentModel.Category(CategoryGeneral)]
		public virtual string Description {
			get { return description; }
			set {
				description = value;
				this.RaisePropertyChanged("Description");
			}
		}

		/// <summary>
		/// Syntax is checked first; the parent identifier check and the free-name check run only
		/// when neither NameComparer.a nor NameComparer.AreEqual returns true for the current name
		/// and the candidate, so keeping the current name does not collide with itself.
		/// </summary>
		protected bool IsValidInstanceName(string name, bool extended, ref string error) {
			if (!NameValidator.TryValidateIdentifier(name, extended, ref error, false)) return false;
			if (!NameComparer.a(InstanceName, name) && !NameComparer.AreEqual(InstanceName, name)) {
				if (Parent != null) {
					if (!Parent.IsValidIdentifier(name, ref error)) return false;
				}
				if (!IsNameFree(name, ref error)) return false;
			}
			return true;
		}

		private bool IsNameFree(string name, ref string error) {
			// Any name counts as free for an unparented object.
			return Parent == null || Parent.TryValidateName(name, ref error);
		}

		// runtime code for errors and validation.

		/// <summary>
		/// Sometimes we're kind of priveleged.
		/// </summary>
		protected virtual bool IsDerivedName {
			get { return false; }
		}

		protected virtual bool CaresAboutNameError {
			get { return true; }
		}

		protected string GetNameError() {
			// Derived names and subclasses that opt out report no error at all.
			if (IsDerivedName || !CaresAboutNameError) {
				return null;
			}
			String error = string.Empty;
			// Checks run in order and the first failure wins: name syntax, then a non-null result
			// from Parent.Localize, then the free-name check.
			if (!NameValidator.TryValidateName(InstanceName, ref error)) {
				return error;
			}

			if (Parent != null) {
				string parentError = Parent.Localize(InstanceName);
				if (parentError != null) return parentError;
			}

			if (!IsNameFree(InstanceName, ref error)) {
				return error;
			}

			return null;
		}

		public override string ToString() {
			return InstanceName;
		}

		#region Internal and External Properties support

		public virtual TableRow GetPropertyGroupInstance(Dorvetec.PropertyGroupClass groupClass)
		{
			return propertyGroup;
		}

		public virtual void DestroyInstance() {

			// Each property is destroyed before the object leaves the definition's list.
			for (var properties = propertyGroup.GetValuesEnumerator(); properties.MoveNext();) properties.Current.DestroyInstance();

			if (!definition.IsJustAFactory) {
				definition.BX().Remove(this);
			}

		}

		public void AddInstance(ObjectInstance other) {
			// Index -1 is passed on to propertyGroup.A with no filter.
			InsertInstance(other, -1, false, null);
		}

		public void InsertInstance(ObjectInstance other, int index, bool flag = false, Func<PropertyInstance, PropertyInstance, bool> filter = null) {
			// A null argument throws ArgumentNullException instead of reaching the row.
			if (other != null) {
				propertyGroup.A(other.propertyGroup, index, flag, filter);
			} else {
				throw new System.ArgumentNullException();
			}
		}

		public void RemoveInstance(ObjectInstance other)
		{
			propertyGroup.B(other.propertyGroup);
		}

		#endregion

		#region Grid object support

		public virtual string GetGridObjectClassName() {
			// For a definition named "Pump" this yields "Pump Instance", which ItemTypeName also
			// returns.
			return definition.Name + " Instance";
		}
		public virtual string GetGridObjectDescription() {
			return definition.Description;
		}
		public virtual string GetGridObjectInstanceName() {
			return InstanceName;
		}

		public virtual GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context) {
			for (var properties = propertyGroup.GetValuesEnumerator(); properties.MoveNext();) {
				var property = properties.Current;
				// A property returns either one grid item or null; in the null case it fills a
				// separate list through AlternateGetGridItemProperties.
				var item = property.GetGridItemProperties(propertyGroup.dvo);
				if (item != null) {
					// A property with a ParentProperty has its item passed, through item.A, the
					// list entry whose Cmf equals that parent's name; otherwise item.A receives a
					// category created from item.B().
					if (property.Bv().ParentProperty != null) {
						item.A(items.Find(candidate => candidate.Cmf == property.Bv().ParentProperty.Name));
					} else {
						item.A(items.AddCategory(item.B()));
						item.SetHeader(item.d() != null);
					}
					item.SetBoldedState(property.Bv().IsBolded());
					items.Add(item);
				} else {
					var alternateItems = new GridItemList();
					property.AlternateGetGridItemProperties(propertyGroup.dvo, alternateItems);
					foreach (var alternateItem in alternateItems) {
						// Only alternate items whose d() is null are attached here; the others
						// keep what they already have, but all get the bold state and are added.
						if (alternateItem.d() == null) {
							if (property.Bv().ParentProperty != null) {
								alternateItem.A(items.Find(candidate => candidate.Cmf == property.Bv().ParentProperty.Name));
							} else {
								alternateItem.A(items.AddCategory(alternateItem.B()));
								alternateItem.SetHeader(alternateItem.d() != null);
							}
						}
						alternateItem.SetBoldedState(property.Bv().IsBolded());
						items.Add(alternateItem);
					}
				}
			}
			return items;
		}

		public virtual void PropertyUpdating(PropertyInstance property) {
			// Search updates happen only while the parent's runtime is editing this parent model
			// and has a Model.
			if (Parent != null && Parent.Runtime != null && Parent.Runtime.IsEditingModel(Parent) && Parent.Runtime.Model != null) {
				if (!SubmitPropertiesForSearch) return;
				// When property.Bv().ba() is true, property.BW() is registered as the searchable
				// owner instead of this object.
				ISearchable searchable = property.Bv().ba() ? property.BW() : this;
				Parent.Runtime.Model.bc().SetSearchItem(searchable, property, Parent.Runtime);
			}
		}

		public virtual object PropertyUpdated(PropertyInstance propertyInstance, bool flag, object state) {
			// The change is raised under both the internal name and the display name.
			NotifyPropertyChanged(propertyInstance.Name, propertyInstance.DisplayName);
			return null;
		}

		private PropertyInstance FindProperty(string name) {
			return propertyGroup.GetProperty(name);
		}

		/// <summary>
		/// String-keyed access to property values, delegated to propertyGroup; SetId and A below
		/// are other entry points to the same getter and setter.
		/// </summary>
		public LabelValue this[string name] {
			get { return propertyGroup.GetStringValue(name); }
			set { propertyGroup.SetStringValue(name, value); }
		}

		public LabelValue SetId(string name) => this[name];

		public void A(string name, LabelValue value) => this[name] = value;

		public virtual string GetDefaultValueOverrideFor(PropertyInstance property) {
			return null;
		}

		public virtual IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, FacilityModel model) {
			return definition.GetAutoCompleteObject(text, options, model);
		}

		public virtual void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, FacilityModel model) {

			definition.GetAutoCompleteChoices(choices, options, model);

			// The definition is called even when choices is null; only the filtering is skipped.
			if (choices != null) {
				choices.RemoveAll(choice => {
					// A choice is removed only when choice.B() is 0, choice.A() names a property
					// of this object, and that property's bH() is false.
					if (choice.B() == 0) {
						var name = choice.A();
						var property = propertyGroup.GetProperty(name);
						if (property != null && !property.bH()) {
							return true;
						}
					}
					return false;
				});
			}
		}

		#endregion

		#region INotifyPropertyChanged

		#region events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		public void RaisePropertyChangedAll() {
			// Under INotifyPropertyChanged, a null member name tells listeners that all properties
			// changed; since both names are null, only one event is raised.
			RaisePropertyChanged(null);
		}

		protected void RaisePropertyChanged(string nameOfMember) {
			NotifyPropertyChanged(nameOfMember, nameOfMember);
		}

		protected virtual void NotifyPropertyChanged(string memberName, string displayName) {
			// With no subscribers nothing is raised, but the model change and the experiment
			// refresh below still run.
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(memberName));
				if (memberName != displayName) PropertyChanged(this, new PropertyChangedEventArgs(displayName));
			}
			NotifyModelChanged();

			if (definition is Experiment2) {
				(definition as Experiment2).QueueRefresh(this as ExperimentScenario);
			}
		}

		private void NotifyModelChanged() {
			// Model updates are sent only while the runtime is editing this object's parent,
			// matching the guard in PropertyUpdating.
			if (Parent != null && Parent.Runtime != null && (Parent.Runtime.IsEditingModel(Parent))) {
				Parent.Update(FacilityModel.ChangeKind.glt);
			}
		}

		public virtual void NotifyRepeatGroupRowInserted(RepeatGroup group, TableRow row, int index, object restoreHandle) {
			NotifyModelChanged();
		}

		public virtual object NotifyRepeatGroupRowRemoving(RepeatGroup group, TableRow row) {
			return null;
		}

		public virtual void NotifyRepeatGroupRowRemoved(RepeatGroup group, TableRow row) {
			NotifyModelChanged();
			if (Parent != null) Parent.HandleElementAdded(row);
		}

		public virtual void NotifyRepeatGroupClearing(RepeatGroup group) {
			NotifyModelChanged();
			if (Parent != null) {
				Parent.ForwardConnectorAdded(group.fdk);
			}
		}

		public virtual void NotifyRepeatGroupCleared(RepeatGroup group) {
			NotifyModelChanged();
			if (Parent != null) Parent.HandleConnectorRemoved(group.fdk);
		}

		#endregion end INotifyPropertyChanged

		public virtual bool IsOwnedBy(PropertyGridContext owner)
		{
			// True only when Parent is the very same object as owner.
			return Object.ReferenceEquals(Parent, owner);
		}

		#region Loading and Saving to XmlReader/XmlWriter

		#region Writing

		public void WriteXml(XmlWriter writer, XmlWriteContext context) {
			// Saving and loading are handled entirely by the property row.
			propertyGroup.C(writer, context);
		}

		#endregion

		#region Reading

		public bool ReadXml(XmlReader reader, LoadContext context)
		{
			return propertyGroup.ReadXml(reader, context);
		}

		#endregion

		#endregion

		#region Object name support

		/// <summary>
		/// Sets name of autocreated (and managed) object.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public string ObjectName {
			get { return InstanceName; }
			set
			{
				// Null, empty or whitespace-only values are ignored, and an invalid name is
				// dropped without reporting the error.
				if (value != null && !string.IsNullOrEmpty(value.Trim()))
				{
					// settings.Bf() is passed as the extended flag to the name check.
					var settings = ExportSettings.A(definition.HXo);
					string error = string.Empty;
					if (IsValidInstanceName(value, settings.Bf(), ref error))
					{
						InstanceName = value;
					}
				}
			}
		}
		#endregion

		#region GalteZa.IObject

		[System.ComponentModel.Browsable(false)]
		GalteZa.IProperties GalteZa.IPropertyObject.Properties => propertyGroup;

		public virtual void PostCompileCheck(PropertyInstance propertyInstance, string text, ref string error) { }
		#endregion

		internal virtual bool IsVisible(PropertyInstance property) { return true; }

		#region other important properties

		public string ProjectItemName() {
			if (Parent == null) return null;
			// With a runtime its name is returned; otherwise the parent's own name.
			if (Parent.Runtime != null)
				return Parent.Runtime.Name;
			return Parent.Name;
		}
		public string ItemName() {
			return InstanceName;
		}

		public virtual string ItemTypeName() {
			return GetGridObjectClassName();
		}
		#endregion



		#region Search support

		public virtual string GetNameForKey(object key) {
			// The two search keys are compared by reference; any other key is treated as a
			// PropertyInstance, and keys of other types give null.
			if (ReferenceEquals(key, SearchKeys.DPu)) return "Name";
			if (ReferenceEquals(key, SearchKeys.DPV)) return "Description";
			var property = key as PropertyInstance;
			return property?.Bv().Name;
		}

		public virtual string GetDisplayNameForKey(object key) {
			if (ReferenceEquals(key, SearchKeys.DPu)) return "Name";
			if (ReferenceEquals(key, SearchKeys.DPV)) return "Description";
			var property = key as PropertyInstance;
			return property?.Bv().GetDisplayName(definition.Bw());
		}

		public virtual string SearchableValueFor(object key) {
			if (ReferenceEquals(key, SearchKeys.DPu)) return InstanceName;
			if (ReferenceEquals(key, SearchKeys.DPV)) return Description;
			var property = key as PropertyInstance;
			return property?.HXJ;
		}

		public virtual void SubmitToSearch(ISearchSink sink, ExperimentRunner runner) {
			// The name is always submitted; the description only when this object belongs to the
			// runner's facility model; then every property goes through SearchVisitor.
			sink.SetSearchItem(this, SearchKeys.DPu, runner);
			if (IsOwnedBy(runner.GetFacilityModel())) {
				sink.SetSearchItem(this, SearchKeys.DPV, runner);
			}
			propertyGroup.A(new SearchVisitor(this, propertyGroup, sink, runner));
		}

		#region reference properties handling
		public bool IsAReferenceProperty(string propertyName) {
			return propertyGroup.IsAReferenceProperty(propertyName);
		}

		public virtual bool CanBeReferenceProperty(string propertyName) {		// can be implemented by subclass, so don't make static.
			// True when definition.Bw().A(propertyName, RuleOrigin.Cod) finds an entry.
			return definition.Bw().A(propertyName, RuleOrigin.Cod) != null;
		}

		public IEnumerable<string> ReferencePropertyChoicesFor(string propertyName) {
			return propertyGroup.ReferencePropertyChoicesFor(propertyName);
		}

		public string GetReferenceStringValueFor(string propertyName) {
			return propertyGroup.GetReferenceStringValueFor(propertyName);
		}

		public bool IsAMultilineProperty(string propertyName) {
			return propertyGroup.IsAMultilineProperty(propertyName);
		}
		#endregion

		#endregion

		#region Default values

		public object GetDefaultValueFor(String propertyName) {
			return propertyGroup.GetDefaultValueFor(propertyName);
		}

		public bool GetShowNonDefaultedValuesDifferently() {
			return true;
		}
		#endregion

		#region code to get additional information for div/grid views within the propert grid

		internal virtual void GetAdditionalItemProperties(PropertyDescriptorCollection properties, RowCollection rows) { }
		internal virtual string GetErrorFor(TableRow row, string columnName) { return null; }
		internal virtual object GetAdditionalDetailsFor(TableRow row, string columnName) { return null; }

		#endregion

		#region Support for TableRow delegations for read/write to file, automatic default-checking.

		public virtual bool ShouldAlwaysWriteOutPropertyValue(PropertyInstance property) {
			return false;
		}

		internal virtual void NotifyInsertingIntoRepeatGroup(RepeatGroup group, object restoreHandle) { }
		internal virtual object NotifyInsertedIntoRepeatGroup(RepeatGroup group) { return null; }
		internal virtual void NotifyRemovingFromRepeatGroup(RepeatGroup group, TableRow row, object restoreHandle) { row.dvo.b(); }
		internal virtual object NotifyRemovedFromRepeatGroup(RepeatGroup group) { return null; }

		internal virtual void NotifySwappingInRepeatGroup(RepeatGroup group, int sourceIndex, int targetIndex) { }
		internal virtual void NotifySwappedInRepeatGroup(RepeatGroup group) { }
		#endregion

		internal virtual bool GetUnitTypeOfInstance(NumericPropertyDefinition numericDefinition, out Dorvetec.DorvetecEnums.UnitType unitType) {
			unitType = default;
			return false;
		}

		internal virtual bool IsPropertyIncluded(PropertyInstance property) {
			return true;
		}

		public virtual bool FieldIsEditable(string fieldName) {
			// A non-null result from ToBasePropertyName marks a numeric sub-field, which is looked
			// up by its base name.
			var normalizedName = NumericPropertyDefinition.ToBasePropertyName(fieldName);
			if (normalizedName != null) {
				var numeric = propertyGroup.A(candidate => candidate.Name == normalizedName, RuleOrigin.Cod) as NumericProperty;
				if (numeric != null) {
					// A numeric field is editable only when bH() is true, its unit type is not the
					// default, and it is not a reference.
					return numeric.bH() && numeric.GetUnitType() != default && !numeric.IsAReference();
				}
			} else {
				PropertyInstance property = propertyGroup.A(candidate => candidate.Name == fieldName, RuleOrigin.Cod);
				if (property != null) {
					return property.bH();
				}
			}

			// Fields not settled above, including a numeric base name that does not resolve to a
			// NumericProperty, fall back to definition.o.
			if (definition != null && definition.o(fieldName)) return true;

			return false;
		}

		public string GetCaptionFor(string propertyName) {
			// A caption is returned only for a repeating property whose dup property is a
			// reference; it is then that property's HXJ value.
			var repeating = definition.Bw().A(propertyName, RuleOrigin.Cod) as RepeatingPropertyDefinition;
			if (repeating != null) {
				var property = propertyGroup[repeating.dup];
				if (property != null && property.IsAReference()) {
					return property.HXJ;
				}
			}
			return null;
		}

		#region Virtual methods to dig deeper into the properties and objects.
		public virtual void LoadOldDefaultValuesForLoadFrom(LoadContext context) {
		}

		public virtual void DoVersionUpgrade(LoadContext context) {
		}

		public virtual PropertyInstance GetPropertyForLoad(string propertyName, LoadContext context) {
			return null;
		}

		public virtual PropertyInstance GetPropertyForBinding(string propertyName) {
			return null;
		}

		#endregion

		#region Helper class
		/// <summary>
		/// Read-only struct visitor that carries what SubmitToSearch needs into propertyGroup.A.
		/// </summary>
		readonly struct SearchVisitor : TableRow.IValueVisitor {
			readonly ObjectInstance owner;
			readonly TableRow row;
			readonly ISearchSink sink;
			readonly ExperimentRunner runner;

			public SearchVisitor(ObjectInstance owner, TableRow row, ISearchSink sink, ExperimentRunner runner) {
				this.owner = owner;
				this.row = row;
				this.sink = sink;
				this.runner = runner;
			}

			void TableRow.IValueVisitor.Visit(PropertyInstance property) {
				var definitions = row.dvo;
				// When property.bg() is true, visibility is read from property.BW().dvo instead of
				// the visited row's dvo.
				if (property.bg()) {
					definitions = property.BW().dvo;
				}
				// Properties whose visibility setting is false are not submitted to the search
				// sink.
				if (property.Bv().GetVisiblitySetting(definitions)) {
					sink.SetSearchItem(owner, property, runner);
				}
			}
		}
		#endregion
	}
}
