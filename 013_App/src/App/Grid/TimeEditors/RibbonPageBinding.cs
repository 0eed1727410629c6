/*
 * Shows or hides a DevExpress ribbon page for a command, writing trace lines when TraceControl is
 * enabled.
 */
using System.Diagnostics;
using DevExpress.XtraBars.Ribbon;
using App.Dashboards;
using Commands;

namespace App.Grid.TimeEditors
{
    class RibbonPageBinding : ControlAdapter
    {
        public override void Visible(object instance, bool value)
        {
            RibbonPage page = instance as RibbonPage;
            // Calls that match the current visibility write no trace at all.
            if (page.Visible != value)
            {
                if (TraceControl.GetTraceEnabled())
                {
                    Trace.WriteLine($"RIBBON: Potentially updating '{page.Text}' Visible to {value}");
                }
                // Hiding always applies, but showing applies only while the page's category is
                // visible; otherwise the page stays hidden and only the outer trace lines are
                // written.
                if (!value || page.Category.Visible)
                {
                    if (TraceControl.GetTraceEnabled())
                    {
                        Trace.WriteLine($"RIBBON: Updating '{page.Text}' Visible to {value}");
                    }
                    page.Visible = value;
                    if (TraceControl.GetTraceEnabled())
                    {
                        Trace.WriteLine($"RIBBON: Updated '{page.Text}' Visible to {value}");
                    }
                }
                if (TraceControl.GetTraceEnabled())
                {
                    Trace.WriteLine($"RIBBON: Potentially updated '{page.Text}' Visible to {value}");
                }
            }
        }
    }
}
