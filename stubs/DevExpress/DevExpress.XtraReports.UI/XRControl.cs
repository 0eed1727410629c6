// Stand-in for the reporting library's report element (DevExpress.XtraReports.UI.XRControl): a named part of a
// report layout that holds what a layout said about it and the elements placed in it.
using System.Collections.Generic;
using System.ComponentModel;

namespace DevExpress.XtraReports.UI
{
    public class XRControl : Component
    {
        private string controlType;

        public string Name { get; set; }

        public object Tag { get; set; }

        /// <summary>The element's type as a layout names it; its own class name unless a layout named another.</summary>
        internal string ControlType
        {
            get => controlType ?? GetType().Name;
            set => controlType = value;
        }

        /// <summary>Properties read from a layout that the stand-in does not model, kept as their text.</summary>
        internal List<KeyValuePair<string, string>> LayoutProperties { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>The elements placed in this one (labels in a band and the like).</summary>
        internal List<XRControl> Controls { get; } = new List<XRControl>();

        internal void SetLayoutProperty(string name, string value)
        {
            LayoutProperties.RemoveAll(p => p.Key == name);
            LayoutProperties.Add(new KeyValuePair<string, string>(name, value));
        }
    }
}
