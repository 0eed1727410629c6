// Stand-in for the dashboard library's items and parameters (DevExpress.DashboardCommon): the parts a dashboard
// shows (charts with their panes, range filters, grids and the like, each bound to a data source) and its parameters.
using System;
using System.Collections.ObjectModel;

namespace DevExpress.DashboardCommon
{
    public class DashboardItem
    {
        public string ComponentName { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        /// <summary>The item's kind as the layout names it (Chart, Grid, Pie, ...).</summary>
        internal string Kind { get; set; }
    }

    public class DataDashboardItem : DashboardItem
    {
        public IDashboardDataSource DataSource { get; set; }

        /// <summary>A criteria string that limits the item's rows.</summary>
        public string FilterString { get; set; } = string.Empty;

        /// <summary>The fields the item shows, in order (arguments first, then values).</summary>
        internal Collection<string> DataMembers { get; } = new Collection<string>();
    }

    public class ChartPane
    {
        public string Name { get; set; } = string.Empty;
    }

    public class ChartDashboardItem : DataDashboardItem
    {
        public Collection<ChartPane> Panes { get; } = new Collection<ChartPane>();
    }

    public class RangeFilterDashboardItem : DataDashboardItem
    {
    }

    public class DashboardItemCollection : Collection<DashboardItem>
    {
    }

    public class DashboardParameter
    {
        public string Name { get; set; } = string.Empty;

        public Type Type { get; set; } = typeof(string);

        public object Value { get; set; }
    }

    public class DashboardParameterCollection : Collection<DashboardParameter>
    {
    }

    public enum ParameterValueType
    {
        Manual,
        Dynamic
    }

    /// <summary>A parameter as a viewer offers it: its kind and the value selected now.</summary>
    public class DashboardParameterDescriptor
    {
        public DashboardParameterDescriptor(string name, ParameterValueType type, object selectedValue)
        {
            Name = name;
            Type = type;
            SelectedValue = selectedValue;
        }

        public string Name { get; }

        public ParameterValueType Type { get; }

        public object SelectedValue { get; set; }
    }

    public class DashboardParameterDescriptorCollection : Collection<DashboardParameterDescriptor>
    {
    }

    /// <summary>What a dashboard's state is when it is exported (its parameter values).</summary>
    public class DashboardState
    {
    }

    public class DashboardDataSourceModel
    {
    }
}
