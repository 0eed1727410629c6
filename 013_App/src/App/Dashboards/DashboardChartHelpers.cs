/*
 * Adjusts DevExpress dashboard data sources and chart controls. It rewrites table-qualified field
 * references in federation join conditions into a double-bracketed form. It copies a dashboard
 * chart item's X and Y axis settings onto a rendered XY chart. It also collects the chart data's
 * argument values in axis order, matching how ApplyAxisSettings finds qualitative visual-range
 * bounds by position with IndexOf. The only shared state is one compiled regex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DataAccess.DataFederation;
using DevExpress.XtraCharts;
using Dorvetec.Containers;
using DevExpress.Charts.Native;

namespace App.Dashboards
{
    static class DashboardChartHelpers
    {
        /// <summary>
        /// Matches a bracketed reference that starts with "Table.": group 1 is the first word after
        /// it and group 2 the rest up to the closing bracket. The five-second timeout makes Replace
        /// throw RegexMatchTimeoutException instead of running without limit.
        /// </summary>
        private static readonly Regex aFB = new Regex(@"\[Table\.(\w+)\.((?:\w+.)*(?:\w+))+\]", RegexOptions.Compiled, TimeSpan.FromSeconds(5));

        /// <summary>
        /// Changes conditions in place, touching only join elements of select queries inside
        /// federation data sources; other sources and query kinds are skipped.
        /// </summary>
        public static void RewriteJoinConditions(DevExpress.DashboardCommon.DataSourceCollection aa)
        {
            foreach (IDashboardDataSource am in aa)
            {
                DashboardFederationDataSource ac = am as DashboardFederationDataSource;
                if (ac != null)
                {
                    foreach (QueryNode al in ac.Queries)
                    {
                        SelectNode ae = al as SelectNode;
                        if (ae != null)
                        {
                            foreach (JoinElement ag in ae.SubNodes)
                            {
                                // Example: "[Table.Orders.Id]" gives group 1 "Orders" and group 2
                                // "Id", and becomes "[[Table.Orders\]].[[Id\]]"; text outside
                                // matches is kept as is.
                                ag.Condition = aFB.Replace(ag.Condition, (Match m) => string.Format("[[Table.{0}\\]].[[{1}\\]]", m.Groups[1].Value, m.Groups[2].Value));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies axis settings from the dashboard item onto the chart. The list holds argument
        /// values whose positions stand for qualitative X bounds.
        /// </summary>
        public static void ApplyAxisSettings(DashboardChartItem aa, ChartControl ab, List<object> ac)
        {
            XYDiagram ad = ab.Diagram as XYDiagram;
            // Charts without an XY diagram, or a null item, are left unchanged.
            if (ad == null || aa == null)
            {
                return;
            }
            ad.AxisX.WholeRange.Auto = aa.XAxis.WholeRangeAuto;
            if (!aa.XAxis.WholeRangeAuto)
            {
                // Bounds are copied only when automatic range is off, and a null bound keeps the
                // axis's current value.
                if (aa.XAxis.MinWholeRange != null)
                {
                    ad.AxisX.WholeRange.MinValue = aa.XAxis.MinWholeRange;
                }
                if (aa.XAxis.MaxWholeRange != null)
                {
                    ad.AxisX.WholeRange.MaxValue = aa.XAxis.MaxWholeRange;
                }
            }
            // The first series' scale types decide how every bound is converted. With no series,
            // both axes fall through to the numeric branch.
            ISeries ae = ab.Series.FirstOrDefault();
            ad.AxisX.VisualRange.Auto = aa.XAxis.VisualRangeAuto;
            if (!aa.XAxis.VisualRangeAuto)
            {
                if (ae != null && ae.ArgumentScaleType == Scale.Qualitative)
                {
                    // On a qualitative scale, bounds are positions in the argument list; a value
                    // not in it yields -1 from IndexOf.
                    int ag = ac.IndexOf(aa.XAxis.MinVisualRange);
                    int ah = ac.IndexOf(aa.XAxis.MaxVisualRange);
                    ad.AxisX.VisualRange.SetMinMaxValues(ag, ah);
                }
                else if (ae != null && ae.ArgumentScaleType == Scale.DateTime)
                {
                    ad.AxisX.VisualRange.MinValue = aa.XAxis.MinVisualRange;
                    ad.AxisX.VisualRange.MaxValue = aa.XAxis.MaxVisualRange;
                }
                else
                {
                    ad.AxisX.VisualRange.MinValue = ad.AxisX.GetScaleValueFromInternal(Convert.ToDouble(aa.XAxis.MinVisualRange));
                    ad.AxisX.VisualRange.MaxValue = ad.AxisX.GetScaleValueFromInternal(Convert.ToDouble(aa.XAxis.MaxVisualRange));
                }
            }
            ad.AxisX.Tickmarks.MinorVisible = aa.XAxis.MinorTicks;
            if (aa.XAxis.MinorTicks)
            {
                ad.AxisX.Tickmarks.MinorLength = aa.XAxis.MinorLength;
                ad.AxisX.Tickmarks.MinorThickness = aa.XAxis.MinorThickness;
                ad.AxisX.MinorCount = aa.XAxis.Minorcount;
            }
            ad.AxisX.Tickmarks.Visible = aa.XAxis.MajorTicks;
            if (aa.XAxis.MajorTicks)
            {
                ad.AxisX.Tickmarks.Length = aa.XAxis.MajorLength;
                ad.AxisX.Tickmarks.Thickness = aa.XAxis.MajorThickness;
            }
            ad.AxisX.Tickmarks.CrossAxis = aa.XAxis.CrossAxis;
            ad.AxisX.Tickmarks.CrossAxis = aa.XAxis.CrossAxis;
            // Y settings reach only the secondary axis named by YAxis.PaneName. If none has that
            // name, nothing on the Y side changes, and the primary Y axis is never touched here.
            SecondaryAxisY af = ad.SecondaryAxesY.GetAxisByName(aa.YAxis.PaneName);
            if (af != null)
            {
                af.WholeRange.Auto = aa.YAxis.WholeRangeAuto;
                if (!aa.YAxis.WholeRangeAuto)
                {
                    if (ae != null && ae.ValueScaleType == Scale.Qualitative)
                    {
                        // Qualitative Y bounds are read as strings and mapped to the axis's
                        // internal values.
                        af.WholeRange.MinValue = af.GetScaleInternalValue(Convert.ToString(aa.YAxis.MinWholeRange));
                        af.WholeRange.MaxValue = af.GetScaleInternalValue(Convert.ToString(aa.YAxis.MaxWholeRange));
                    }
                    else if (ae != null && ae.ValueScaleType == Scale.DateTime)
                    {
                        // Convert.ToDateTime turns a null bound into DateTime.MinValue.
                        af.WholeRange.MinValue = Convert.ToDateTime(aa.YAxis.MinWholeRange);
                        af.WholeRange.MaxValue = Convert.ToDateTime(aa.YAxis.MaxWholeRange);
                    }
                    else
                    {
                        af.WholeRange.MinValue = af.GetScaleValueFromInternal((Convert.ToDouble(aa.YAxis.MinWholeRange)));
                        af.WholeRange.MaxValue = af.GetScaleValueFromInternal((Convert.ToDouble(aa.YAxis.MaxWholeRange)));
                    }
                }
                af.VisualRange.Auto = aa.YAxis.VisualRangeAuto;
                if (!aa.YAxis.VisualRangeAuto)
                {
                    if (ae != null && ae.ValueScaleType == Scale.Qualitative)
                    {
                        af.VisualRange.MinValue = af.GetScaleInternalValue(Convert.ToString(aa.YAxis.MinVisualRange));
                        af.VisualRange.MaxValue = af.GetScaleInternalValue(Convert.ToString(aa.YAxis.MaxVisualRange));
                    }
                    else if (ae != null && ae.ValueScaleType == Scale.DateTime)
                    {
                        af.VisualRange.MinValue = Convert.ToDateTime(aa.YAxis.MinVisualRange);
                        af.VisualRange.MaxValue = Convert.ToDateTime(aa.YAxis.MaxVisualRange);
                    }
                    else
                    {
                        af.VisualRange.MinValue = af.GetScaleValueFromInternal((Convert.ToDouble(aa.YAxis.MinVisualRange)));
                        af.VisualRange.MaxValue = af.GetScaleValueFromInternal((Convert.ToDouble(aa.YAxis.MaxVisualRange)));
                    }
                }
                // Tickmark lengths, thicknesses and minor count are copied only when the matching
                // ticks are visible, the same as on the X axis.
                af.Tickmarks.MinorVisible = aa.YAxis.MinorTicks;
                if (aa.YAxis.MinorTicks)
                {
                    af.Tickmarks.MinorLength = aa.YAxis.MinorLength;
                    af.Tickmarks.MinorThickness = aa.YAxis.MinorThickness;
                    af.MinorCount = aa.YAxis.Minorcount;
                }
                af.Tickmarks.Visible = aa.YAxis.MajorTicks;
                if (aa.YAxis.MajorTicks)
                {
                    af.Tickmarks.Length = aa.YAxis.MajorLength;
                    af.Tickmarks.Thickness = aa.YAxis.MajorThickness;
                }
                af.Tickmarks.CrossAxis = aa.YAxis.CrossAxis;
            }
        }

        /// <summary>
        /// Returns null unless the chart has an XY diagram and its first series uses a qualitative
        /// argument scale. Returns an empty list when there is no "Argument" dimension.
        /// </summary>
        public static List<object> GetArgumentAxisValues(MultiDimensionalData aa, ChartControl ab)
        {
            if (ab != null && ab.Diagram is DevExpress.XtraCharts.XYDiagram)
            {
                DimensionDescriptorCollection ac = aa.GetDimensions("Argument");
                // With no series, the null-conditional gives a null scale, which fails the
                // qualitative check below.
                Scale? scale = ab.Series.FirstOrDefault()?.ArgumentScaleType;
                if (scale == DevExpress.Charts.Native.Scale.Qualitative)
                {
                    DimensionDescriptor dimensionDescriptor = ac.FirstOrDefault<DimensionDescriptor>();
                    // Only the first argument dimension is used; values keep the order of its axis
                    // points, so their positions line up with the indices ApplyAxisSettings looks
                    // up.
                    return (dimensionDescriptor == null) ? new List<object>() : aa.GetAxisPointsByDimension(dimensionDescriptor).Select((AxisPoint point) => point.Value).ToList<object>();
                }
            }
            return null;
        }
    }
}
