// Stand-in for the report designer's docked panels (DevExpress.XtraReports.UserDesigner: XRDesignRibbonController,
// XRDesignDockManager, DesignDockPanel): the field list panel, which lists the fields of the open report's data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking;

namespace DevExpress.XtraReports.UserDesigner
{
    public enum DesignDockPanelType
    {
        FieldList
    }

    public class DesignDockPanel : DockPanel
    {
        internal DesignDockPanel(DesignDockPanelType panelType)
        {
            PanelType = panelType;
            Text = panelType.ToString();
        }

        internal DesignDockPanelType PanelType { get; }
    }

    public class XRDesignDockManager : DockManager
    {
        private readonly Dictionary<DesignDockPanelType, DesignDockPanel> panels = new Dictionary<DesignDockPanelType, DesignDockPanel>();

        public DesignDockPanel this[DesignDockPanelType panelType] => panels.TryGetValue(panelType, out DesignDockPanel panel) ? panel : null;

        internal void Add(DesignDockPanel panel)
        {
            panels[panel.PanelType] = panel;
        }
    }

    public class XRDesignRibbonController : Component
    {
        public XRDesignDockManager XRDesignDockManager { get; } = new XRDesignDockManager();
    }

    /// <summary>Fills a field list panel with the fields of a report's data: the properties of its rows.</summary>
    internal static class FieldList
    {
        public static void Show(DesignDockPanel panel, object dataSource)
        {
            ListBox list = panel.Controls.OfType<ListBox>().FirstOrDefault();
            if (list == null)
            {
                list = new ListBox { Dock = DockStyle.Fill };
                panel.Controls.Add(list);
            }
            list.Items.Clear();
            object row = dataSource is IEnumerable rows && !(dataSource is string) ? rows.Cast<object>().FirstOrDefault() : dataSource;
            if (row == null)
                return;
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(row))
                list.Items.Add(property.Name);
        }
    }
}
