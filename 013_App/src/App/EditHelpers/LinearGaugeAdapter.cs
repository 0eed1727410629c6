/*
 * Linear form of the gauge adapter. It builds a linear gauge with default elements, applies tick
 * format and count to every scale, and passes an Orientation setting straight to the current
 * gauge.
 */
using System;
using App.ChartHosting;
using App.ModelHelper;
using AutoCompleteUi;
using DevExpress.XtraGauges.Core.Model;
using DevExpress.XtraGauges.Win;
using DevExpress.XtraGauges.Win.Gauges.Linear;

namespace App.EditHelpers;

internal class LinearGaugeAdapter : GaugeAdapter<LinearGauge>, IOrientable, IChartAxis
{
	private ShapeKind orientation;

	public ShapeKind Orientation
	{
		get
		{
			return orientation;
		}
		set
		{
			orientation = value;
			// Only ShapeKind.Vertical gives a vertical gauge; every other value maps to
			// horizontal.
			GetGauge().Orientation = orientation == ShapeKind.Vertical ? ScaleOrientation.Vertical : ScaleOrientation.Horizontal;
		}
	}

	public LinearGaugeAdapter(ChartHostFactory eightDialLook)
		: base(eightDialLook)
	{
	}

	protected override LinearGauge CreateGaugeOn(GaugeControl gauge)
	{
		LinearGauge linearGauge = gauge.AddLinearGauge();
		linearGauge.AddDefaultElements();
		return linearGauge;
	}

	protected override void SetMajorTickFormatString(LinearGauge gauge, string formatString)
	{
		foreach (LinearScaleComponent scale in gauge.Scales)
		{
			scale.MajorTickmark.FormatString = formatString;
		}
	}

	protected override void SetMajorTickCount(LinearGauge gauge, int count)
	{
		foreach (LinearScaleComponent scale in gauge.Scales)
		{
			scale.MajorTickCount = count;
		}
	}

	protected override GaugeLookProvider<LinearGauge> GetLookProviderFrom(ChartHostFactory look)
	{
		// The as cast yields null when the factory's linear look provider is not a
		// GaugeLookProvider<LinearGauge>.
		return look.LinearGaugeLookProvider as GaugeLookProvider<LinearGauge>;
	}

	protected override void ForEachScale(Action<IScale> operation)
	{
		foreach (IScale item in GetGauge().Scales)
		{
			operation(item);
		}
	}
}
