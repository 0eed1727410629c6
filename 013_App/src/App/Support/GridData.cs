/*
 * Exposes an importer's add-in settings for grid data tables and their columns as named,
 * enumerable collections, and keeps those settings per configuration. GridDataSettingsCollection
 * finds the importer's bindings among the tables and intelligent objects that share the given
 * table's parent, and builds a GridDataSettings for each. GridDataSettings picks a configuration
 * store or the shared store for its Properties and builds a GridDataColumnSettingsCollection,
 * which yields one GridDataColumnSettings per table column. The two cache classes each hold one
 * shared store plus a store per configuration, created on first request under a lock, and pass
 * value changes on to the importer and the table. Numeric indexing throws, so items are reached by
 * name or by enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Definitions;
using App.Model;
using App.Tables;
using GalteZa;
using GalteZa.Extensions;
using ValueProviders;

namespace App.Support
{
	#region GridDataSettings

	/// <summary>
	/// Builds fresh settings objects on every lookup and every enumeration and caches none of them,
	/// so results follow the model's state at the time of the call.
	/// </summary>
	internal class GridDataSettingsCollection : INamedDorvetecCollection<IGridDataSettings>
	{
		/// <summary>
		/// The reason, instance and forConfig values are passed unchanged to every GridDataSettings
		/// created. forConfig makes those settings use the given configuration even when it is
		/// null, instead of falling back to the add-in's active one.
		/// </summary>
		public GridDataSettingsCollection(ITableBindings table, ImporterBase importer, Configuration2 configuration, TableExportReason? reason, ObjectInstance instance, bool forConfig = false)
		{
			_table = table;
			_importer = importer;
			_reason = reason;
			_configuration = configuration;
			_forConfig = forConfig;
			_instance = instance;
		}
		private readonly ITableBindings _table;
		private readonly ImporterBase _importer;
		private readonly Configuration2 _configuration;
		private readonly TableExportReason? _reason;
		private readonly bool _forConfig;
		private readonly ObjectInstance _instance;

		public ITableBindings Table { get { return _table; } }

		public ImporterBase Importer { get { return _importer; } }

		public Configuration2 Configuration { get { return _configuration; } }

		/// <summary>
		/// Tables are searched before intelligent objects. A table whose name matches but has no
		/// binding for the importer falls through to the object search. The result is null when
		/// Table or its parent is null, or when neither search yields a binding.
		/// </summary>
		public IGridDataSettings this[string name]
		{
			get
			{
				if (name == null)
					throw new ArgumentNullException(nameof(name));

				var table = Table?.Parent?.GetTables().FindTable(name);
				if (table != null)
				{
					var bindingInfo = table.GetBindingInfoFor(Importer);
					if (bindingInfo != null)
						return new GridDataSettings(bindingInfo, Configuration, _reason, _instance, _forConfig);
				}

				// Try to get based on name if table not found
				var element = Table?.Parent?.EnumerateIntelligentObjects().FirstOrDefault(p => p.Name == name);
				// The object search compares names with ==, so it is ordinal and case-sensitive.
				if (element != null)
				{
					var bindingInfo = element.GetBindingInfoFor(Importer);
					if (bindingInfo != null)
						return new GridDataSettings(bindingInfo, Configuration, _reason, _instance, _forConfig);
				}

				return null;
			}
		}

		public IGridDataSettings this[int index]
		{
			get
			{
				throw new NotSupportedException("Indexing by number is not supported. Use foreach() enumeration, or index by string name.");
			}
		}

		/// <summary>
		/// Gets all table data bindings from relevant collections.
		/// </summary>
		private IEnumerable<NamedDataBinding> GetAllTableDataBindings()
		{
			// If Table or its parent is null, both sequences are null and are treated as empty.
			var tables = Table?.Parent?.GetTables().OfType<Table2>().Select(this.GetBindingInfoFor).Where(t => t != null);
			var elements = Table?.Parent?.EnumerateIntelligentObjects().Select(this.GetBindingInfoFor).Where(t => t != null);

			// Tables come before objects here, the same order the name indexer searches in. A name
			// that exists in both lists is yielded twice, while the indexer returns only the
			// table's binding.
			return (tables ?? Enumerable.Empty<NamedDataBinding>()).Concat(elements ?? Enumerable.Empty<NamedDataBinding>());
		}

		public Int32 Count
		{
			get
			{
				// Each call resolves every binding again, so it costs as much as a full
				// enumeration. It can differ from a later enumeration if the model changes in
				// between.
				return GetAllTableDataBindings().Count();
			}
		}

		#region IEnumerable members

		/// <summary>
		/// Runs lazily as an iterator, so no bindings are resolved until the first MoveNext.
		/// </summary>
		public IEnumerator<IGridDataSettings> GetEnumerator()
		{
			var textTables = GetAllTableDataBindings();
			foreach (var tableBinding in textTables)
			{
				// Enumerated settings pass the collection's forConfig flag, as the name indexer does.
				yield return new GridDataSettings(tableBinding, this.Configuration, this._reason, this._instance, _forConfig);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Local Helper for getting the corresponding binding.
		/// </summary>
		private NamedDataBinding GetBindingInfoFor(Table2 table)
		{
			// Used as a method group for the table sequence; overload resolution picks it because
			// that sequence was narrowed with OfType<Table2>.
			return table.GetBindingInfoFor(this.Importer);
		}

		/// <summary>
		/// Local Helper for getting the corresponding binding.
		/// </summary>
		private NamedDataBinding GetBindingInfoFor(ITableBindings gridData)
		{
			// Picked for the intelligent-object sequence. Null results, meaning the object has no
			// binding for the importer, are dropped by the caller's Where.
			return gridData.GetBindingInfoFor(this.Importer);
		}

		#endregion
	}

	/// <summary>
	/// Settings for one bound table. Properties and the column collection are both fixed when the
	/// object is constructed.
	/// </summary>
	internal class GridDataSettings : IGridDataSettings
	{
		public GridDataSettings(NamedDataBinding bindingInfo, Configuration2 configuration, TableExportReason? reason, ObjectInstance instance, bool forConfig = false)
		{
			_bindingInfo = bindingInfo;
			_reason = reason;
			_configuration = configuration;
			_instance = instance;

			// If a configuration was given, or forConfig is set, _configuration is used as is,
			// even when null; otherwise the add-in's active configuration is used. Example:
			// configuration null and forConfig false asks for the active configuration, while null
			// with forConfig true passes null. Without an add-in, config is null.
			var config = _bindingInfo.AddIn != null
				? _bindingInfo.GetTableSettings().GetSettingsFor(_configuration != null || forConfig ? _configuration : _bindingInfo.AddIn.GetActiveConfiguration())
				: null;
			// When a configuration store is found, Properties is built from both it and the shared
			// settings; otherwise it holds only the shared settings for the instance.
			if (config != null)
				Properties = new PropertyValueCollection2(config, _bindingInfo.GetTableSettings().Settings, _instance);
			else
				Properties = _bindingInfo.GetTableSettings().Settings.GetCollection(_instance);

			// The column collection gets the same configuration and forConfig, so columns resolve
			// their configuration the same way the table does.
			columnSettings = new GridDataColumnSettingsCollection(_bindingInfo, _configuration, _reason, _instance, forConfig);
		}
		private readonly NamedDataBinding _bindingInfo;
		private readonly Configuration2 _configuration;
		private readonly TableExportReason? _reason;
		private readonly ObjectInstance _instance;
		private readonly GridDataColumnSettingsCollection columnSettings;

		/// <summary>
		/// Gets the name of the grid data table for which settings apply.
		/// </summary>
		public string GridDataName { get { return _bindingInfo.GetTable()?.Name; } }

		public INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }

		public INamedDorvetecCollection<IGridDataColumnSettings> ColumnSettings
		{
			get { return this.columnSettings; }
		}
	}

		#region GridDataColumnSettings

	/// <summary>
	/// Named view over the columns of the table behind one binding. Like the table collection, it
	/// creates a new settings object on every access.
	/// </summary>
	internal class GridDataColumnSettingsCollection : INamedDorvetecCollection<IGridDataColumnSettings>
	{
		public GridDataColumnSettingsCollection(NamedDataBinding bindingInfo, Configuration2 configuration, TableExportReason? reason, ObjectInstance instance, bool forConfig = false)
		{
			_bindingInfo = bindingInfo;
			_configuration = configuration;
			_forConfig = forConfig;
			_instance = instance;
		}
		private readonly NamedDataBinding _bindingInfo;
		private readonly Configuration2 _configuration;
		private readonly bool _forConfig;
		private readonly ObjectInstance _instance;

		public IGridDataColumnSettings this[string name]
		{
			get
			{
				if (name == null)
					throw new ArgumentNullException(nameof(name));

				// Get table column by name
				object tableColumn = _bindingInfo.GetTable()?.GetColumnByName(name);
				// Null when the binding has no table or the table has no column with that name.
				if (tableColumn != null)
				{
					return new GridDataColumnSettings(tableColumn, _bindingInfo, _configuration, this._instance, _forConfig);
				}

				return null;
			}
		}

		public IGridDataColumnSettings this[int index]
		{
			get
			{
				throw new NotSupportedException("Indexing by number is not supported. Use foreach() enumeration, or index by string name.");
			}
		}

		public Int32 Count
		{
			get
			{
				// A null column array counts as 0.
				return _bindingInfo.GetTable().GetColumns()?.Length ?? 0;
			}
		}

		#region IEnumerable members

		public IEnumerator<IGridDataColumnSettings> GetEnumerator()
		{
			// Yields one settings object per column, in the order GetColumns returns them, and
			// yields nothing when that array is null.
			var columns = _bindingInfo.GetTable().GetColumns();
			if (columns != null)
			{
				foreach (var column in columns)
				{
					// Enumerated settings pass the collection's forConfig flag, as the name indexer
					// does.
					yield return new GridDataColumnSettings(column, _bindingInfo, _configuration, this._instance, _forConfig);
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion
		}

		/// <summary>
		/// Resolves Properties in its constructor through the subclass's GetAddInSettingsFor hook.
		/// Subclasses decide only where a column's settings cache comes from and how the column is
		/// named.
		/// </summary>
		internal abstract class ColumnSettingsBase<TTableColumnModel> : IGridDataColumnSettings
		{
			protected abstract ColumnImporterSettingsCache GetAddInSettingsFor(NamedDataBinding tableModel, TTableColumnModel tableColumnModel);

			public abstract string ColumnName { get; }

			public ColumnSettingsBase(TTableColumnModel tableColumn, NamedDataBinding bindingInfo, Configuration2 configuration, ObjectInstance instance, bool forConfig = false)
			{
				_tableColumn = tableColumn;
				_bindingInfo = bindingInfo;
				_configuration = configuration;
				_instance = instance;

				// The hook runs before any subclass constructor body, and it reads only
				// BindingInfo and Source. This is why those fields are assigned just above.
				ColumnImporterSettingsCache config = GetAddInSettingsFor(this.BindingInfo, this.Source);
				// When the hook returns null, no branch runs and Properties stays null.
				if (config != null)
				{
					// Uses the same configuration choice as GridDataSettings: the given
					// configuration when one exists or forConfig is set, otherwise the add-in's
					// active one.
					var values = bindingInfo.AddIn != null
						? config.GetSettingsFor(this.Configuration != null || forConfig ? this.Configuration : bindingInfo.AddIn.GetActiveConfiguration())
						: null;
					// With no add-in, or with no configuration resolved, the column exposes only
					// its shared settings, and the return skips the combined collection.
					if (values == null)
					{
						Properties = config.Settings.GetCollection(instance);
						return;
					}
					Properties = new PropertyValueCollection2(values, config.Settings, instance);
				}
			}
			private readonly TTableColumnModel _tableColumn;
			private readonly NamedDataBinding _bindingInfo;
			private readonly Configuration2 _configuration;
			private readonly ObjectInstance _instance;

			protected TTableColumnModel Source { get { return _tableColumn; } }

			protected NamedDataBinding BindingInfo { get { return _bindingInfo; } }

			protected Configuration2 Configuration { get { return _configuration; } }

			public INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }
		}

		/// <summary>
		/// Column settings where the column model is an untyped object; its cache comes from the
		/// binding's per-column settings.
		/// </summary>
		internal class GridDataColumnSettings : ColumnSettingsBase<object>
		{
			public GridDataColumnSettings(object tableColumn, NamedDataBinding bindingInfo, Configuration2 configuration, ObjectInstance instance, bool forConfig = false)
			: base(tableColumn, bindingInfo, configuration, instance, forConfig)
			{
			}

			/// <summary>
			/// Gets the current column name in the bound table.
			/// </summary>
			public override string ColumnName { get { return this.BindingInfo?.GetTable()?.GetColumnName(this.Source) ?? string.Empty; } }

			/// <summary>
			/// Asks the binding for the cache that belongs to this column object.
			/// </summary>
			protected override ColumnImporterSettingsCache GetAddInSettingsFor(NamedDataBinding tableModel, object tableColumnModel)
			{
				return tableModel.GetColumnSettings(tableColumnModel);
			}
		}
		#endregion

		/// <summary>
		/// Holds one importer's settings for one table: a shared store, plus one store per
		/// configuration that is created the first time it is asked for. Changes in any store it
		/// creates are reported back to the importer and the table.
		/// </summary>
		class ImporterSettingsCache
		{
			public ImporterSettingsCache(ImporterBase importer, ITableBindings table)
			{
				// Keyed by configuration with the dictionary's default equality. All reads and
				// writes happen under lockCurrentSettings.
				configurationSettings = new Dictionary<Configuration2, PropertyValueStore>();
				lockCurrentSettings = new Object();
				_importer = importer;
				_table = table;

				// Add currentSettings
				this.Settings = new PropertyValueStore(importer.Schema?.a(), importer.GetAddInDataCache(), importer.GetModelContext(), importer.GetModelContext().Runtime?.HWG, true);

				// Only the store created here gets this handler. A store assigned later through
				// Settings or SetSettings gets no handler from this class.
				this.Settings.PropertyChanged += this.currentSettings_PropertyChanged;
			}
			private readonly ImporterBase _importer;
			private readonly ITableBindings _table;
			private PropertyValueStore currentSettings;
			private readonly Dictionary<Configuration2, PropertyValueStore> configurationSettings;
			private readonly object lockCurrentSettings;

			/// <summary>
			/// Gets the settings that apply when no configuration is active
			/// </summary>
			public PropertyValueStore Settings { get { return this.currentSettings; } set { this.currentSettings = value; } }

			/// <summary>
			/// Returns the shared store, the same as Settings.
			/// </summary>
			public PropertyValueStore B() => Settings;

			// The bindings restore the shared store, and the column list reads the shared and the
			// per-configuration values, under these names.
			public void SetSettings(PropertyValueStore value) => Settings = value;

			public PropertyValueStore GetUserPropertyValues() => Settings;

			public PropertyValueStore GetConfigurationPropertyValues(Configuration2 config) => GetSettingsFor(config);

			/// <summary>
			/// Same as GetSettingsFor: null for a null configuration, otherwise the stored or newly
			/// created store.
			/// </summary>
			public PropertyValueStore A(Configuration2 config) => GetSettingsFor(config);

			/// <summary>
			/// Allows implementer to access configuration settings for given configuration
			/// </summary>
			/// <param name="config">Configuration to get/create settings for</param>
			/// <returns>Corresponding settings, or null if no configuration is given</returns>
			public PropertyValueStore GetSettingsFor(Configuration2 config)
			{
				// A null configuration returns null before the membership check, so callers
				// without a configuration get no store rather than an exception.
				if (config == null)
					return null;

				// Accepts only configurations listed by the importer. This check runs outside the
				// lock.
				if (!this._importer.GetConfigurations().Contains(config))
					throw new ArgumentException("Must be config defined on this importer", nameof(config));

				lock (this.lockCurrentSettings)
				{
					PropertyValueStore settings;
					// A missing store is created here, with false in the last constructor argument
					// where the shared store passes true. The lambda captures config, so its
					// change events report that configuration.
					if (this.configurationSettings.TryGetValue(config, out settings) == false)
					{
						settings = new PropertyValueStore(this._importer.Schema?.a(), this._importer.GetAddInDataCache(), this._importer.GetModelContext(), this._importer.GetModelContext().Runtime?.HWG, false);
						settings.PropertyChanged += (sender, e) => this.configurationSettings_PropertyChanged(config, e);
						this.configurationSettings[config] = settings;
					}
					return settings;
				}
			}

			/// <summary>
			/// Registers settings for the given configuration
			/// </summary>
			public void RegisterSettings(Configuration2 forConfiguration, PropertyValueStore forConfigurationSettings)
			{
				// Unlike GetSettingsFor, this does no membership check and attaches no change
				// handler. It throws if a store already exists, including one created earlier by
				// GetSettingsFor, so it must come first for each configuration.
				if (forConfiguration == null)
					return;			// Nothing to do

				lock (this.lockCurrentSettings)
				{
					if (this.configurationSettings.ContainsKey(forConfiguration))
						throw new InvalidOperationException("Configuration settings already setup");

					this.configurationSettings[forConfiguration] = forConfigurationSettings;
				}
			}

			/// <summary>
			/// Returns those configurations with valid user values
			/// </summary>
			public IEnumerable<Tuple<Configuration2, PropertyValueStore>> AllSettings { get { return this.GetConfiguredSettings(); } }

			private IEnumerable<Tuple<Configuration2, PropertyValueStore>> GetConfiguredSettings()
			{
				lock (this.lockCurrentSettings)
				{
					// The list is taken inside the lock, so a configuration added by another
					// thread cannot break its enumeration. Only configurations whose store holds
					// at least one value are returned.
					return this.configurationSettings.Where(p => p.Value.GetValues().Count > 0).Select(p => Tuple.Create(p.Key, p.Value)).ToList();
				}
			}

			#region Event Handling

			/// <summary>
			/// Shared changes always reach the importer with a null configuration. The table is
			/// notified only while no configuration is active.
			/// </summary>
			private void currentSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				this._importer.NotifyConfigurationPropertyChanged(null, this._table, e.PropertyName);

				if (this._importer.GetActiveConfiguration() == null)
					this._table.NotifyAddInTablePropertyChanged(this._importer, e.PropertyName);
			}
			private void configurationSettings_PropertyChanged(Configuration2 configuration, System.ComponentModel.PropertyChangedEventArgs e)
			{
				this._importer.NotifyConfigurationPropertyChanged(configuration, this._table, e.PropertyName);

				// The object casts force a reference comparison, bypassing any equality overload
				// on Configuration2. The table hears only about changes to the active
				// configuration's store.
				if ((object)this._importer.GetActiveConfiguration() == (object)configuration)
					this._table.NotifyAddInTablePropertyChanged(this._importer, e.PropertyName);
			}

			#endregion
		}

		/// <summary>
		/// Keeps the same shared plus per-configuration scheme for a single column. Change reports
		/// carry the column object as well as the table.
		/// </summary>
		class ColumnImporterSettingsCache
		{
			public ColumnImporterSettingsCache(ImporterBase importer, ITableBindings table, object column, ImporterSettingsCache tableSettings)
			{
				configurationSettings = new Dictionary<Configuration2, PropertyValueStore>();
				lockCurrentSettings = new Object();
				_importer = importer;
				_table = table;
				_column = column;
				_tableSettings = tableSettings;

				// Add currentSettings
				this.Settings = new PropertyValueStore(importer.Schema?.B(), importer.GetAddInDataCache(), importer.GetModelContext(), importer.GetModelContext().Runtime?.HWG, true);

				// As with the table cache, only this first shared store is subscribed; a store
				// assigned through Settings or SetSettings is not.
				this.Settings.PropertyChanged += this.currentSettings_PropertyChanged;
			}
			private readonly ImporterBase _importer;
			private readonly ITableBindings _table;
			private readonly object _column;
			private readonly ImporterSettingsCache _tableSettings;
			private PropertyValueStore currentSettings;
			private readonly Dictionary<Configuration2, PropertyValueStore> configurationSettings;
			private readonly Object lockCurrentSettings;

			/// <summary>
			/// Gets the settings that apply when no configuration is active
			/// </summary>
			public PropertyValueStore Settings { get { return this.currentSettings; } set { this.currentSettings = value; } }

			public void SetSettings(PropertyValueStore value) => Settings = value;

			/// <summary>
			/// Allows implementer to access configuration settings for given configuration
			/// </summary>
			/// <param name="config">Configuration to get/create settings for</param>
			/// <returns>Corresponding settings, or null if no configuration is given</returns>
			public PropertyValueStore GetSettingsFor(Configuration2 config)
			{
				// A null configuration yields null before the importer's configuration list is
				// consulted.
				if (config == null)
					return null;

				if (!this._importer.GetConfigurations().Contains(config))
					throw new ArgumentException("Must be config defined on this importer", nameof(config));

				lock (this.lockCurrentSettings)
				{
					PropertyValueStore settings;
					// Created on first request with false as the last argument, the same as the
					// table cache. The captured config is passed to the handler with each change.
					if (this.configurationSettings.TryGetValue(config, out settings) == false)
					{
						settings = new PropertyValueStore(this._importer.Schema?.B(), this._importer.GetAddInDataCache(), this._importer.GetModelContext(), this._importer.GetModelContext().Runtime?.HWG, false);
						settings.PropertyChanged += (sender, e) => this.configurationSettings_PropertyChanged(config, e);
						this.configurationSettings[config] = settings;
					}
					return settings;
				}
			}

			/// <summary>
			/// Registers settings for the given configuration
			/// </summary>
			public void RegisterSettings(Configuration2 forConfiguration, PropertyValueStore forConfigurationSettings)
			{
				// Throws if the configuration already has a store, whether registered or created
				// by GetSettingsFor; registered stores get no change handler.
				if (forConfiguration == null)
					return;			// Nothing to do

				lock (this.lockCurrentSettings)
				{
					if (this.configurationSettings.ContainsKey(forConfiguration))
						throw new InvalidOperationException("Configuration settings already setup");

					this.configurationSettings[forConfiguration] = forConfigurationSettings;
				}
			}

			/// <summary>
			/// Returns those configurations with valid user values
			/// </summary>
			public IEnumerable<Tuple<Configuration2, PropertyValueStore>> AllSettings { get { return this.GetConfiguredSettings(); } }

			private IEnumerable<Tuple<Configuration2, PropertyValueStore>> GetConfiguredSettings()
			{
				lock (this.lockCurrentSettings)
				{
					// The list is taken inside the lock, so a configuration added by another
					// thread cannot break its enumeration. Only configurations whose store holds
					// at least one value are returned.
					return this.configurationSettings.Where(p => p.Value.GetValues().Count > 0).Select(p => Tuple.Create(p.Key, p.Value)).ToList();
				}
			}

			#region Event Handling

			private void currentSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				// Reports to the importer with a null configuration and the column; the table's
				// column notification fires only when no configuration is active.
				this._importer.NotifyConfigurationValueChanged(null, this._table, this._column, e.PropertyName);

				if (this._importer.GetActiveConfiguration() == null)
					this._table.NotifyAddInTableColumnPropertyChanged(this._importer, this._column, e.PropertyName);
			}
			private void configurationSettings_PropertyChanged(Configuration2 configuration, System.ComponentModel.PropertyChangedEventArgs e)
			{
				this._importer.NotifyConfigurationValueChanged(configuration, this._table, this._column, e.PropertyName);

				// Reference comparison, as in the table cache: the table's column notification
				// fires only for the active configuration's store.
				if ((object)this._importer.GetActiveConfiguration() == (object)configuration)
					this._table.NotifyAddInTableColumnPropertyChanged(this._importer, this._column, e.PropertyName);
			}

			#endregion
		}
	#endregion
}
