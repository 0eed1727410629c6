/*
 * Exposes grid-data settings for the table definitions and elements that share a parent with the
 * given table, each seen through one importer. Each match is wrapped in a new GridDataSettings
 * that carries the collection's config, export reason, element and ignoreConfig flag. Nothing is
 * cached, so Count and enumeration rebuild the binding list on every call and reflect the parent's
 * current contents. Lookup by name is supported, but numeric indexing always throws.
 */
using GalteZa;
using ConfigurationSettings = App.Support.Configuration2;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GridData
{
    class GridDataCollection : INamedDorvetecCollection<IGridDataSettings>
    {
        private Outflow.ITableExportSource table;
        private App.Providers.BindingKey importer;
        private ConfigurationSettings config;
        private System.Nullable<GalteZa.Extensions.TableExportReason> exportReason;
        private bool ignoreConfig;
        private global::App.Model.ObjectInstance element;

        public Outflow.ITableExportSource GetTable() { return this.table; }
        public App.Providers.BindingKey GetImporter() { return this.importer; }
        public ConfigurationSettings GetConfig() { return this.config; }
        private System.Nullable<GalteZa.Extensions.TableExportReason> GetExportReason() { return this.exportReason; }
        private bool GetIgnoreConfig() { return this.ignoreConfig; }
        private global::App.Model.ObjectInstance GetElement() { return this.element; }

        public GridDataCollection(Outflow.ITableExportSource owner, App.Providers.BindingKey schema, ConfigurationSettings config, System.Nullable<GalteZa.Extensions.TableExportReason> reason, global::App.Model.ObjectInstance settings, bool ignoreConfig = false)
        {
            this.table = owner;
            this.importer = schema;
            this.exportReason = reason;
            this.config = config;
            this.ignoreConfig = ignoreConfig;
            this.element = settings;
        }

        /// <summary>
        /// Table definitions take precedence over elements, and an unmatched name returns null
        /// rather than throwing. Example: if a table definition named "Orders" has no binding for
        /// this importer but an element named "Orders" has one, the element's settings are
        /// returned.
        /// </summary>
        public GalteZa.Extensions.IGridDataSettings this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new System.ArgumentNullException("name");
                }
                // A null table or parent short-circuits both this lookup and the element lookup
                // below to null.
                Rules.TableDefinition m_tableBinding = this.GetTable()?.Parent?.GetTableBindings().GetByName(name);
                if (m_tableBinding != null)
                {
                    Statistics.TableBinding bindingInfoFor = m_tableBinding.GetBindingInfoFor(this.GetImporter());
                    if (bindingInfoFor != null)
                    {
                        return new GridDataSettings(bindingInfoFor, this.GetConfig(), this.GetExportReason(), this.GetElement(), this.GetIgnoreConfig());
                    }
                }
                Outflow.ITableExportSource element = this.GetTable()?.Parent?.GetElements().FirstOrDefault(x => x.Name == name);
                if (element != null)
                {
                    Statistics.TableBinding bindingInfoFor = element.GetBindingInfoFor(this.GetImporter());
                    if (bindingInfoFor != null)
                    {
                        return new GridDataSettings(bindingInfoFor, this.GetConfig(), this.GetExportReason(), this.GetElement(), this.GetIgnoreConfig());
                    }
                }
                return null;
            }
        }

        public GalteZa.Extensions.IGridDataSettings this[int index]
        {
            get
            {
                throw new NotSupportedException("Indexing by number is not supported. Use foreach() enumeration, or index by string name.");
            }
        }

        /// <summary>
        /// Bindings for table definitions come first, then bindings for elements. Entries without a
        /// binding for this importer are dropped, and OfType also skips table-binding entries that
        /// are not TableDefinition. A null table or parent gives an empty sequence through the ??
        /// fallbacks.
        /// </summary>
        private IEnumerable<Statistics.TableBinding> GetBindings()
        {
            IEnumerable<Statistics.TableBinding> tableBindings = this.GetTable()?.Parent?.GetTableBindings().OfType<Rules.TableDefinition>().Select(x => this.GetBindingInfo(x)).Where(x => x != null);
            IEnumerable<Statistics.TableBinding> elementBindings = this.GetTable()?.Parent?.GetElements().Select(x => this.GetBindingInfo(x)).Where(x => x != null);
            return (tableBindings ?? Enumerable.Empty<Statistics.TableBinding>()).Concat(elementBindings ?? Enumerable.Empty<Statistics.TableBinding>());
        }

        /// <summary>
        /// Each read enumerates every table definition and element again to count those with a
        /// binding.
        /// </summary>
        public int Count { get { return this.GetBindings().Count(); } }

        /// <summary>
        /// This is a lazy iterator: bindings are gathered when enumeration starts. Each step
        /// creates a new GridDataSettings, whose constructor resolves add-in properties at that
        /// point.
        /// </summary>
        public IEnumerator<GalteZa.Extensions.IGridDataSettings> GetEnumerator()
        {
            foreach (Statistics.TableBinding bindingInfo in this.GetBindings())
            {
                yield return new GridDataSettings(bindingInfo, this.GetConfig(), this.GetExportReason(), this.GetElement(), this.GetIgnoreConfig());
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private Statistics.TableBinding GetBindingInfo(Rules.TableDefinition tableDefinition)
        {
            return tableDefinition.GetBindingInfoFor(this.GetImporter());
        }

        private Statistics.TableBinding GetBindingInfo(Outflow.ITableExportSource source)
        {
            return source.GetBindingInfoFor(this.GetImporter());
        }
    }
}
