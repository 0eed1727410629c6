/*
 * Lists the columns of one table binding's data table as ColumnSettings objects, built on demand
 * with the collection's config, element and ignoreConfig flag. Name lookup goes through the data
 * table. It returns null when there is no data table or no column of that name, and numeric
 * indexing always throws. Every access creates new ColumnSettings instances, so each one resolves
 * its add-in properties anew.
 */
using GalteZa;
using ConfigurationSettings = App.Support.Configuration2;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;

namespace GridData
{
    class GridDataColumnCollection : GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IGridDataColumnSettings>
    {
        private Statistics.TableBinding binding;
        private ConfigurationSettings config;
        private bool ignoreConfig;
        private global::App.Model.ObjectInstance element;

        private Statistics.TableBinding GetBinding() { return this.binding; }
        private ConfigurationSettings GetConfig() { return this.config; }
        private bool GetIgnoreConfig() { return this.ignoreConfig; }
        private global::App.Model.ObjectInstance GetElement() { return this.element; }

        public GridDataColumnCollection(Statistics.TableBinding binding, ConfigurationSettings config, System.Nullable<GalteZa.Extensions.TableExportReason> forReason, global::App.Model.ObjectInstance settings, bool ignoreConfig = false)
        {
            this.binding = binding;
            this.config = config;
            this.ignoreConfig = ignoreConfig;
            this.element = settings;
        }

        public GalteZa.Extensions.IGridDataColumnSettings this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new System.ArgumentNullException("name");
                }
                // A null data table short-circuits to null here, so the lookup returns null
                // instead of throwing.
                object columnByName = this.GetBinding().GetDataTable()?.GetColumnByName(name);
                if (columnByName != null)
                {
                    return new ColumnSettings(columnByName, this.GetBinding(), this.GetConfig(), this.GetElement(), this.GetIgnoreConfig());
                }
                return null;
            }
        }

        public GalteZa.Extensions.IGridDataColumnSettings this[int index]
        {
            get
            {
                throw new NotSupportedException("Indexing by number is not supported. Use foreach() enumeration, or index by string name.");
            }
        }

        /// <summary>
        /// The count is zero when the data table or its column array is null, so it can be read
        /// without checking either first.
        /// </summary>
        public int Count { get { return this.GetBinding().GetDataTable()?.GetColumns()?.Length ?? 0; } }

        /// <summary>
        /// Each enumeration walks GetColumns and yields one fresh ColumnSettings per column. The
        /// constructor chain resolves that column's configuration-specific or global add-in
        /// properties.
        /// </summary>
        public IEnumerator<GalteZa.Extensions.IGridDataColumnSettings> GetEnumerator()
        {
            IEnumerable<object> columns = this.GetBinding().GetDataTable().GetColumns();
            if (columns != null)
            {
                foreach (object obj in columns)
                {
                    yield return new ColumnSettings(obj, this.GetBinding(), this.GetConfig(), this.GetElement(), this.GetIgnoreConfig());
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
