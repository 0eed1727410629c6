// Stand-in for the chart library's data binding (DevExpress.XtraCharts.Native data container): a data source whose
// items are split into series by the series field, each made from the template, with arguments, values and colours
// read from the template's fields and points sharing an argument aggregated by the summary function.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using DevExpress.XtraCharts;

namespace DevExpress.XtraCharts.Native
{
    public class ChartDataContainer
    {
        private readonly Chart owner;

        internal ChartDataContainer(Chart owner)
        {
            this.owner = owner;
            SeriesTemplate.Owner = owner;
        }

        public object DataSource { get; set; }

        /// <summary>The field whose value names the series an item belongs to; empty: one series.</summary>
        public string SeriesDataMember { get; set; } = string.Empty;

        public SeriesBase SeriesTemplate { get; } = new SeriesBase();

        /// <summary>The series made from the data source.</summary>
        public IEnumerable<Series> Series => owner.Series.Items.Where(s => s.IsBound);

        /// <summary>Fills each series that reads a data source (its own, or the chart's) and makes the series of
        /// the template when a series field is set; false when there was nothing to bind.</summary>
        internal bool Bind()
        {
            bool bound = false;
            foreach (Series old in owner.Series.Items.Where(s => s.IsBound).ToList())
                owner.Series.Remove(old);
            foreach (Series series in owner.Series.Items.ToList())
            {
                bool members = !string.IsNullOrEmpty(series.ArgumentDataMember) || series.ValueDataMembers.Count > 0;
                if (!(series.DataSource is IEnumerable own) || series.DataSource is string)
                    own = members ? Items(DataSource) : null;
                if (own == null)
                    continue;
                series.Points.Clear();
                foreach (SeriesPoint point in Aggregate(series, own.Cast<object>().Select(item => MakePoint(series, item))))
                    series.Points.Add(point);
                bound = true;
            }

            string seriesMember = !string.IsNullOrEmpty(SeriesDataMember) ? SeriesDataMember : SeriesTemplate.SeriesDataMember;
            IEnumerable items = Items(DataSource);
            if (items == null || string.IsNullOrEmpty(seriesMember))
                return bound;

            var made = new Dictionary<string, List<object>>();
            var order = new List<string>();
            foreach (object item in items)
            {
                string name = Convert.ToString(Read(item, seriesMember), CultureInfo.CurrentCulture) ?? string.Empty;
                if (!made.TryGetValue(name, out List<object> list))
                {
                    made[name] = list = new List<object>();
                    order.Add(name);
                }
                list.Add(item);
            }
            foreach (string name in order)
            {
                var series = new Series { Name = name, IsBound = true };
                SeriesTemplate.CopyTo(series);
                foreach (SeriesPoint point in Aggregate(SeriesTemplate, made[name].Select(item => MakePoint(SeriesTemplate, item))))
                    series.Points.Add(point);
                owner.Series.Add(series);
            }
            return true;
        }

        private static IEnumerable Items(object source) => source is IEnumerable items && !(source is string) ? items : null;

        private static SeriesPoint MakePoint(SeriesBase template, object item)
        {
            // An item with no fields named is its own argument, counted once.
            if (string.IsNullOrEmpty(template.ArgumentDataMember) && template.ValueDataMembers.Count == 0)
                return new SeriesPoint(item, 1.0) { Tag = item };
            object argument = string.IsNullOrEmpty(template.ArgumentDataMember) ? null : Read(item, template.ArgumentDataMember);
            switch (template.ArgumentScaleType)
            {
                case ScaleType.Qualitative:
                    argument = Convert.ToString(argument, CultureInfo.CurrentCulture);
                    break;
                case ScaleType.Numerical:
                    argument = argument == null ? 0.0 : Convert.ToDouble(argument, CultureInfo.InvariantCulture);
                    break;
                case ScaleType.DateTime:
                    argument = argument == null ? DateTime.MinValue : Convert.ToDateTime(argument, CultureInfo.InvariantCulture);
                    break;
            }
            double[] values = template.ValueDataMembers
                .Select(member => Read(item, member))
                .Select(value => value == null ? 0.0 : Convert.ToDouble(value, CultureInfo.InvariantCulture))
                .ToArray();
            var point = new SeriesPoint(argument, values) { Tag = item };
            if (!string.IsNullOrEmpty(template.ColorDataMember))
            {
                object color = Read(item, template.ColorDataMember);
                if (color is int argb)
                    point.Color = Color.FromArgb(argb);
                else if (color is Color value)
                    point.Color = value;
            }
            return point;
        }

        private static IEnumerable<SeriesPoint> Aggregate(SeriesBase template, IEnumerable<SeriesPoint> points)
        {
            SummaryOptionsBase options;
            switch (template.ArgumentScaleType)
            {
                case ScaleType.DateTime: options = template.DateTimeSummaryOptions; break;
                case ScaleType.Numerical: options = template.NumericSummaryOptions; break;
                default: options = template.QualitativeSummaryOptions; break;
            }
            string function = options.SummaryFunction ?? string.Empty;
            int open = function.IndexOf('(');
            if (open <= 0)
                return points;
            string name = function.Substring(0, open).Trim().ToUpperInvariant();
            DateTimeMeasureUnit unit = template.DateTimeSummaryOptions.UseAxisMeasureUnit && template.View is XYDiagramSeriesViewBase xy
                ? xy.AxisX.DateTimeScaleOptions.MeasureUnit
                : template.DateTimeSummaryOptions.MeasureUnit;

            return points
                .GroupBy(p => p.ArgumentValue is DateTime time ? Truncate(time, unit) : p.ArgumentValue)
                .Select(group =>
                {
                    double[] first = group.Select(p => p.Values.Length > 0 ? p.Values[0] : 0).ToArray();
                    double value;
                    switch (name)
                    {
                        case "SUM": value = first.Sum(); break;
                        case "AVERAGE": value = first.Average(); break;
                        case "MIN": value = first.Min(); break;
                        case "MAX": value = first.Max(); break;
                        case "COUNT": value = first.Length; break;
                        default: throw new InvalidOperationException($"Unknown summary function '{function}'.");
                    }
                    return new SeriesPoint(group.Key, value) { Tag = group.Select(p => p.Tag).ToList(), Color = group.First().Color };
                })
                .ToList();
        }

        private static DateTime Truncate(DateTime time, DateTimeMeasureUnit unit)
        {
            switch (unit)
            {
                case DateTimeMeasureUnit.Millisecond: return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerMillisecond, time.Kind);
                case DateTimeMeasureUnit.Second: return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
                case DateTimeMeasureUnit.Minute: return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerMinute, time.Kind);
                case DateTimeMeasureUnit.Hour: return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerHour, time.Kind);
                case DateTimeMeasureUnit.Day: return time.Date;
                case DateTimeMeasureUnit.Week: return time.Date.AddDays(-(int)time.DayOfWeek);
                case DateTimeMeasureUnit.Month: return new DateTime(time.Year, time.Month, 1, 0, 0, 0, time.Kind);
                case DateTimeMeasureUnit.Quarter: return new DateTime(time.Year, (time.Month - 1) / 3 * 3 + 1, 1, 0, 0, 0, time.Kind);
                default: return new DateTime(time.Year, 1, 1, 0, 0, 0, time.Kind);
            }
        }

        private static object Read(object item, string member)
        {
            if (item == null || string.IsNullOrEmpty(member))
                return null;
            PropertyDescriptor property = TypeDescriptor.GetProperties(item).Find(member, false);
            return property?.GetValue(item);
        }
    }
}
