/*
 * Represents one named link between a table and either an importer or exporter add-in, or a grid
 * data provider identified by a Guid, and persists that link to XML. An add-in binding keeps a
 * table-level settings cache and one column settings cache per host column. The constructor
 * creates these caches and InsertColumn and RemoveColumn keep them in step. A provider binding
 * keeps only the provider id and its opaque settings bytes, and resolves the provider lazily from
 * the model context. WriteXml and ReadBinding must agree on element names, and ReadBinding
 * collects settings by name before applying them to the caches the new binding's constructor
 * created.
 */
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Facility;
using App.Model;
using App.Properties;
using App.Support;
using App.Tables;
using Csv;
using Parsing;
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ValueProviders;

namespace App.Definitions
{
	class NamedDataBinding : ITableImportBinding, IDataExportBinding
	{
		/// <summary>
		/// Set only by the constructors taking a Table2; null for a binding built on a plain
		/// ITableBindings host, which GetDataSource then reports.
		/// </summary>
		private readonly Table2 table;
		private readonly ITableBindings host;
		/// <summary>
		/// Backing value for Name when there is no add-in; the add-in constructors never set it.
		/// </summary>
		private string name;
		/// <summary>
		/// Resolved on first use from providerId by GetProvider and cached; stays null for add-in
		/// bindings.
		/// </summary>
		private IGridDataProvider provider;
		/// <summary>
		/// Opaque provider-specific bytes, returned as-is by GetSettingsData and written verbatim
		/// under ProviderSettings.
		/// </summary>
		private readonly byte[] providerSettings;
		private readonly Guid providerId;
		/// <summary>
		/// When set, the binding is add-in based: Name, the settings caches and the column
		/// notifications all go through it, and the provider fields stay empty.
		/// </summary>
		private readonly ImporterBase addIn;
		private readonly ImporterSettingsCache settings;
		/// <summary>
		/// Per-column settings caches keyed by the column object itself (a PropertyDefinition,
		/// StateVariable2 or other host column); only the add-in constructor and InsertColumn add
		/// entries, so a provider binding has none.
		/// </summary>
		private readonly Dictionary<object, ColumnImporterSettingsCache> columnSettings = new Dictionary<object, ColumnImporterSettingsCache>();

		/// <summary>
		/// Provider binding built from a stored id; GetProvider looks up the provider itself later.
		/// Name is assigned before table, so the setter finds no data source and sends no change
		/// notification here.
		/// </summary>
		public NamedDataBinding(string name, Table2 table, Guid providerId, byte[] providerSettings)
		{
			this.Name = name;
			this.table = table;
			this.host = table;
			this.providerId = providerId;
			this.providerSettings = providerSettings;
		}

		/// <summary>
		/// Provider binding from a live provider; the id is taken from it, or is Guid.Empty when
		/// provider is null, which makes IsBound false.
		/// </summary>
		public NamedDataBinding(string name, Table2 table, IGridDataProvider provider, byte[] providerSettings)
		{
			this.Name = name;
			this.table = table;
			this.host = table;
			this.provider = provider;
			this.providerSettings = providerSettings;
			this.providerId = (provider != null) ? provider.UniqueID : Guid.Empty;
		}

		/// <summary>
		/// Chains to the host constructor and only then records table, so GetDataSource is null
		/// while the column caches are being built.
		/// </summary>
		public NamedDataBinding(Table2 table, ImporterBase addIn) : this((ITableBindings)table, addIn)
		{
			this.table = table;
		}

		/// <summary>
		/// Add-in binding: creates the table settings cache first because every column cache is
		/// given it, then one column cache for each column the host reports.
		/// </summary>
		public NamedDataBinding(ITableBindings host, ImporterBase addIn)
		{
			this.host = host;
			this.addIn = addIn;
			this.settings = new ImporterSettingsCache(this.AddIn, this.GetTable());
			foreach (object col in this.GetTable().GetColumns())
			{
				this.columnSettings[col] = new ColumnImporterSettingsCache(this.AddIn, this.GetTable(), col, this.GetTableSettings());
			}
			this.providerId = Guid.Empty;
			this.provider = null;
		}

		public Table2 GetDataSource()
		{
			return this.table;
		}

		public ITableBindings GetTable()
		{
			return this.host;
		}

		public AddInDataSource GetContext()
		{
			// The host's model is preferred; the table's model is used only when the host is null
			// or has no parent.
			FacilityModel model = this.GetTable()?.Parent ?? this.GetDataSource()?.Parent;
			if (model == null)
				return null;
			return model.Runtime?.DataSource;
		}

		public string Name
		{
			get { return this.AddIn?.Name ?? this.name; }
			set
			{
				// Renaming an add-in binding is silently ignored, because its name comes from the
				// add-in.
				if (this.AddIn != null)
					return;
				string oldName = this.name;
				this.name = value;
				// Only bindings with a data source report the rename, passing the previous name
				// along.
				this.GetDataSource()?.NotifyParentBindingChange(this, oldName);
			}
		}

		private IGridDataProvider GetProvider(ModelContext context)
		{
			// A failed lookup leaves provider null, so the store is asked again on the next call
			// instead of the miss being cached.
			if (this.provider == null && this.GetProviderId() != Guid.Empty)
				this.provider = GridDataStore.GetState(context)?.GetGridDataProviderFor(this.GetProviderId());
			return this.provider;
		}

		public byte[] GetSettingsData()
		{
			return this.providerSettings;
		}

		public Guid GetProviderId()
		{
			return this.providerId;
		}

		public ImporterBase AddIn
		{
			get { return this.addIn; }
		}

		public ImporterSettingsCache GetTableSettings()
		{
			return this.settings;
		}

		/// <summary>
		/// Reports whether any settings that apply under the named configuration contain
		/// expressions. It checks the add-in user values, then the add-in's values for that
		/// configuration, then the table's generic and configuration stores, then each property
		/// column's stores, and returns at the first hit.
		/// </summary>
		public bool HasSettingsFor(string configName)
		{
			if (this.AddIn == null)
				return false;
			// Configuration names are compared with NameComparer here, whereas ReadBinding matches
			// them with ordinal ==; an unmatched name leaves config null.
			Configuration2 config = this.AddIn.GetConfigurations().FirstOrDefault(x => NameComparer.AreEqual(x.GetName(), configName));
			if (this.AddIn.GetUserPropertyValues().HasExpressions() || (this.AddIn.GetConfigurationPropertyValues(config)?.HasExpressions() ?? false))
				return true;
			if (this.GetTableSettings().Settings.HasExpressions() || (this.GetTableSettings().GetSettingsFor(config)?.HasExpressions() ?? false))
				return true;
			// Column checks need the data source's scope context, so a host-only binding answers
			// false once the table-level checks fail.
			if (this.GetDataSource() == null)
				return false;
			foreach (PropertyDefinition column in this.GetDataSource().GetScopeContext().GetPropertyDefinitions())
			{
				if ((this.GetColumnSettings(column)?.Settings.HasExpressions() ?? false) || (this.GetColumnSettings(column)?.GetSettingsFor(config)?.HasExpressions() ?? false))
					return true;
			}
			return false;
		}

		public ColumnImporterSettingsCache GetColumnSettings(object column)
		{
			// Dictionary keys cannot be null; an unknown column gives null rather than an
			// exception.
			if (column == null)
				throw new ArgumentNullException(nameof(column));
			ColumnImporterSettingsCache result;
			if (this.columnSettings.TryGetValue(column, out result))
				return result;
			return null;
		}

		/// <summary>
		/// Replaces or adds the cache for column without notifying the add-in; a null column makes
		/// the dictionary indexer throw.
		/// </summary>
		public void SetColumnSettings(object column, ColumnImporterSettingsCache settings)
		{
			this.columnSettings[column] = settings;
		}

		/// <summary>
		/// Adds a cache for the new column so the caches stay in step with the host, then tells the
		/// add-in about the column at index; provider bindings ignore column changes.
		/// </summary>
		public void InsertColumn(ITableBindings owner, object column, int index)
		{
			if (this.AddIn != null)
			{
				this.columnSettings[column] = new ColumnImporterSettingsCache(this.AddIn, owner, column, this.GetTableSettings());
				this.AddIn.NotifyItemValueAt(owner, column, index);
			}
		}

		/// <summary>
		/// Drops the column's cache along with the add-in's view of the column, so its settings are
		/// lost.
		/// </summary>
		public void RemoveColumn(ITableBindings owner, object column)
		{
			if (this.AddIn != null)
			{
				this.columnSettings.Remove(column);
				this.AddIn.NotifyItemValueRemoved(owner, column);
			}
		}

		/// <summary>
		/// Unlike RemoveColumn, this keeps the column's settings cache, so a later AttachColumn
		/// finds its settings unchanged.
		/// </summary>
		public void DetachColumn(ITableBindings owner, object column)
		{
			if (this.AddIn != null)
				this.AddIn.NotifyItemValueReset(owner, column);
		}

		public void AttachColumn(ITableBindings owner, object column)
		{
			this.AddIn?.NotifyItemValue(owner, column);
		}

		public bool IsBound()
		{
			// A binding counts as bound if it has an add-in or a non-empty provider id, even when
			// the provider cannot currently be resolved.
			return this.AddIn != null || this.GetProviderId() != Guid.Empty;
		}

		public string GetDisplayName(ModelContext context)
		{
			// The default binding shows only the provider; other bindings show the provider and
			// the binding name. A provider named Grid gives [Grid] for [Default] and [Grid:Q1] for
			// Q1. An unresolved provider falls back to its id in hyphenated D format.
			return (this.Name == "[Default]") ? "[" + (this.GetProvider(context)?.Name ?? this.GetProviderId().ToString("D")) + "]" : "[" + (this.GetProvider(context)?.Name ?? this.GetProviderId().ToString("D")) + ":" + this.Name + "]";
		}

		public bool HasFileProvider(ModelContext context)
		{
			return this.GetProvider(context) is IGridDataProviderWithFiles;
		}

		public string GetSummary(ModelContext context)
		{
			// Add-in summaries prefer the data source's name and settings over the host's; the
			// provider path is reached only when there is no add-in or neither of them exists.
			if (this.AddIn != null && (this.GetDataSource() != null || this.GetTable() != null))
			{
				if (this.GetDataSource() != null)
					return this.AddIn.GetSummary(this.GetDataSource().Name, new OverallSettings(this.GetDataSource(), this.AddIn, null, null, false, null));
				if (this.GetTable() != null)
					return this.AddIn.GetSummary(this.GetTable().Name, new OverallSettings(this.GetTable(), this.AddIn, null, null, false, null));
			}
			IGridDataProvider gp = this.GetProvider(context);
			// A provider summary needs settings bytes; when the provider returns null, the
			// formatted ProviderDataSummary resource with the provider's name is used.
			if (gp != null && this.GetSettingsData() != null)
				return gp.GetDataSummary(this.GetSettingsData()) ?? string.Format(ResourceStrings.ProviderDataSummary(), gp.Name);
			return null;
		}

		/// <summary>
		/// Maps the binding to a stage. An add-in or a resolved provider gives Native, an id whose
		/// provider cannot be found gives Unknown, and no id at all gives Invalid.
		/// </summary>
		public DefinitionStage GetBindingState(ModelContext context)
		{
			if (this.AddIn != null)
				return DefinitionStage.Native;
			if (this.GetProvider(context) == null)
			{
				if (this.GetProviderId() != Guid.Empty)
				{
					return DefinitionStage.Unknown;
				}
				return DefinitionStage.Invalid;
			}
			return DefinitionStage.Native;
		}

		/// <summary>
		/// Builds the import description. An importer add-in fills DataFormat, an exporter add-in
		/// throws ApplicationException, and every other case fills DataProvider and DataBytes from
		/// the provider fields.
		/// </summary>
		public Table2.GridDataBinding CreateProviderInfo(ModelContext context)
		{
			DataImporter importer = this.AddIn as DataImporter;
			if (importer != null)
			{
				Table2.GridDataBinding info = new Table2.GridDataBinding();
				info.DataFormat = importer;
				return info;
			}
			if (this.AddIn is GridDataExporter)
			{
				throw new ApplicationException();
			}
			Table2.GridDataBinding info2 = new Table2.GridDataBinding();
			info2.DataProvider = this.GetProvider(context);
			info2.DataBytes = this.GetSettingsData();
			return info2;
		}

		/// <summary>
		/// Returns null with no add-in and the add-in when it is an exporter; any other add-in type
		/// throws ApplicationException.
		/// </summary>
		public GridDataExporter GetExportConnector()
		{
			if (this.AddIn == null)
			{
				return null;
			}
			GridDataExporter exporter = this.AddIn as GridDataExporter;
			if (exporter != null)
			{
				return exporter;
			}
			throw new ApplicationException();
		}

		/// <summary>
		/// Same result and exceptions as GetExportConnector.
		/// </summary>
		public GridDataExporter E() => GetExportConnector();

		/// <summary>
		/// Unlike CreateProviderInfo, the explicit connector properties never throw; an add-in of
		/// the wrong type simply gives null.
		/// </summary>
		IImportDataConnector ITableImportBinding.DataConnector
		{
			get
			{
				return this.AddIn as DataImporter;
			}
		}

		IExportDataConnector IDataExportBinding.DataConnector
		{
			get
			{
				return this.AddIn as GridDataExporter;
			}
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Writes either the add-in form (add-in name, table settings and three column groups) or
		/// the provider form (ProviderId and ProviderSettings bytes). Element names, including the
		/// arrayItemElementName prefix, must match those ReadBinding looks for.
		/// </summary>
		public void WriteXml(XmlWriter writer, XmlWriteContext fileVersion, string arrayItemElementName)
		{
			writer.WriteStartElement("NamedDataBinding");

			XmlHelper.WriteElement(writer, "Name", this.Name);
			if (this.AddIn != null)
			{
				XmlHelper.WriteElement(writer, arrayItemElementName + "Name", this.AddIn.Name);

				// The generic store is written without ConfigName and only when it has values;
				// each configuration store below carries ConfigName, which is how ReadBinding
				// tells the two kinds apart.
				if (this.GetTableSettings().Settings.GetValues().Count > 0)
				{
					writer.WriteStartElement(arrayItemElementName + "TableSettings");
					this.GetTableSettings().Settings.WriteXml(writer);
					writer.WriteEndElement();
				}

				foreach (Tuple<Configuration2, PropertyValueStore> pair in this.GetTableSettings().AllSettings)
				{
					writer.WriteStartElement(arrayItemElementName + "TableSettings");
					XmlHelper.WriteElement(writer, "ConfigName", pair.Item1.GetName());
					pair.Item2.WriteXml(writer);
					writer.WriteEndElement();
				}

				// Columns are split by key type so each group can be resolved differently on load.
				// Property columns are written by name with no prefix, state variables under
				// State, and all other host columns under General using the host's column name.
				NamedDataBinding.WriteColumnSettings(writer, arrayItemElementName, string.Empty, this.columnSettings.Where(x => x.Key is PropertyDefinition).ToDictionary(x => (PropertyDefinition)x.Key, x => x.Value), x => x.Name);
				NamedDataBinding.WriteColumnSettings(writer, arrayItemElementName, "State", this.columnSettings.Where(x => x.Key is StateVariable2).ToDictionary(x => (StateVariable2)x.Key, x => x.Value), x => x.Name);
				NamedDataBinding.WriteColumnSettings<object>(writer, arrayItemElementName, "General", this.columnSettings.Where(x => !(x.Key is PropertyDefinition) && !(x.Key is StateVariable2)).ToDictionary(x => x.Key, x => x.Value), this.GetColumnName);
			}
			else
			{
				XmlHelper.WriteGuid(writer, "ProviderId", this.GetProviderId());
				writer.WriteStartElement("ProviderSettings");
				XmlHelper.WriteBytes(writer, this.GetSettingsData());
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes one element per non-empty generic store and one per configuration store, each
		/// tagged with ColumnName. The whole group is skipped unless at least one column has
		/// generic values, so configuration-only settings in a group are not written on their own.
		/// </summary>
		private static void WriteColumnSettings<T>(XmlWriter writer, string arrayItemElementName, string prefix, Dictionary<T, ColumnImporterSettingsCache> dictionary, Func<T, string> translate)
		{
			if (dictionary.Count > 0 && dictionary.Values.Any(x => x.Settings.GetValues().Count > 0))
			{
				foreach (KeyValuePair<T, ColumnImporterSettingsCache> pair in dictionary)
				{
					string name = translate(pair.Key);
					if (pair.Value.Settings.GetValues().Count > 0)
					{
						writer.WriteStartElement(arrayItemElementName + prefix + "ColumnSettings");
						XmlHelper.WriteElement(writer, "ColumnName", name);
						pair.Value.Settings.WriteXml(writer);
						writer.WriteEndElement();
					}

					foreach (Tuple<Configuration2, PropertyValueStore> p in pair.Value.AllSettings)
					{
						writer.WriteStartElement(arrayItemElementName + prefix + "ColumnSettings");
						XmlHelper.WriteElement(writer, "ColumnName", name);
						XmlHelper.WriteElement(writer, "ConfigName", p.Item1.GetName());
						p.Item2.WriteXml(writer);
						writer.WriteEndElement();
					}
				}
			}
		}

		/// <summary>
		/// Reads one prefixed ColumnSettings element. ColumnName and ConfigName are reset for each
		/// element and then filled; the store goes into genericBindings when ConfigName is absent,
		/// or else into configBindings under the column name and then the configuration name. A
		/// repeated name overwrites the earlier store, and the method returns false when no store
		/// could be read.
		/// </summary>
		private static bool ReadColumnSettings(XmlReader reader, string arrayItemElementName, string prefix, ImporterBase addIn, Dictionary<string, PropertyValueStore> genericBindings, Dictionary<string, Dictionary<string, PropertyValueStore>> configBindings)
		{
			var columnName = default(string);
			var configName = default(string);
			return XmlHelper.ReadElement(reader, arrayItemElementName + prefix + "ColumnSettings", r =>
			{
				columnName = null;
				XmlHelper.ReadValue(r, "ColumnName", v => columnName = v);
				configName = null;
				XmlHelper.ReadValue(r, "ConfigName", v => configName = v);
			}, r =>
			{
				// Without an add-in or schema the property set is null, and the store is read
				// without one.
				var propertySet = addIn?.Schema?.GetColumnPropertySet();
				var isGeneric = true;
				if (configName != null)
					isGeneric = false;
				var dataSource = addIn?.GetModelContext()?.Runtime?.DataSource;
				var binding = PropertyValueStore.ReadXml(r, propertySet, isGeneric, addIn?.GetAddInDataCache(), addIn?.GetModelContext(), dataSource);
				if (binding != null)
				{
					if (configName == null)
					{
						genericBindings[columnName] = binding;
					}
					else
					{
						if (!configBindings.TryGetValue(columnName, out var d))
						{
							d = new Dictionary<string, PropertyValueStore>();
							configBindings[columnName] = d;
						}
						d[configName] = binding;
					}
					return true;
				}
				return false;
			});
		}

		/// <summary>
		/// Applies loaded stores onto existing caches: getcolumn turns a saved name back into a
		/// column, and create fetches that column's cache. Names that no longer resolve, columns
		/// with no cache and configuration names the add-in no longer has are all skipped without
		/// error.
		/// </summary>
		private static void ApplyColumnSettings<T, THost>(THost host, Func<THost, string, T> getcolumn, Func<NamedDataBinding, T, ColumnImporterSettingsCache> create, ImporterBase addIn, NamedDataBinding dataBinding, Dictionary<string, PropertyValueStore> genericBindings, Dictionary<string, Dictionary<string, PropertyValueStore>> configBindings)
		{
			foreach (KeyValuePair<string, PropertyValueStore> pair in genericBindings)
			{
				T col = getcolumn(host, pair.Key);
				if (col != null)
				{
					ColumnImporterSettingsCache settings = create(dataBinding, col);
					if (settings != null && pair.Value != null)
						settings.SetSettings(pair.Value);
				}
			}

			// configuration-specific bindings
			foreach (KeyValuePair<string, Dictionary<string, PropertyValueStore>> pair in configBindings)
			{
				T col = getcolumn(host, pair.Key);
				if (col != null)
				{
					ColumnImporterSettingsCache settings = create(dataBinding, col);
					if (settings != null)
						foreach (KeyValuePair<string, PropertyValueStore> p in pair.Value)
						{
							// Configuration names must match exactly here.
							Configuration2 config = addIn.GetConfigurations().FirstOrDefault(x => x.GetName() == p.Key);
							if (config != null)
								settings.RegisterSettings(config, p.Value);
						}
				}
			}
		}

		/// <summary>
		/// Parses one NamedDataBinding element. Settings are first collected into name-keyed
		/// dictionaries because the binding and its caches can be built only once the add-in is
		/// known. Then an add-in binding is created and filled, or, with no matching add-in, a
		/// provider binding on table. isActive and wasUsed stay false unless the element was read.
		/// </summary>
		public static NamedDataBinding ReadBinding(XmlReader reader, LoadContext context, Table2 table, ITableBindings host, string arrayItemElementName, IEnumerable<ImporterBase> addIns, out bool isActive, out bool wasUsed)
		{
			var providerId = Guid.Empty;
			byte[] providerSettings = null;
			// Bindings saved without a Name element load as the default binding.
			var dataName = "[Default]";
			var addInName = default(string);
			var active = false;
			var isUsed = false;
			ImporterBase addIn = null;

			// Pairs of generic and per-configuration column stores, for the property, State and
			// General groups in that order.
			Dictionary<string, PropertyValueStore> generic_axRow = new Dictionary<string, PropertyValueStore>();
			Dictionary<string, Dictionary<string, PropertyValueStore>> configTable = new Dictionary<string, Dictionary<string, PropertyValueStore>>();
			Dictionary<string, PropertyValueStore> generic_ex = new Dictionary<string, PropertyValueStore>();
			Dictionary<string, Dictionary<string, PropertyValueStore>> configState = new Dictionary<string, Dictionary<string, PropertyValueStore>>();
			Dictionary<string, PropertyValueStore> generic_b = new Dictionary<string, PropertyValueStore>();
			Dictionary<string, Dictionary<string, PropertyValueStore>> configNothing = new Dictionary<string, Dictionary<string, PropertyValueStore>>();
			PropertyValueStore tableSettings = null;
			// Table-level stores keyed by configuration name; the generic store goes to
			// tableSettings instead.
			Dictionary<string, PropertyValueStore> gp = new Dictionary<string, PropertyValueStore>();

			isActive = false;
			wasUsed = false;

			// read the name binding data
			if (XmlHelper.ReadElement(reader, "NamedDataBinding", r =>
			{
				XmlHelper.ReadValue(r, "Name", v => dataName = v);
				XmlHelper.ReadValue(r, arrayItemElementName + "Name", v => addInName = v);
				XmlHelper.ReadValue(r, "ProviderId", v => providerId = v);
				XmlHelper.ReadValue(r, "Active", v => active = v);
				XmlHelper.ReadValue(r, "UsedForLastImport", v => isUsed = v);

				// The add-in is looked up in the first callback so that the setting readers in the
				// second can use its property sets. An add-in name with no match leaves addIn
				// null, and the element loads as a provider binding.
				if (addInName != null)
					addIn = addIns.FirstOrDefault(a => a.Name == addInName);
			}, r =>
			{
				// Each child is tried against every known element in turn; returning false means
				// the child was not recognised.
				if (XmlHelper.ReadElement(r, "ProviderSettings", null, x => XmlHelper.ReadBytes(x, v => providerSettings = v))) return true;

				var config = default(string);
				if (XmlHelper.ReadElement(r, arrayItemElementName + "TableSettings", x =>
				{
					config = null;
					XmlHelper.ReadValue(x, "ConfigName", v => config = v);
				}, x =>
				{
					// load the table settings
					var propertySet = addIn?.Schema?.GetTablePropertySet();
					var isGeneric = true;
					if (config != null)
						isGeneric = false;
					FacilityModel model = table?.Parent ?? host?.Parent;
					var dataSource = model?.Runtime?.DataSource;
					var binding = PropertyValueStore.ReadXml(x, propertySet, isGeneric, addIn?.GetAddInDataCache(), model, dataSource);
					if (binding != null)
					{
						if (config == null)
						{
							tableSettings = binding;
						}
						else
						{
							gp[config] = binding;
						}
						return true;
					}
					return false;
				})) return true;

				// check for data bindings on columns bound to the add-ins
				if (NamedDataBinding.ReadColumnSettings(r, arrayItemElementName, string.Empty, addIn, generic_axRow, configTable)) return true;

				if (NamedDataBinding.ReadColumnSettings(r, arrayItemElementName, "State", addIn, generic_ex, configState)) return true;

				if (NamedDataBinding.ReadColumnSettings(r, arrayItemElementName, "General", addIn, generic_b, configNothing)) return true;

				return false;
			}))
			{
				isActive = active;
				wasUsed = isUsed;

				if (addIn != null)
				{
					NamedDataBinding binding = null;
					// A Table2 is preferred so the binding also has a data source; the constructor
					// creates the column caches from the host's columns, ready for the settings
					// applied below.
					if (table != null)
						binding = new NamedDataBinding(table, addIn);
					else if (host != null)
						binding = new NamedDataBinding(host, addIn);

					// Generic table settings replace the cache's store, while configuration stores
					// are registered one by one; unknown configuration names are dropped.
					if (tableSettings != null && binding != null)
						binding.GetTableSettings().SetSettings(tableSettings);

					foreach (KeyValuePair<string, PropertyValueStore> k in gp)
					{
						Configuration2 b = addIn.GetConfigurations().FirstOrDefault(x => x.GetName() == k.Key);
						if (b != null && binding != null)
							binding.GetTableSettings().RegisterSettings(b, k.Value);
					}

					// columns
					NamedDataBinding.ApplyColumnSettings<PropertyDefinition, Table2>(table, (t, colName) => t.GetScopeContext().GetPropertyLookup().Find(colName, RuleOrigin.Local), (d, col) => d.GetColumnSettings(col), addIn, binding, generic_axRow, configTable);
					NamedDataBinding.ApplyColumnSettings<StateVariable2, Table2>(table, (t, colName) => t.GetScopeContext().GetStateLookup().GetVariables().Find(colName), (d, col) => d.GetColumnSettings(col), addIn, binding, generic_ex, configState);
					NamedDataBinding.ApplyColumnSettings<object, ITableBindings>(host ?? table, (h, colName) => h.GetColumnByName(colName), (d, col) => d.GetColumnSettings(col), addIn, binding, generic_b, configNothing);

					return binding;
				}
				// Without an add-in, a provider binding is made only when there is a Table2; a
				// host-only binding with no add-in loads as null.
				if (table != null)
					return new NamedDataBinding(dataName, table, providerId, providerSettings);
			}

			return null;
		}

		/// <summary>
		/// Used for the General column group; a column the host cannot name is written with an
		/// empty ColumnName.
		/// </summary>
		private string GetColumnName(object column)
		{
			return this.GetTable()?.GetColumnName(column) ?? string.Empty;
		}
	}

	/// <summary>
	/// A grid data provider that reads files: a binding whose provider is one reports HasFileProvider.
	/// </summary>
	internal interface IGridDataProviderWithFiles : IGridDataProvider
	{
	}
}
