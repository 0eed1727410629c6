using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Constraints;
using Dorvetec.Containers;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace AgentStatistics
{
    /// <summary>
    /// The dashboards of one kind of a model (those of a single run, or those of an experiment's
    /// results): each dashboard's layout, traits and data fields by name, the dashboard shown, and
    /// the data sources the dashboards can bind to. A subclass names the data sources.
    /// </summary>
    abstract class DashboardDataStore
    {
        private readonly ExperimentRunner model;
        private readonly List<string> dashboardNames = new List<string>();
        private readonly Dictionary<string, DashboardDefinition> dashboards = new Dictionary<string, DashboardDefinition>();
        private readonly List<string> selectedDataSourceNames = new List<string>();
        private Dictionary<string, ICacheStore> nameToDataSourceMap;
        private string dashboardName;

        private event EventHandler NameChanged;
        private event EventHandler<DataSourceRenamedArgs> DataSourceRenamed;
        private event EventHandler<FieldRenamedArgs> FieldRenamed;

        protected DashboardDataStore(ExperimentRunner model)
        {
            this.model = model;
        }

        /// <summary>
        /// The model whose dashboards these are.
        /// </summary>
        protected ExperimentRunner GetModel()
        {
            return model;
        }

        protected abstract string XmlTopLevelElement { get; }

        /// <summary>
        /// Enters each data source the dashboards can bind to, by name.
        /// </summary>
        internal abstract void FillNameToDatasourceMap(Dictionary<string, ICacheStore> nameToDataSourceMap);

        #region Data sources

        /// <summary>
        /// The data sources by name, filled on first use after a refresh.
        /// </summary>
        private Dictionary<string, ICacheStore> GetNameToDataSourceMap()
        {
            if (nameToDataSourceMap == null)
            {
                var map = new Dictionary<string, ICacheStore>();
                FillNameToDatasourceMap(map);
                nameToDataSourceMap = map;
            }
            return nameToDataSourceMap;
        }

        /// <summary>
        /// Drops the data sources, so the next use names them again from the model as it is now.
        /// </summary>
        protected void ClearDataSources()
        {
            nameToDataSourceMap = null;
        }

        /// <summary>
        /// The names of all data sources the dashboards can bind to.
        /// </summary>
        public IEnumerable<string> GetDataSourceNames()
        {
            return GetNameToDataSourceMap().Keys;
        }

        /// <summary>
        /// The additional data sources chosen for the dashboards; the list is edited in place.
        /// </summary>
        public List<string> GetSelectedDataSourceNames()
        {
            return selectedDataSourceNames;
        }

        /// <summary>A data source's value for an interactive run, asked for the given object (null for an unknown name).</summary>
        public object GetInteractiveValue(string name, object key) => GetNameToDataSourceMap().TryGetValue(name, out ICacheStore source) ? source.GetInteractive(key) : null;

        /// <summary>A data source's value for a planning run, asked for the given object (null for an unknown name).</summary>
        public object GetPlanningValue(string name, object key) => GetNameToDataSourceMap().TryGetValue(name, out ICacheStore source) ? source.GetPlanning(key) : null;

        /// <summary>A data source's cache info for an interactive run.</summary>
        public string GetInteractiveCacheInfo(string name) => GetNameToDataSourceMap().TryGetValue(name, out ICacheStore source) ? source.InteractiveCacheInfo : null;

        /// <summary>A data source's cache info for a planning run.</summary>
        public string GetPlanningCacheInfo(string name) => GetNameToDataSourceMap().TryGetValue(name, out ICacheStore source) ? source.PlanningCacheInfo : null;

        public void SetInteractiveCacheInfo(string name, string cacheInfo)
        {
            if (GetNameToDataSourceMap().TryGetValue(name, out ICacheStore source))
                source.InteractiveCacheInfo = cacheInfo;
        }

        public void SetPlanningCacheInfo(string name, string cacheInfo)
        {
            if (GetNameToDataSourceMap().TryGetValue(name, out ICacheStore source))
                source.PlanningCacheInfo = cacheInfo;
        }

        #endregion

        /// <summary>The data sources the dashboard designer offers to bind to: all of them.</summary>
        public IEnumerable<string> GetBindableDataSourceNames() => GetDataSourceNames();

        /// <summary>
        /// Writes the dashboards with the model's settings, under the element of their kind: each
        /// dashboard in list order with its name, layout (base64), traits and data fields, then the
        /// additional data sources chosen and the dashboard shown. Nothing is written when there is
        /// no dashboard and no data source chosen.
        /// </summary>
        public void WriteXml(XmlWriter writer, global::Parsing.XmlWriteContext context)
        {
            if (dashboardNames.Count == 0 && selectedDataSourceNames.Count == 0)
            {
                return;
            }
            writer.WriteStartElement(XmlTopLevelElement);
            if (!string.IsNullOrEmpty(dashboardName))
            {
                writer.WriteAttributeString("Shown", dashboardName);
            }
            foreach (string name in dashboardNames)
            {
                DashboardDefinition definition;
                if (!dashboards.TryGetValue(name, out definition))
                {
                    continue;
                }
                writer.WriteStartElement("Dashboard");
                writer.WriteAttributeString("Name", name);
                if (definition.Layout != null)
                {
                    writer.WriteElementString("Layout", Convert.ToBase64String(definition.Layout));
                }
                if (definition.Traits != null)
                {
                    writer.WriteStartElement("Traits");
                    foreach (string trait in definition.Traits)
                    {
                        writer.WriteElementString("Trait", trait);
                    }
                    writer.WriteEndElement();
                }
                if (definition.DataFields != null)
                {
                    writer.WriteStartElement("DataFields");
                    foreach (KeyValuePair<string, DashboardChartItem> field in definition.DataFields)
                    {
                        field.Value?.WriteToXML(writer, field.Key);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            foreach (string source in selectedDataSourceNames)
            {
                writer.WriteStartElement("DataSource");
                writer.WriteAttributeString("Name", source);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #region Dashboards

        /// <summary>
        /// The dashboards' names, in the order the list shows them.
        /// </summary>
        public IEnumerable<string> GetDashboardNames()
        {
            return dashboardNames;
        }

        /// <summary>
        /// The number of dashboards.
        /// </summary>
        public int GetDashboardCount()
        {
            return dashboards.Count;
        }

        /// <summary>
        /// Puts the dashboards' names in the given order.
        /// </summary>
        public void SetDashboardOrder(List<string> names)
        {
            dashboardNames.Clear();
            dashboardNames.AddRange(names);
        }

        /// <summary>
        /// Stores a dashboard under the name, replacing the one there, and returns the one it
        /// replaced (null if there was none). A null definition removes the dashboard.
        /// </summary>
        public DashboardDefinition SetDashboard(string name, DashboardDefinition definition)
        {
            if (definition == null)
            {
                return RemoveDashboard(name);
            }
            DashboardDefinition previous;
            if (dashboards.TryGetValue(name, out previous))
            {
                dashboards[name] = definition;
            }
            else
            {
                dashboards.Add(name, definition);
                dashboardNames.Add(name);
            }
            return previous;
        }

        /// <summary>
        /// The named dashboard, left in place; null when there is none.
        /// </summary>
        public DashboardDefinition GetDashboard(string name)
        {
            DashboardDefinition definition;
            return dashboards.TryGetValue(name, out definition) ? definition : null;
        }

        /// <summary>
        /// Removes the named dashboard and returns it (null if there was none).
        /// </summary>
        public DashboardDefinition RemoveDashboard(string name)
        {
            DashboardDefinition previous;
            if (dashboards.TryGetValue(name, out previous))
            {
                dashboards.Remove(name);
                dashboardNames.Remove(name);
            }
            return previous;
        }

        /// <summary>
        /// Gives the named dashboard new traits, keeping its layout and data fields.
        /// </summary>
        public void SetTraits(string name, string[] traits)
        {
            DashboardDefinition definition;
            if (dashboards.TryGetValue(name, out definition))
            {
                dashboards[name] = new DashboardDefinition(definition.Layout, traits, definition.DataFields);
            }
        }

        /// <summary>
        /// The named dashboard's layout to read, or null when there is no such dashboard or it has
        /// no layout.
        /// </summary>
        public Stream GetLayoutStream(string name)
        {
            DashboardDefinition definition;
            if (name == null || !dashboards.TryGetValue(name, out definition) || definition.Layout == null)
            {
                return null;
            }
            return new MemoryStream(definition.Layout, false);
        }

        /// <summary>
        /// The named dashboard's data fields, or null.
        /// </summary>
        public Dictionary<string, DashboardChartItem> GetDataFields(string name)
        {
            DashboardDefinition definition;
            return name != null && dashboards.TryGetValue(name, out definition) ? definition.DataFields : null;
        }

        /// <summary>
        /// The named dashboard's traits, or null.
        /// </summary>
        public string[] GetTraits(string name)
        {
            DashboardDefinition definition;
            return name != null && dashboards.TryGetValue(name, out definition) ? definition.Traits : null;
        }

        /// <summary>
        /// The name of the dashboard shown.
        /// </summary>
        public string GetShownDashboardName()
        {
            return dashboardName;
        }

        /// <summary>
        /// Shows the named dashboard; tells the listeners even when the name is the same, so views
        /// redraw an edited dashboard.
        /// </summary>
        public void ShowDashboard(string name)
        {
            dashboardName = name;
            NameChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Listeners

        public void AddNameChanged(EventHandler handler)
        {
            NameChanged += handler;
        }

        public void RemoveNameChanged(EventHandler handler)
        {
            NameChanged -= handler;
        }

        public void AddDataSourceRenamed(EventHandler<DataSourceRenamedArgs> handler)
        {
            DataSourceRenamed += handler;
        }

        public void RemoveDataSourceRenamed(EventHandler<DataSourceRenamedArgs> handler)
        {
            DataSourceRenamed -= handler;
        }

        public void AddFieldRenamed(EventHandler<FieldRenamedArgs> handler)
        {
            FieldRenamed += handler;
        }

        public void RemoveFieldRenamed(EventHandler<FieldRenamedArgs> handler)
        {
            FieldRenamed -= handler;
        }

        #endregion

        /// <summary>
        /// One dashboard: its layout as the designer saved it, its traits and its data fields.
        /// </summary>
        internal class DashboardDefinition
        {
            public DashboardDefinition(byte[] layout, string[] traits, Dictionary<string, DashboardChartItem> dataFields)
            {
                Layout = layout;
                Traits = traits;
                DataFields = dataFields;
            }

            public byte[] Layout { get; }

            public string[] Traits { get; }

            public Dictionary<string, DashboardChartItem> DataFields { get; }
        }

        /// <summary>
        /// A data source renamed: the old name, then the new one.
        /// </summary>
        internal class DataSourceRenamedArgs
        {
            public readonly string OldName;
            public readonly string NewName;

            public DataSourceRenamedArgs(string oldName, string newName)
            {
                OldName = oldName;
                NewName = newName;
            }
        }

        /// <summary>
        /// A field of a data source renamed: the data source, the field's old name, then its new one.
        /// </summary>
        internal class FieldRenamedArgs
        {
            public readonly string DataSourceName;
            public readonly string OldName;
            public readonly string NewName;

            public FieldRenamedArgs(string dataSourceName, string oldName, string newName)
            {
                DataSourceName = dataSourceName;
                OldName = oldName;
                NewName = newName;
            }
        }

        /// <summary>
        /// A data source read through two getters, one for an interactive run and one for a
        /// planning run; each gets the object the value is asked for. A missing getter gives null.
        /// </summary>
        internal class DatasourceAdapter<T> : ICacheStore
        {
            private readonly Func<object, T> interactive;
            private readonly Func<object, T> planning;

            public DatasourceAdapter(Func<object, T> interactive, Func<object, T> planning)
            {
                this.interactive = interactive;
                this.planning = planning;
            }

            public object GetInteractive(object key)
            {
                return interactive != null ? (object)interactive(key) : null;
            }

            public object GetPlanning(object key)
            {
                return planning != null ? (object)planning(key) : null;
            }

            public string InteractiveCacheInfo { get; set; }

            public string PlanningCacheInfo { get; set; }

            public Type CacheValueType => typeof(T);
        }
    }
}
