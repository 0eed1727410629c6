// Stand-in for the reporting library's report parameter (DevExpress.XtraReports.Parameters.Parameter).
using System;
using System.ComponentModel;

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter : Component, DevExpress.Data.IFilterParameter
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public Type Type { get; set; } = typeof(string);

        public object Value { get; set; }

        public bool Visible { get; set; } = true;
    }
}
