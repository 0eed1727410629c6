/*
 * Wraps a DevExpress gauge control behind a chart-axis interface. Min, max, value and tick count
 * are kept in fields, and each change is pushed to the gauge's scales through the subclass's
 * ForEachScale. Subclasses choose the gauge kind, how tick format and count are set, and which
 * look provider to use. Setting LookIndex replaces the gauge through that provider and then
 * reapplies the cached settings. The nested ImageGenerator sizes the control to a target area and
 * draws its first gauge into a bitmap by walking the gauge model with a rendering visitor.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using AutoCompleteUi;
using DevExpress.XtraGauges.Core.Base;
using DevExpress.XtraGauges.Core.Model;
using DevExpress.XtraGauges.Core.Primitive;
using DevExpress.XtraGauges.Win;

namespace App.ChartHosting;

internal abstract class GaugeAdapter<T> : IChartAxis, IDisposable where T : BaseGauge
{
	private class ImageGenerator : IChartImageGenerator, IDisposable
	{
		/// <summary>
		/// Draws each visited model element onto the Graphics it was built with. An exception from
		/// one element's Render is swallowed here, so it never leaves Visit.
		/// </summary>
		private class GaugeRenderVisitor : IVisitor<IElement<IRenderableElement>>
		{
			private Graphics graphics;

			public GaugeRenderVisitor(Graphics graphics)
			{
				this.graphics = graphics;
			}

			public void Visit(IElement<IRenderableElement> element)
			{
				try
				{
					element.Self.Render(graphics);
				}
				catch
				{
				}
			}
		}

		private GaugeAdapter<T> owner;

		private double imageWidth;

		private double imageHeight;

		public ImageGenerator(GaugeAdapter<T> owner, double imageWidth, double imageHeight)
		{
			this.owner = owner;
			this.imageWidth = imageWidth;
			this.imageHeight = imageHeight;
		}

		/// <summary>
		/// The size is fixed by the width and height given to CreateImageGenerator, and the scale
		/// argument does not change it.
		/// </summary>
		public SizeF ImageSize(double scale)
		{
			return new SizeF((float)imageWidth, (float)imageHeight);
		}

		public void DrawToBitmap(Bitmap bitmap, RectangleF bounds, double scaleX, double scaleY, double scale)
		{
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.SmoothingMode = SmoothingMode.HighSpeed;
				// The transform is set before any element draws, so every coordinate is scaled;
				// with scaleX 2, a 100-pixel-wide gauge covers 200 pixels of the bitmap.
				graphics.ScaleTransform((float)scaleX, (float)scaleY);
				// The control takes the bounds' size, truncated to whole pixels (120.7 becomes
				// 120), before rendering starts.
				owner.GetGaugeControl().Width = (int)bounds.Width;
				owner.GetGaugeControl().Height = (int)bounds.Height;
				// Only the first gauge on the control is drawn.
				BaseGauge gauge = owner.GetGaugeControl().Gauges[0] as BaseGauge;
				GaugeRenderVisitor visitor = new GaugeRenderVisitor(graphics);
				gauge.Model.Accept(visitor);
			}
		}

		public void Dispose()
		{
		}
	}

	private ChartHostFactory lookFactory;

	private GaugeControl gaugeControl;

	private T gauge;

	private string lookIndex;

	/// <summary>
	/// These fields hold the last values set through the properties. They are what InitializeScales
	/// and the LookIndex setter reapply when a new gauge is in place.
	/// </summary>
	private double min;

	private double max;

	private int ticks;

	private double value;

	protected abstract T CreateGaugeOn(GaugeControl gauge);

	protected abstract void SetMajorTickFormatString(T gauge, string formatString);

	protected abstract void SetMajorTickCount(T gauge, int count);

	protected abstract GaugeLookProvider<T> GetLookProviderFrom(ChartHostFactory look);

	protected abstract void ForEachScale(Action<IScale> operation);

	protected T GetGauge()
	{
		return gauge;
	}

	/// <summary>
	/// The abstract CreateGaugeOn is called from the base constructor, so a subclass override runs
	/// before the subclass constructor body. InitializeScales then applies the still-zero fields,
	/// which gives a range of 0 to 0 and a value of 0.
	/// </summary>
	public GaugeAdapter(ChartHostFactory eightDialLook)
	{
		lookFactory = eightDialLook;
		gaugeControl = new GaugeControl();
		gauge = CreateGaugeOn(gaugeControl);
		InitializeScales();
	}

	private GaugeControl GetGaugeControl()
	{
		return gaugeControl;
	}

	/// <summary>
	/// Sets the "{0:g}" tick label format and pushes the cached min, max and value onto the scales.
	/// It leaves the tick count alone, so callers that need it set it separately.
	/// </summary>
	private void InitializeScales()
	{
		SetMajorTickFormatString(gauge, "{0:g}");
		ForEachScale(ApplyRange);
	}

	/// <summary>
	/// Setting a look rebuilds the gauge with that look and gives it the range, value and tick
	/// count already set.
	/// </summary>
	public string LookIndex
	{
		get
		{
			return lookIndex;
		}
		set
		{
			lookIndex = value;
			// The look provider's A returns the gauge that becomes current. The format and range
			// are reapplied first, then the tick count.
			gauge = GetLookProviderFrom(lookFactory).A(gaugeControl, value);
			InitializeScales();
			SetMajorTickCount(gauge, Math.Max(2, ticks));
		}
	}

	public double Min
	{
		get
		{
			return min;
		}
		set
		{
			min = value;
			ForEachScale(ApplyMin);
		}
	}

	public double Max
	{
		get
		{
			return max;
		}
		set
		{
			max = value;
			ForEachScale(ApplyMax);
		}
	}

	public int Ticks
	{
		get
		{
			return ticks;
		}
		set
		{
			ticks = value;
			// The count is clamped to at least 2: Ticks 0 or 1 gives 2 major ticks, and Ticks 5
			// gives 5.
			SetMajorTickCount(gauge, Math.Max(2, ticks));
		}
	}

	public double Value
	{
		get
		{
			return value;
		}
		set
		{
			this.value = value;
			ForEachScale(ApplyValue);
		}
	}

	public IChartImageGenerator CreateImageGenerator(double imageWidth, double imageHeight)
	{
		return new ImageGenerator(this, imageWidth, imageHeight);
	}

	public void Dispose()
	{
		ReleaseResources(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Frees the control only when called from Dispose. Nulling the field makes a second call do
	/// nothing.
	/// </summary>
	protected virtual void ReleaseResources(bool disposing)
	{
		if (disposing && gaugeControl != null)
		{
			gaugeControl.Dispose();
			gaugeControl = null;
		}
	}

	/// <summary>
	/// The doubles are narrowed to float for the scale, so very large or very precise values lose
	/// precision. The order is min, then max, then value.
	/// </summary>
	private void ApplyRange(IScale scale)
	{
		scale.MinValue = (float)min;
		scale.MaxValue = (float)max;
		scale.Value = (float)value;
	}

	private void ApplyMin(IScale scale)
	{
		scale.MinValue = (float)min;
	}

	private void ApplyMax(IScale scale)
	{
		scale.MaxValue = (float)max;
	}

	private void ApplyValue(IScale scale)
	{
		scale.Value = (float)value;
	}
}
