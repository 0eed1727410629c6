// Stand-in for the chart library's series (DevExpress.XtraCharts.SeriesBase, Series, SeriesCollection): named points
// drawn with a view; the data members say which fields of a bound data source give argument, values and colour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DevExpress.Charts.Native;
using DevExpress.Utils;
using DevExpress.XtraCharts.Native;

namespace DevExpress.XtraCharts
{
    public class ValueDataMemberCollection : Collection<string>
    {
        /// <summary>Sets the value fields in order (first value, second value, ...).</summary>
        public void AddRange(string[] members)
        {
            Clear();
            foreach (string member in members)
                Add(member);
        }
    }

    public class SeriesBase : ISupportInitialize
    {
        private SeriesViewBase view;
        private Chart owner;

        public SeriesBase()
        {
            ChangeView(ViewType.Bar);
        }

        public SeriesViewBase View
        {
            get => view;
            set
            {
                view = value;
                view.Owner = owner;
                if (Label == null || Label.GetType() != view.CreateLabel().GetType())
                    Label = view.CreateLabel();
            }
        }

        public SeriesLabelBase Label { get; set; }

        /// <summary>The value fields as one text, separated by ';' or spaces.</summary>
        public string ValueDataMembersSerializable
        {
            get => string.Join(";", ValueDataMembers);
            set => ValueDataMembers.AddRange((value ?? string.Empty).Split(new[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>The series field of a template, as the chart's SeriesDataMember.</summary>
        public string SeriesDataMember { get; set; } = string.Empty;

        public string CrosshairLabelPattern { get; set; } = string.Empty;

        public DefaultBoolean CrosshairEnabled { get; set; } = DefaultBoolean.Default;

        public DefaultBoolean ToolTipEnabled { get; set; } = DefaultBoolean.Default;

        public string ToolTipPointPattern { get; set; } = string.Empty;

        public DefaultBoolean LabelsVisibility { get; set; } = DefaultBoolean.Default;

        public bool ShowInLegend { get; set; } = true;

        public ScaleType ArgumentScaleType { get; set; } = ScaleType.Auto;

        public ScaleType ValueScaleType { get; set; } = ScaleType.Numerical;

        public string ArgumentDataMember { get; set; } = string.Empty;

        public ValueDataMemberCollection ValueDataMembers { get; } = new ValueDataMemberCollection();

        public string ColorDataMember { get; set; } = string.Empty;

        public QualitativeSummaryOptions QualitativeSummaryOptions { get; } = new QualitativeSummaryOptions();

        public NumericSummaryOptions NumericSummaryOptions { get; } = new NumericSummaryOptions();

        public DateTimeSummaryOptions DateTimeSummaryOptions { get; } = new DateTimeSummaryOptions();

        internal Chart Owner
        {
            get => owner;
            set
            {
                owner = value;
                view.Owner = value;
            }
        }

        /// <summary>Gives the series a new view of that kind and the label that goes with it.</summary>
        public void ChangeView(ViewType viewType)
        {
            view = SeriesViewFactory.CreateView(viewType);
            view.Owner = owner;
            Label = view.CreateLabel();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        internal void CopyTo(SeriesBase target)
        {
            target.ChangeView(view.ViewType);
            target.view.Color = view.Color;
            target.Label.TextPattern = Label.TextPattern;
            if (Label is PieSeriesLabel pie && target.Label is PieSeriesLabel targetPie)
                targetPie.Position = pie.Position;
            target.LabelsVisibility = LabelsVisibility;
            target.ShowInLegend = ShowInLegend;
            target.ArgumentScaleType = ArgumentScaleType;
            target.ValueScaleType = ValueScaleType;
            target.ArgumentDataMember = ArgumentDataMember;
            target.ValueDataMembers.AddRange(new System.Collections.Generic.List<string>(ValueDataMembers).ToArray());
            target.ColorDataMember = ColorDataMember;
        }
    }

    public class Series : SeriesBase, ISeries, IDisposable
    {
        public Series()
        {
        }

        public Series(string name, ViewType viewType)
        {
            Name = name;
            ChangeView(viewType);
        }

        public string Name { get; set; } = string.Empty;

        public SeriesPointCollection Points { get; } = new SeriesPointCollection();

        /// <summary>The series' own data source; none: the chart's.</summary>
        public object DataSource { get; set; }

        public int SeriesID { get; set; }

        /// <summary>Made from the chart's data source rather than added by a caller.</summary>
        internal bool IsBound { get; set; }

        Scale ISeries.ArgumentScaleType => ToScale(ArgumentScaleType, Points.Select(p => p.ArgumentValue).FirstOrDefault());

        Scale ISeries.ValueScaleType => ToScale(ValueScaleType, 0.0);

        /// <summary>The chart core's scale of a scale type; Auto takes the scale of the first value.</summary>
        private static Scale ToScale(ScaleType scaleType, object sample)
        {
            switch (scaleType)
            {
                case ScaleType.Qualitative: return Scale.Qualitative;
                case ScaleType.DateTime: return Scale.DateTime;
                case ScaleType.Numerical: return Scale.Numerical;
                default: return sample is DateTime ? Scale.DateTime : sample is string ? Scale.Qualitative : Scale.Numerical;
            }
        }

        public void Dispose()
        {
            Points.Clear();
            Owner = null;
        }
    }

    /// <summary>The chart's series; enumerated as the chart core's series.</summary>
    public class SeriesCollection : IEnumerable<ISeries>
    {
        private readonly Chart owner;

        internal SeriesCollection(Chart owner)
        {
            this.owner = owner;
        }

        internal List<Series> Items { get; } = new List<Series>();

        public int Count => Items.Count;

        public Series this[int index] => Items[index];

        public void Add(Series item)
        {
            item.Owner = owner;
            Items.Add(item);
        }

        public void AddRange(Series[] items)
        {
            foreach (Series item in items)
                Add(item);
        }

        public bool Remove(Series item) => Items.Remove(item);

        public bool Contains(Series item) => Items.Contains(item);

        public void Clear() => Items.Clear();

        public void CopyTo(Series[] array, int index) => Items.CopyTo(array, index);

        public IEnumerator<ISeries> GetEnumerator() => Items.Cast<ISeries>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
