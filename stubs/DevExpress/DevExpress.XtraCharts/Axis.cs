// Stand-in for the chart library's axes (DevExpress.XtraCharts.Axis, AxisX, AxisY, Range, AxisLabel,
// DateTimeScaleOptions): a range that is fixed or follows the data, a title, label text patterns and date steps.
using System;

namespace DevExpress.XtraCharts
{
    public class Range
    {
        private object minValue;
        private object maxValue;

        public bool Auto { get; set; } = true;

        public bool AutoSideMargins { get; set; } = true;

        public double StartSideMargin { get; set; }

        public double EndSideMargin { get; set; }

        public object MinValue
        {
            get => minValue;
            set => minValue = value;
        }

        public object MaxValue
        {
            get => maxValue;
            set => maxValue = value;
        }

        /// <summary>The minimum as a number (a date as its OLE automation value).</summary>
        public double MinValueInternal => ToNumber(minValue);

        public double MaxValueInternal => ToNumber(maxValue);

        public void SetMinMaxValues(object min, object max)
        {
            minValue = min;
            maxValue = max;
        }

        /// <summary>Sets the range from the data when it follows the data.</summary>
        internal void Fit(object min, object max)
        {
            if (!Auto || min == null || max == null)
                return;
            minValue = min;
            maxValue = max;
        }

        internal static double ToNumber(object value)
        {
            switch (value)
            {
                case null: return 0;
                case DateTime time: return time.ToOADate();
                case IConvertible convertible: return convertible.ToDouble(System.Globalization.CultureInfo.InvariantCulture);
                default: return 0;
            }
        }
    }

    public class AxisLabel
    {
        /// <summary>A pattern such as "{A:t}" (the argument) or "{V:0.0}" (the value).</summary>
        public string TextPattern { get; set; } = string.Empty;
    }

    public class DateTimeScaleOptions
    {
        public DateTimeMeasureUnit MeasureUnit { get; set; } = DateTimeMeasureUnit.Day;

        public DateTimeGridAlignment GridAlignment { get; set; } = DateTimeGridAlignment.Day;
    }

    public class IntervalOptions
    {
        /// <summary>How many intervals the arguments are cut into (DivisionMode Count).</summary>
        public int Count { get; set; } = 10;

        public IntervalDivisionMode DivisionMode { get; set; } = IntervalDivisionMode.Auto;

        public GridLayoutMode GridLayoutMode { get; set; } = GridLayoutMode.Auto;

        /// <summary>An interval's label: {OB}/{CB} its brackets, {A1}/{A2} its ends (with a format after ':').</summary>
        public string Pattern { get; set; } = "{OB}{A1}, {A2}{CB}";
    }

    public class NumericScaleOptions
    {
        public ScaleMode ScaleMode { get; set; } = ScaleMode.Automatic;

        public AggregateFunction AggregateFunction { get; set; } = AggregateFunction.Average;

        public IntervalOptions IntervalOptions { get; } = new IntervalOptions();

        public bool AutoGrid { get; set; } = true;
    }

    public class GridLines
    {
        public bool Visible { get; set; }
    }

    public class Tickmarks
    {
        public bool Visible { get; set; } = true;

        public bool MinorVisible { get; set; } = true;

        public int Length { get; set; } = 5;

        public int Thickness { get; set; } = 1;

        public int MinorLength { get; set; } = 2;

        public int MinorThickness { get; set; } = 1;

        /// <summary>Ticks drawn across the axis line rather than outside it.</summary>
        public bool CrossAxis { get; set; }
    }

    public class Axis
    {
        public Range WholeRange { get; } = new Range();

        /// <summary>The part of the whole range in view.</summary>
        public Range VisualRange { get; } = new Range();

        public string Name { get; set; } = string.Empty;

        public int MinorCount { get; set; } = 2;

        /// <summary>A value of the axis's scale from its number (a date axis reads the number as an OLE automation date).</summary>
        public object GetScaleValueFromInternal(double value)
        {
            return DateTimeAxis ? DateTime.FromOADate(value) : (object)value;
        }

        /// <summary>The number a scale value stands at on the axis.</summary>
        public double GetScaleInternalValue(object value)
        {
            return value is string text
                ? double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number) ? number : 0
                : Range.ToNumber(value);
        }

        private bool DateTimeAxis => WholeRange.MinValue is DateTime || WholeRange.MaxValue is DateTime;

        public NumericScaleOptions NumericScaleOptions { get; } = new NumericScaleOptions();

        public GridLines GridLines { get; } = new GridLines();

        public Tickmarks Tickmarks { get; } = new Tickmarks();

        /// <summary>The panes the axis shows in, as text ("-1": the default pane).</summary>
        public string VisibleInPanesSerializable { get; set; } = "-1";

        public AxisTitle Title { get; } = new AxisTitle();

        public AxisLabel Label { get; } = new AxisLabel();

        public DateTimeScaleOptions DateTimeScaleOptions { get; } = new DateTimeScaleOptions();
    }

    public class AxisX : Axis
    {
    }

    public class AxisY : Axis
    {
    }

    public class SecondaryAxisY : AxisY
    {
    }

    public class SecondaryAxisYCollection : System.Collections.ObjectModel.Collection<SecondaryAxisY>
    {
        /// <summary>The axis of that name, or null.</summary>
        public SecondaryAxisY GetAxisByName(string name)
        {
            foreach (SecondaryAxisY axis in this)
                if (axis.Name == name)
                    return axis;
            return null;
        }
    }
}
