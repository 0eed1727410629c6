// Stand-in for the dashboard library's data sources (DevExpress.DashboardCommon): an object data source (data the
// host supplies), an extract data source (an object source's rows saved to a file), a federated source (joins of
// other sources), and the dashboard's list of them.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using DevExpress.DataAccess.DataFederation;

namespace DevExpress.DashboardCommon
{
    public interface IDashboardDataSource
    {
        string ComponentName { get; set; }

        string Name { get; set; }

        /// <summary>The rows the source gives.</summary>
        object Data { get; set; }

        /// <summary>A criteria string that limits the rows.</summary>
        string Filter { get; set; }
    }

    public abstract class DashboardDataSourceBase : IDashboardDataSource
    {
        public string ComponentName { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public virtual object Data { get; set; }

        public string Filter { get; set; } = string.Empty;
    }

    public class DashboardObjectDataSource : DashboardDataSourceBase
    {
        public DashboardObjectDataSource()
        {
        }

        public DashboardObjectDataSource(string name, object data)
        {
            ComponentName = name;
            Name = name;
            Data = data;
        }

        /// <summary>The type name the layout records for the data.</summary>
        internal string DataSourceType { get; set; } = typeof(object).AssemblyQualifiedName;
    }

    public class DashboardExtractDataSource : DashboardDataSourceBase
    {
        /// <summary>The file the extract is kept in.</summary>
        public string FileName { get; set; } = string.Empty;

        /// <summary>The source the extract is taken from.</summary>
        public DashboardObjectDataSource ExtractSource { get; set; } = new DashboardObjectDataSource();

        public override object Data
        {
            get => ExtractSource.Data ?? base.Data;
            set => base.Data = value;
        }

        /// <summary>Writes the source's rows to the extract file, one line per row, fields separated by tabs, a header
        /// line of field names first.</summary>
        public void UpdateExtractFile()
        {
            if (string.IsNullOrEmpty(FileName))
                throw new InvalidOperationException($"The extract data source '{Name}' has no file.");
            using (var writer = new StreamWriter(FileName))
            {
                if (!(ExtractSource.Data is IEnumerable rows) || ExtractSource.Data is string)
                    return;
                PropertyDescriptorCollection properties = null;
                foreach (object row in rows)
                {
                    if (properties == null)
                    {
                        properties = TypeDescriptor.GetProperties(row);
                        writer.WriteLine(string.Join("\t", properties.Cast<PropertyDescriptor>().Select(p => p.Name)));
                    }
                    writer.WriteLine(string.Join("\t", properties.Cast<PropertyDescriptor>().Select(p => Convert.ToString(p.GetValue(row), CultureInfo.InvariantCulture))));
                }
            }
        }
    }

    public class DashboardFederationDataSource : DashboardDataSourceBase
    {
        public Collection<Source> Sources { get; } = new Collection<Source>();

        public Collection<QueryNode> Queries { get; } = new Collection<QueryNode>();
    }

    public class DataSourceCollection : Collection<IDashboardDataSource>
    {
        private int updates;
        private bool changedInUpdate;

        /// <summary>Raised after a change, once per BeginUpdate/EndUpdate.</summary>
        internal event EventHandler CollectionChanged;

        public void BeginUpdate()
        {
            updates++;
        }

        public void EndUpdate()
        {
            if (updates > 0 && --updates == 0 && changedInUpdate)
            {
                changedInUpdate = false;
                CollectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void InsertItem(int index, IDashboardDataSource item)
        {
            base.InsertItem(index, item);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed();
        }

        protected override void SetItem(int index, IDashboardDataSource item)
        {
            base.SetItem(index, item);
            Changed();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed();
        }

        private void Changed()
        {
            if (updates > 0)
                changedInUpdate = true;
            else
                CollectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
