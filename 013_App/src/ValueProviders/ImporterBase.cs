/*
 * Abstract base for data importers shown in the model's item tree and property grid. Each importer
 * holds a name and description, a list of table bindings, and named configurations. Every
 * configuration has its own property store layered over a default user store; at most one is
 * active, and none means the defaults are in use. An ObjectPropertyBindingList, exposed as
 * ListData, mirrors bindings as rows and configurations as columns and is updated on adds,
 * removals, renames and value changes. Store changes raise this importer's PropertyChanged only
 * for the store in effect. Configurations and their values are written to and read back from XML.
 */
using AddInContexts;
using AgentStatistics;
using App.Definitions;
using App.Facility;
using App.Model;
using App.Support;
using App.Tables;
using Csv;
using Parsing;
using PropertyGrid;
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace ValueProviders
{
    internal abstract class ImporterBase : IItemDescriptor, INotifyPropertyChanged, IHasListData, IGridObject
    {
		private string name;
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				// The setter always raises Name and calls OnNameChanged, even when the value is
				// unchanged; the old name is passed so overrides can react to the rename.
				string oldName = name;
				name = value;
				this.RaisePropertyChanged("Name");
				OnNameChanged(oldName);
			}
		}

		protected virtual void OnNameChanged(string oldName)
		{
		}

		private string description = string.Empty;
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				// Unlike Name, an equal value returns early with no event.
				if (description == value)
				{
					return;
				}
				description = value;
				this.RaisePropertyChanged("Description");
			}
		}

		public abstract GridDataSchema Schema
		{
			get;
		}

		public abstract string GetSummary(string str, IGridDataOverallSettings gridDataOverallSettings);

		public ImporterBase(FacilityModel modelContext, ModelContext projectContext)
		{
			this.modelContext = modelContext;
			this.projectContext = projectContext;
			// The binding list is given this importer at construction, before any items or
			// configurations are added.
			propertyBindings = new ObjectPropertyBindingList(modelContext, this);
		}

		public IAddInDataCache GetAddInDataCache()
		{
			// Null when the model context, its Runtime or HWG is null.
			return modelContext?.Runtime?.HWG?.bb();
		}

		protected PropertyValueStore CreateUserPropertyValues(GridDataSchema schema)
		{
			// These are the default values (fill: true); the handler SetUserPropertyValues attaches
			// makes their edits reach the bound list's default column and, when no configuration is
			// active, this importer's listeners.
			PropertyValueStore values = new PropertyValueStore(schema?.GetOverallProperties(), GetAddInDataCache(), GetModelContext()!, GetModelContext()!.Runtime?.HWG, fill: true);
			return values;
		}

		protected readonly FacilityModel modelContext;

		protected readonly ModelContext projectContext;

		public FacilityModel GetModelContext()
		{
			return modelContext;
		}

		protected abstract void AddBindingToTable(Table2 table);

		public abstract string Group
		{
			get;
		}

		private readonly ObjectPropertyBindingList propertyBindings;

		internal void NotifyConfigurationPropertyChanged(Configuration2 configuration, ITableBindings item, string text)
		{
			propertyBindings.SetColumnPropertyText(configuration, item, text);
		}

		internal void NotifyConfigurationValueChanged(Configuration2 configuration, ITableBindings item, object value, string text)
		{
			propertyBindings.SetColumnPropertyValue(configuration, item, value, text);
		}

		private readonly List<ITableBindings> items = new List<ITableBindings>();

		public IEnumerable<ITableBindings> GetItems()
		{
			return items;
		}

		/// <summary>
		/// A binding already present is ignored. Otherwise it is added here, told of this importer,
		/// and then given a row in the binding list, in that order.
		/// </summary>
		public void AddItem(ITableBindings item)
		{
			if (items.Contains(item))
			{
				return;
			}
			items.Add(item);
			item.AddBinding(this);
			propertyBindings.ApplyPropertyItem(item);
		}

		private readonly List<Configuration2> configurations = new List<Configuration2>();

		public IReadOnlyList<Configuration2> GetConfigurations()
		{
			return configurations;
		}

		private Configuration2 activeConfiguration;

		public Configuration2 GetActiveConfiguration()
		{
			return activeConfiguration;
		}

		public Configuration2 GetOrAddConfiguration(string text)
		{
			// Blank or whitespace names throw; names match by exact string equality, so "Run" and
			// "run" are two configurations.
			if (string.IsNullOrWhiteSpace(text))
			{
				throw new ArgumentException("Must be a non-empty string", "name");
			}
			Configuration2 configuration = configurations.FirstOrDefault((Configuration2 c) => c.GetName() == text);
			if (configuration != null)
			{
				return configuration;
			}
			// A new configuration is appended, given a column, and reported with its index and the
			// new count; the third one gives index 2 and count 3.
			configuration = new Configuration2(this, text);
			configurations.Add(configuration);
			propertyBindings.AddColumn(configuration);
			OnConfigurationAdded(configuration, configurations.Count - 1, configurations.Count);
			return configuration;
		}

		protected virtual void OnConfigurationAdded(Configuration2 configuration, int index, int count)
		{
		}

		protected virtual void OnConfigurationRemoved(Configuration2 configuration, int index, int count)
		{
		}

		private PropertyValueStore userPropertyValues;

		public const string DefaultConfigurationLabel = "[Default]";

		public void SetActiveConfiguration(Configuration2 configuration)
		{
			// Null selects the default values; a configuration from another importer throws. The
			// choice raises no event.
			if (configuration != null && !configurations.Contains(configuration))
			{
				throw new ArgumentException("Must be config defined on this importer", "config");
			}
			activeConfiguration = configuration;
		}

		public void RemoveConfiguration(Configuration2 configuration)
		{
			// Removing an unknown configuration leaves the list unchanged but still removes its
			// column and calls OnConfigurationRemoved. If the removed configuration was active,
			// the default values take over.
			configurations.Remove(configuration);
			if ((object)activeConfiguration == configuration)
			{
				activeConfiguration = null;
			}
			propertyBindings.RemoveColumn(configuration);
			OnConfigurationRemoved(configuration, configurations.Count + 1, configurations.Count);
		}

		public void InsertConfiguration(int low, Configuration2 configuration)
		{
			// Placed at position low in the list; its column is inserted through InsertColumnAfter
			// with the same position.
			configurations.Insert(low, configuration);
			propertyBindings.InsertColumnAfter(configuration, low);
			OnConfigurationAdded(configuration, configurations.Count - 1, configurations.Count);
		}

		public void RenameConfiguration(Configuration2 configuration, string text)
		{
			// SetName already notifies this importer, which refreshes the column and applies the
			// style; the column is then refreshed here as well.
			configuration.SetName(text);
			propertyBindings.RefreshColumn(configuration);
		}

		public PropertyValueStore GetUserPropertyValues()
		{
			// Null until a subclass calls SetUserPropertyValues.
			return userPropertyValues;
		}

		protected void SetUserPropertyValues(PropertyValueStore values)
		{
			userPropertyValues = values;
			// The handler is attached without detaching one from any earlier store.
			values.PropertyChanged += OnUserPropertyValuesChanged;
		}

		/// <summary>
		/// Configuration stores, created on first request or when read from XML. Keys are compared
		/// by reference, since Configuration2 does not override equality.
		/// </summary>
		private readonly Dictionary<Configuration2, PropertyValueStore> configurationValues = new Dictionary<Configuration2, PropertyValueStore>();

		public PropertyValueStore GetConfigurationPropertyValues(Configuration2 configuration)
		{
			if (configuration == null)
			{
				// Null means default mode, so callers get no configuration store.
				return null;
			}
			if (!configurations.Contains(configuration))
			{
				throw new ArgumentException("Must be config defined on this importer", "config");
			}
			PropertyValueStore values;
			if (!configurationValues.TryGetValue(configuration, out values))
			{
				// Created empty (fill: false), so it holds only values set for this configuration.
				values = new PropertyValueStore(Schema.GetOverallProperties(), GetAddInDataCache(), GetModelContext()!, GetModelContext()!.Runtime?.HWG, fill: false);
				SetConfigurationPropertyValues(configuration, values);
			}
			return values;
		}

		private void SetConfigurationPropertyValues(Configuration2 configuration, PropertyValueStore values)
		{
			values.PropertyChanged += delegate (object? sender, PropertyChangedEventArgs propertyChangedEventArgs)
			{
				// Every change updates the configuration's column; the importer itself raises the
				// event only while this configuration is active.
				propertyBindings.SetColumnName(configuration, propertyChangedEventArgs.PropertyName);
				if ((object)activeConfiguration == configuration)
				{
					this.RaisePropertyChanged(propertyChangedEventArgs.PropertyName);
				}
			};
			// An existing entry is replaced; any handler on the replaced store stays attached.
			configurationValues[configuration] = values;
		}

		/// <summary>
		/// text is the old name, passed on to ApplyStyle after the column shows the new one.
		/// </summary>
		internal void NotifyConfigurationNameChanged(Configuration2 configuration, string text)
		{
			propertyBindings.RefreshColumn(configuration);
			GetModelContext()!.ApplyStyle(configuration, this, text);
		}

		internal void AddImportBinding(Table2 table)
		{
			propertyBindings.SetModelElement(table);
		}

		internal void RemoveImportBinding(Table2 table)
		{
			// The import binding's table and the active export binding's table are each dropped
			// from the items when present, then the list is updated for the table.
			if (table.ImportBinding?.GetTable() != null)
			{
				items.Remove(table.ImportBinding!.GetTable());
			}
			if (table.ActiveExportBinding?.GetTable() != null)
			{
				items.Remove(table.ActiveExportBinding.GetTable());
			}
			propertyBindings.SetPropertyItem(table);
		}

		internal void InsertImportBinding(int low, Table2 table)
		{
			items.Add(table);
			// The row position is the table's index among its parent's tables and intelligent
			// objects, so list rows keep model order; low is not used.
			propertyBindings.SetPropertyItemAt(table.Parent!.GetTables().Concat<ITableBindings>(table.Parent.EnumerateIntelligentObjects()).ToList().IndexOf(table), table);
		}

		internal void RemoveItemLink(NamedDataBinding binding)
		{
			items.Remove(binding.GetTable());
			propertyBindings.SetPropertyItem(binding.GetTable());
		}

		internal void AddItemLink(NamedDataBinding binding)
		{
			items.Add(binding.GetTable());
			// The row position is found as in InsertImportBinding; with tables A and B and an
			// intelligent object C under the parent, B goes to row 1 and C to row 2.
			propertyBindings.SetPropertyItemAt(binding.GetTable().Parent!.GetTables().Concat<ITableBindings>(binding.GetTable().Parent.EnumerateIntelligentObjects()).ToList().IndexOf(binding.GetTable()), binding.GetTable());
		}

		internal void NotifyItemValueAt(ITableBindings item, object value, int index)
		{
			propertyBindings.SetPropertyValueAt(item, value, index);
		}

		internal void NotifyItemValue(ITableBindings item, object value)
		{
			propertyBindings.SetPropertyValue(item, value);
		}

		internal void NotifyItemValueRemoved(ITableBindings item, object value)
		{
			propertyBindings.ApplyPropertyValue(item, value);
		}

		internal void NotifyItemValueReset(ITableBindings item, object value)
		{
			propertyBindings.ResetPropertyValue(item, value);
		}

		private void OnUserPropertyValuesChanged(object? sender, PropertyChangedEventArgs e)
		{
			// A null column stands for the default values.
			propertyBindings.SetColumnName(null, e.PropertyName);
			if (activeConfiguration == null)
			{
				// Listeners hear about default values only while no configuration is active.
				this.RaisePropertyChanged(e.PropertyName);
			}
		}

		public object Item
		{
			get
			{
				return this;
			}
		}

		public int GroupImportance
		{
			get
			{
				return 0;
			}
		}

		public string DisplayName
		{
			get
			{
				return Name;
			}
		}

		public string ObjectType
		{
			get
			{
				return ResourceStrings.QJ();
			}
		}

		public string Category
		{
			get
			{
				return string.Empty;
			}
		}

		public int IconIndex
		{
			get
			{
				return -1;
			}
		}

		public int StateIconIndex
		{
			get
			{
				return -1;
			}
		}

		public System.Drawing.Image Icon
		{
			get
			{
				return null;
			}
		}

		public string Summary
		{
			get
			{
				return string.Empty;
			}
		}

		public void Rename(string newName)
		{
			Name = newName;
		}

		public bool CanRenameTo(string newName, ref string validationErrorText)
		{
			// Keeping the current name, as NameComparer.a judges it, is always allowed; any other
			// name must pass the model's identifier check, which may set validationErrorText.
			if (!NameComparer.a(Name, newName) && !modelContext.IsValidIdentifier(newName, ref validationErrorText))
			{
				return false;
			}
			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private string GetName()
		{
			return Name;
		}

		private void SetName(string value)
		{
			Name = value;
		}

		private string GetDescription()
		{
			return Description;
		}

		private void SetDescription(string value)
		{
			Description = value;
		}

		public string GetGridObjectDescription()
		{
			return string.Empty;
		}

		public string GetGridObjectInstanceName()
		{
			return Name;
		}

		public GridItemList GetGridPropertyItemList(GridItemList lt, PropertyGridContext yc)
		{
			PropertyGridItem ls = PropertyGridItem.A(ResourceStrings.DE());
			lt.Add(ls);
			// The Name row edits through SetName with CanRenameTo as its check, so grid renames go
			// through the Name setter and raise its event.
			lt.Add(new PropertyGridItem(ResourceStrings.ann(), ls, Name, Name, PropertyGridFeel.edit, ResourceStrings.anO(), new GridPropertyBase<string>(GetName, SetName, CanRenameTo)));
			lt.Add(new PropertyGridItem(ResourceStrings.anm(), ls, Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.anN(), new GridPropertyBase<string>(GetDescription, SetDescription)));
			// The second category's title names the active configuration, or "[Default]" when none
			// is active.
			PropertyGridItem ls2 = PropertyGridItem.A(string.Format(ResourceStrings.anM(), activeConfiguration?.GetName() ?? DefaultConfigurationLabel));
			lt.Add(ls2);
			if (activeConfiguration != null)
			{
				PropertyValueStore defaults = GetUserPropertyValues();
				PropertyValueStore values = this.GetConfigurationPropertyValues(activeConfiguration);
				// An active configuration shows its own values with the default store as fallback;
				// the default store is also passed as a separate argument.
				values?.AddGridItems(Schema.GetOverallProperties(), ls2, lt, (INamedDorvetecCollection<IAddInPropertyValue>)new PropertyValueCollection2(values, defaults, GetModelContext().ParentElement), null, defaults);
			}
			else
			{
				// Default mode shows the user store alone; with no store set, no items are added.
				GetUserPropertyValues()?.AddGridItems(Schema.GetOverallProperties(), ls2, lt, GetUserPropertyValues().GetCollection((ObjectInstance)GetModelContext().ParentElement), null);
			}
			return lt;
		}

		public IBindingList ListData
		{
			get
			{
				return propertyBindings;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		internal void FlushUserPropertyValues()
		{
			// Only the store currently in effect gets RaiseChanged.
			if (activeConfiguration != null)
			{
				this.GetConfigurationPropertyValues(activeConfiguration)?.RaiseChanged();
			}
			else
			{
				GetUserPropertyValues()?.RaiseChanged();
			}
		}

		protected void WriteConfigurations(XmlWriter xmlWriter)
		{
			// With no configurations nothing is written, not even an empty Configurations element.
			if (configurations.Count <= 0)
			{
				return;
			}
			xmlWriter.WriteStartElement("Configurations");
			// The active name is written before the list and may be null when the defaults are
			// active.
			XmlHelper.B(xmlWriter, "ActiveConfiguration", activeConfiguration?.GetName());
			foreach (Configuration2 item in configurations)
			{
				xmlWriter.WriteStartElement("Configuration");
				XmlHelper.B(xmlWriter, "Name", item.GetName());
				PropertyValueStore values;
				// Values are written only for configurations whose store has been created.
				if (configurationValues.TryGetValue(item, out values))
				{
					values.WriteXml(xmlWriter);
				}
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
		}

		protected bool ReadConfigurations(XmlReader xmlReader)
		{
			// The active name is captured first and matched after all configurations are added; no
			// match leaves the defaults active.
			string activeName = null;
			if (XmlHelper.A(xmlReader, "Configurations", delegate(XmlReader xmlReader2)
			{
				XmlHelper.A(xmlReader2, "ActiveConfiguration", delegate(string value)
				{
					activeName = value;
				});
			}, delegate(XmlReader xmlReader2)
			{
				string configurationName = string.Empty;
				PropertyValueStore values = null;
				if (XmlHelper.A(xmlReader2, "Configuration", delegate(XmlReader xmlReader3)
				{
					XmlHelper.A(xmlReader3, "Name", delegate(string value)
					{
						configurationName = value;
					});
				}, delegate(XmlReader xmlReader3)
				{
					// A null result makes this callback return false.
					values = PropertyValueStore.ReadXml(xmlReader3, Schema.GetOverallProperties(), false, GetAddInDataCache(), GetModelContext(), GetModelContext().Runtime?.HWG);
					if (values != null)
					{
						return true;
					}
					return false;
				}))
				{
					// Read configurations are appended without OnConfigurationAdded, unlike in
					// GetOrAddConfiguration, and duplicate names are not checked.
					Configuration2 configuration = new(this, configurationName);
					configurations.Add(configuration);
					// A configuration without stored values gets an empty, non-default store, so
					// lookups always find one. Either store gets the same change handler as one
					// made on request.
					SetConfigurationPropertyValues(configuration, values ?? new PropertyValueStore(Schema.GetOverallProperties(), GetAddInDataCache(), GetModelContext()!, GetModelContext()!.Runtime?.HWG, fill: false));
					propertyBindings.AddColumn(configuration);
					return true;
				}
				return false;
			}))
			{
				activeConfiguration = configurations.FirstOrDefault((Configuration2 c) => c.GetName() == activeName);
				return true;
			}
			return false;
		}

		public abstract string GetGridObjectClassName();
    }
}
