/*
 * Serves as the base list for property rows of type T0 and tells bound grids which columns to show
 * and how to edit them. Columns are T0's browsable properties followed by one descriptor per
 * definition in the subclass's property schema. The editor-support methods find a schema
 * definition by name and, by its kind, return list choices, a browse folder, a file filter, an
 * editable collection or extra strings. They feed the definition the row's own values and the
 * parent levels that subclasses supply, plus the data cache or data source. Adding and removing
 * rows through bindings is off; subclasses re-enable removal only around their own removals.
 */
using AddInRegistry;
using AgentStatistics;
using App.Definitions;
using App.Facility;
using App.Model;
using App.Properties;
using App.Support;
using App.Support2;
using App.Tables;
using Resources;
using GalteZa;
using GalteZa.Extensions;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Targets;
using IFileDialogProvider = Configuration.IFileDialogHints;
using PropertyValueCollection = Targets.PropertyValueCollection;

namespace ValueProviders
{
	internal abstract class PropertyBindingList<T0> : BindingList<T0>, ITypedList, IValueProvider2, IFileDialogProvider, ICollectionProvider, IAdditionalStringProvider where T0 : PropertyValueContainer
	{
		private readonly FacilityModel _dorvetecIAddInResources;
		private readonly IAddInDataCache _iAddInDataCache;
		private readonly AddInDataSource _dorvetecIAddInContext;

        protected abstract AddInPropertySet GetPropertySchema();

		protected abstract INamedDorvetecCollection<IAddInPropertyValue> GetOtherProperties(T0 source);

        protected abstract INamedDorvetecCollection<IAddInPropertyValue>[] GetHierachicalProperties(T0 source);

        private IAddInDataCache GetDataCache() => _iAddInDataCache;
		private AddInDataSource GetDataSource() => _dorvetecIAddInContext;
		private FacilityModel GetModel() => _dorvetecIAddInResources;

        public PropertyBindingList(FacilityModel dorvetecIAddInResources, AddInDataSource dorvetecIAddInContext)
        {			
			_dorvetecIAddInResources = dorvetecIAddInResources;
			// Without a data source the cache stays null and is passed on as null.
			_iAddInDataCache = dorvetecIAddInContext?.GetAddInDataCache();
			_dorvetecIAddInContext = dorvetecIAddInContext;            

			// BindingList throws NotSupportedException on Remove while AllowRemove is false, and
			// AllowNew false keeps grids from creating rows.
			AllowNew = false;
            AllowRemove = false;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
			return string.Empty;
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			List<PropertyDescriptor> knListPropertyDescriptorList = new List<PropertyDescriptor>();

			foreach (PropertyDescriptor descriptor in 
				TypeDescriptor.GetProperties(typeof(T0)).OfType<PropertyDescriptor>())
			{
				if (descriptor.Attributes.Matches(new BrowsableAttribute(true)))
				{
					knListPropertyDescriptorList.Add(descriptor);
				}
			}

			// Schema columns come after the CLR ones, in schema order; each descriptor's flag is
			// the negation of GetDataSource().BE().o(), so a data source is needed here.
			foreach (PropertyDefinition definition in GetPropertySchema().A())
			{
				knListPropertyDescriptorList.Add(new PropertyValueDescriptor(definition, !GetDataSource().BE().o()));
			}

			return new PropertyDescriptorCollection(knListPropertyDescriptorList.ToArray());
		}

		/// <summary>
		/// Returns null when no definition has this name or it is neither a list nor a file
		/// property; a later definition with the same name is still checked if an earlier one is
		/// neither kind.
		/// </summary>
		public IList GetValuesFor(string propertyName, object source)
		{
			foreach (PropertyDefinition schema in GetPropertySchema().A())
			{
				if (schema.Name == propertyName)
				{
					ListSchemaProperty schemaCombo = schema as ListSchemaProperty;
					if (schemaCombo != null)
					{
						T0 item = source as T0;
                        // A list property gets an editor context that carries only the model.
                        return new List<string>(schemaCombo.A(GetOtherProperties(item), GetHierachicalProperties(item), GetDataCache(), new EditorContext(GetModel(), null, null, null)));
					}					
					else
					{
						FileSchemaProperty schemaFileBrowse = schema as FileSchemaProperty;
						if (schemaFileBrowse != null)
						{
							T0 item = source as T0;
                            return new List<string>(schemaFileBrowse.A(GetOtherProperties(item), GetHierachicalProperties(item), GetDataCache(), GetDataSource()));
						}						
					}
				}
			}
			return null;
		}

		/// <summary>
		/// For a file property the definition picks the folder; for a directory property the row's
		/// current value is resolved against the data source's HWl path and returned only if that
		/// folder exists, otherwise null.
		/// </summary>
		public string GetPreferredDirectoryToBrowseFor(string propertyName, object source)
		{
			foreach (PropertyDefinition schema in GetPropertySchema().A())
			{
				if (schema.Name == propertyName)
				{
					FileSchemaProperty FileBrowseProperty = schema as FileSchemaProperty;
					if (FileBrowseProperty != null)
					{
						T0 item = source as T0;
                        return FileBrowseProperty.a(GetOtherProperties(item), GetHierachicalProperties(item), GetDataCache(), GetDataSource());
                    }
					else
					{
						DirectorySchemaProperty FolderBrowseProperty = schema as DirectorySchemaProperty;
						if (FolderBrowseProperty != null)
						{
							string path = (source as T0).GetPropertyValue(schema)?.ToString();
							if (!string.IsNullOrEmpty(GetDataSource()?.HWl))
							{
								// Example: value "out" with HWl "C:\proj\model.x" gives
								// "C:\proj\out"; a blank value resolves to null, which
								// Directory.Exists rejects.
								string combined = PathResolver.Resolve(path, GetDataSource()?.HWl, null);
								if (Directory.Exists(combined))
									return combined;
							}
						}
					}
				}
			}
			return null;
		}

		public string GetFileFilterFor(string propertyName, object source)
		{
			foreach (PropertyDefinition schema in GetPropertySchema().A())
			{
				if (schema.Name == propertyName)
				{
					FileSchemaProperty FileBrowseProperty = schema as FileSchemaProperty;
					if (FileBrowseProperty != null)
					{
						// Only file properties have a filter; any other kind, or an unknown name,
						// yields null.
						return FileBrowseProperty.FileFilter;
					}
				}
			}
			return null;
		}

		public object GetCollectionOf(string columnName, object source)
		{
			foreach (PropertyDefinition schema in GetPropertySchema().A())
			{
				if (schema.Name == columnName)
				{
					CollectionSchemaProperty configProp = schema as CollectionSchemaProperty;
					if (configProp != null)
					{
						T0 item = source as T0;
						GetOtherProperties(item);
						string result = item.GetPropertyValue(configProp)?.ToString();
						// The collection is built only when the row already holds a value; a null
						// value yields null.
						if (result != null)
						{
							// The callback writes the edited string back into the same row and
							// definition, so edits made through the collection update the row.
							return new PropertyValueCollection(null, configProp, result, ((string newresult) => { item.SetPropertyValue(configProp, newresult); }));							
						}
					}
				}
			}
			return null;
		}

		public string[] GetAdditionalStringOf(string propertyName, object source)
		{
			// Each matching string-list definition adds one string; for a table row whose item is
			// a Table2, the two names of its XML schema follow. No match gives an empty array.
			List<string> result = new List<string>();
			foreach (PropertyDefinition schema in GetPropertySchema().A())
			{
				if (schema.Name == propertyName)
				{
					StringListSchemaProperty extStrProp = schema as StringListSchemaProperty;
					if (extStrProp != null)
					{
						T0 item = source as T0;
						result.Add(extStrProp.A(GetOtherProperties(item), GetHierachicalProperties(item), GetDataCache()));
						if(item is TableConfigurationView nodeProp)
						{
							if(nodeProp.GetItem() is Table2 dataNodeSource) 
							{
								var path = dataNodeSource.GetXmlSchema();
								result.Add(path.FirstName);
								result.Add(path.SecondName);
							}
						}
					}					
				}
			}
			return result.ToArray();
		}

    }

	/// <summary>
	/// Resolves the paths a data source's settings hold against the data source's own file.
	/// </summary>
	internal static class PathResolver
	{
		/// <summary>
		/// A rooted path as it is; a relative one joined to the folder of sourceFile. A blank path
		/// gives defaultPath.
		/// </summary>
		public static string Resolve(string path, string sourceFile, string defaultPath)
		{
			if (string.IsNullOrEmpty(path))
			{
				return defaultPath;
			}
			// A blank sourceFile leaves even a relative path unchanged.
			if (Path.IsPathRooted(path) || string.IsNullOrEmpty(sourceFile))
			{
				return path;
			}
			// GetDirectoryName gives null for a root such as "C:\", so the path is then joined to
			// an empty folder and stays relative.
			return Path.Combine(Path.GetDirectoryName(sourceFile) ?? string.Empty, path);
		}
	}
}
