// Stand-in for the chart library's data point (DevExpress.XtraCharts.SeriesPoint, SeriesPointCollection): an argument
// (text, number or date) with its values.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;

namespace DevExpress.XtraCharts
{
    public class SeriesPoint
    {
        public SeriesPoint(object argument, params double[] values)
        {
            ArgumentValue = argument;
            Values = values ?? new double[0];
        }

        /// <summary>The argument as shown.</summary>
        public string Argument
        {
            get => Convert.ToString(ArgumentValue, CultureInfo.CurrentCulture);
            set => ArgumentValue = value;
        }

        public double[] Values { get; set; }

        public object Tag { get; set; }

        public Color Color { get; set; } = Color.Empty;

        internal object ArgumentValue { get; private set; }
    }

    public class SeriesPointCollection : Collection<SeriesPoint>
    {
    }
}
