/*
 * Circular form of the gauge adapter: it builds a circular gauge with default elements and uses
 * the factory's circle look provider. Only the first scale receives the tick format and count.
 * Min, max and value reach every scale through ForEachScale.
 */
using System;
using App.ChartHosting;
using DevExpress.XtraGauges.Core.Model;
using DevExpress.XtraGauges.Win;
using DevExpress.XtraGauges.Win.Gauges.Circular;

namespace App.Resources;

internal class CircularGaugeAdapter : GaugeAdapter<CircularGauge>
{
	public CircularGaugeAdapter(ChartHostFactory eightDialLook)
		: base(eightDialLook)
	{
	}

	protected override CircularGauge CreateGaugeOn(GaugeControl gauge)
	{
		CircularGauge circularGauge = gauge.AddCircularGauge();
		circularGauge.AddDefaultElements();
		return circularGauge;
	}

	protected override void SetMajorTickFormatString(CircularGauge gauge, string formatString)
	{
		gauge.Scales[0].MajorTickmark.FormatString = formatString;
	}

	protected override void SetMajorTickCount(CircularGauge gauge, int count)
	{
		gauge.Scales[0].MajorTickCount = count;
	}

	protected override GaugeLookProvider<CircularGauge> GetLookProviderFrom(ChartHostFactory look)
	{
		// The as cast yields null when the provider is not a GaugeLookProvider<CircularGauge>.
		return look.CircleGaugeLookProvider as GaugeLookProvider<CircularGauge>;
	}

	protected override void ForEachScale(Action<IScale> operation)
	{
		foreach (IScale item in GetGauge().Scales)
		{
			operation(item);
		}
	}
}
