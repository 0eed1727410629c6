// Stand-in for the dashboard controls' events (DevExpress.DashboardWin): an item's control made or refreshed, and the
// designer's dashboard being created, opened, loaded, saved or closed, and the control of a custom item asked for.
using System;
using DevExpress.DashboardCommon;
using DevExpress.XtraCharts;

namespace DevExpress.DashboardWin
{
    /// <summary>
    /// Asks for the control of a custom item (one whose kind is registered by its metadata class): the item's metadata
    /// with its data slots, and its rows. The stand-in's dashboards hold no custom items, so it raises none.
    /// </summary>
    public class CustomDashboardItemControlCreatingEventArgs : EventArgs
    {
        public CustomDashboardItemControlCreatingEventArgs(string dashboardItemName, CustomItemMetadata metadata, System.Collections.IEnumerable rows)
        {
            DashboardItemName = dashboardItemName;
            Metadata = metadata;
            Rows = rows;
        }

        public string DashboardItemName { get; }

        public CustomItemMetadata Metadata { get; }

        public System.Collections.IEnumerable Rows { get; }

        /// <summary>The control the item is shown with; the host sets it.</summary>
        public System.Windows.Forms.Control CustomControl { get; set; }
    }

    public class DashboardItemControlEventArgs : EventArgs
    {
        public DashboardItemControlEventArgs(string dashboardItemName, System.Windows.Forms.Control control)
        {
            DashboardItemName = dashboardItemName;
            ChartControl = control as ChartControl;
            GridControl = control as DevExpress.XtraGrid.GridControl;
            PivotGridControl = control as DevExpress.XtraPivotGrid.PivotGridControl;
        }

        public string DashboardItemName { get; }

        /// <summary>The item's chart, for a chart item; else null.</summary>
        public ChartControl ChartControl { get; }

        /// <summary>The item's grid, for a grid item; else null.</summary>
        public DevExpress.XtraGrid.GridControl GridControl { get; }

        /// <summary>The item's pivot grid, for a pivot item; else null.</summary>
        public DevExpress.XtraPivotGrid.PivotGridControl PivotGridControl { get; }
    }

    public class DashboardCreatingEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class DashboardOpeningEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class DashboardLoadedEventArgs : EventArgs
    {
        public DashboardLoadedEventArgs(Dashboard dashboard)
        {
            Dashboard = dashboard;
        }

        public Dashboard Dashboard { get; }
    }

    public class DashboardClosingEventArgs : EventArgs
    {
        public DashboardClosingEventArgs(Dashboard dashboard, bool isDashboardModified)
        {
            Dashboard = dashboard;
            IsDashboardModified = isDashboardModified;
        }

        public Dashboard Dashboard { get; }

        public bool IsDashboardModified { get; set; }
    }

    public class DashboardSavingEventArgs : EventArgs
    {
        public DashboardSavingEventArgs(Dashboard dashboard)
        {
            Dashboard = dashboard;
        }

        public Dashboard Dashboard { get; }

        public bool Saved { get; set; }

        public bool Handled { get; set; }
    }
}
