// Stand-in for the dashboard controls' engine (what DashboardViewer and DashboardDesigner share): asks the host for each
// data source's rows, lays the items out one per box, a chart for chart and range filter items (first field as
// argument, second as value, else a count per argument), a pivot grid for pivot items and a grid of the rows for the
// others, and gives each item's data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.XtraCharts;

namespace DevExpress.DashboardWin
{
    internal class DashboardPresenter
    {
        private readonly Control owner;
        private readonly FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly Dictionary<string, Control> itemControls = new Dictionary<string, Control>();
        private readonly Dictionary<string, object> masterFilters = new Dictionary<string, object>();
        private Dashboard dashboard;

        public DashboardPresenter(Control owner)
        {
            this.owner = owner;
            owner.Controls.Add(layout);
        }

        public event EventHandler<DataLoadingEventArgs> DataLoading;

        public event EventHandler<DashboardItemControlEventArgs> ItemControlCreated;

        public event EventHandler<DashboardItemControlEventArgs> ItemControlUpdated;

        public event EventHandler<DashboardItemSelectedEventArgs> ItemSelected;

        public DashboardParameterDescriptorCollection Parameters { get; } = new DashboardParameterDescriptorCollection();

        public Dashboard Dashboard
        {
            get => dashboard;
            set
            {
                dashboard = value;
                Parameters.Clear();
                masterFilters.Clear();
                if (dashboard != null)
                    foreach (DashboardParameter parameter in dashboard.Parameters)
                        Parameters.Add(new DashboardParameterDescriptor(parameter.Name, ParameterValueType.Manual, parameter.Value));
                ReloadData();
            }
        }

        public void Load(Stream stream)
        {
            var loaded = new Dashboard();
            loaded.LoadFromXml(stream);
            Dashboard = loaded;
        }

        /// <summary>Asks for each source's rows again and makes the item controls anew.</summary>
        public void ReloadData()
        {
            layout.Controls.Clear();
            foreach (Control control in itemControls.Values)
                control.Dispose();
            itemControls.Clear();
            if (dashboard == null)
                return;
            foreach (IDashboardDataSource source in dashboard.DataSources.Where(s => !(s is DashboardFederationDataSource)))
            {
                var e = new DataLoadingEventArgs(source.ComponentName);
                DataLoading?.Invoke(owner, e);
                if (e.Data != null && (e.OverwriteDataSourceProperty || source.Data == null))
                    source.Data = e.Data;
            }
            foreach (DashboardItem item in dashboard.Items)
            {
                Control control = CreateItemControl(item);
                itemControls[item.ComponentName] = control;
                var box = new GroupBox { Text = item.Name, Width = 360, Height = 260 };
                control.Dock = DockStyle.Fill;
                box.Controls.Add(control);
                DashboardItem selected = item;
                control.Click += (sender, args) => ItemSelected?.Invoke(owner, new DashboardItemSelectedEventArgs(selected));
                layout.Controls.Add(box);
                ItemControlCreated?.Invoke(owner, new DashboardItemControlEventArgs(item.ComponentName, control));
                ItemControlUpdated?.Invoke(owner, new DashboardItemControlEventArgs(item.ComponentName, control));
            }
        }

        public Control GetUnderlyingControl(string itemName) => itemControls.TryGetValue(itemName, out Control control) ? control : null;

        public bool CanClearMasterFilter(string itemName) => masterFilters.ContainsKey(itemName);

        public void ClearMasterFilter(string itemName)
        {
            if (masterFilters.Remove(itemName))
                ReloadData();
        }

        /// <summary>The item's rows: its first field's values on the "Argument" axis.</summary>
        public MultiDimensionalData GetItemData(string itemName)
        {
            var data = new MultiDimensionalData();
            if (dashboard?.Items.FirstOrDefault(i => i.ComponentName == itemName) is DataDashboardItem item && item.DataMembers.Count > 0)
                data.AddDimension("Argument", item.DataMembers[0], Rows(item).Select(row => Read(row, item.DataMembers[0])));
            return data;
        }

        private Control CreateItemControl(DashboardItem item)
        {
            if (!(item is DataDashboardItem data))
                return new Label { Text = item.Name, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
            List<object> rows = Rows(data).ToList();
            if (item is ChartDashboardItem || item is RangeFilterDashboardItem)
            {
                var chart = new ChartControl();
                var series = new Series(item.Name, item is RangeFilterDashboardItem ? ViewType.Line : ViewType.Bar);
                string argumentMember = data.DataMembers.ElementAtOrDefault(0);
                string valueMember = data.DataMembers.ElementAtOrDefault(1);
                IEnumerable<IGrouping<object, object>> groups = rows.GroupBy(row => argumentMember == null ? (object)item.Name : Read(row, argumentMember) ?? string.Empty);
                foreach (IGrouping<object, object> group in groups)
                {
                    double value = valueMember == null ? group.Count() : group.Sum(row => ToDouble(Read(row, valueMember)));
                    series.Points.Add(new SeriesPoint(group.Key, value));
                }
                chart.Series.Add(series);
                return chart;
            }
            if (item.Kind == "Pivot")
            {
                // The first field makes the rows, the others are the values summed in them.
                var pivot = new DevExpress.XtraPivotGrid.PivotGridControl { DataSource = rows };
                for (int index = 0; index < data.DataMembers.Count; index++)
                    pivot.Fields.Add(new DevExpress.XtraPivotGrid.PivotGridField(data.DataMembers[index], index == 0 ? DevExpress.XtraPivotGrid.PivotArea.RowArea : DevExpress.XtraPivotGrid.PivotArea.DataArea));
                return pivot;
            }
            return new DevExpress.XtraGrid.GridControl { DataSource = rows };
        }

        private static IEnumerable<object> Rows(DataDashboardItem item)
        {
            return item.DataSource?.Data is IEnumerable rows && !(item.DataSource.Data is string) ? rows.Cast<object>() : Enumerable.Empty<object>();
        }

        private static object Read(object row, string member)
        {
            return TypeDescriptor.GetProperties(row).Find(member, false)?.GetValue(row);
        }

        private static double ToDouble(object value)
        {
            try
            {
                return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException)
            {
                return 0;
            }
        }
    }

    internal class DashboardItemSelectedEventArgs : EventArgs
    {
        public DashboardItemSelectedEventArgs(DashboardItem item)
        {
            Item = item;
        }

        public DashboardItem Item { get; }
    }
}
