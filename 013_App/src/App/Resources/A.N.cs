/*
 * Gives a DevExpress chart object a container that is not a visible control. Assign binds the
 * chart. Data source reads and writes go through that chart's DataContainer, and services are kept
 * in a type-keyed dictionary. Most other members do nothing or return fixed answers: not
 * read-only, bound to data, touch enabled, and hot-track, tooltips, selection, customization and
 * printing all off. The only callback with an effect is custom axis-label drawing, which raises a
 * public flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.Data.Browsing;
using DevExpress.Drawing;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Commands;
using DevExpress.Utils.KeyboardHandler;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Commands;
using DevExpress.XtraCharts.Native;
using DevExpress.XtraPrinting;

namespace App.Resources;

internal class ChartContainer : IChartContainer
{
	/// <summary>
	/// Services are keyed by exact type, and GetService returns null for a type that was never
	/// registered.
	/// </summary>
	private class ChartServiceProvider : IServiceProvider
	{
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public object GetService(Type type)
		{
			if (services.TryGetValue(type, out var value))
			{
				return value;
			}
			return null;
		}

		public void AddService(Type type, object service)
		{
			services.Add(type, service);
		}
	}

	/// <summary>
	/// Reports that bound points can be used and that the series data source is visible, with no
	/// parent data source. BoundDataChanged fires only when OnBoundDataChanged is called.
	/// </summary>
	internal class ChartDataProvider : IChartDataProvider
	{
		private readonly ChartContainer owner;

		private object dataAdapter;

		public event BoundDataChangedEventHandler BoundDataChanged;

		public ChartDataProvider(ChartContainer owner)
		{
			this.owner = owner;
		}

		public bool CanUseBoundPoints => true;

		public object DataAdapter
		{
			get
			{
				return dataAdapter;
			}
			set
			{
				dataAdapter = value;
			}
		}

		/// <summary>
		/// A new DataContext is built on every read, so two reads never return the same object.
		/// </summary>
		public DataContext DataContext => new DataContext();

		public object DataSource
		{
			get
			{
				return owner.chart.DataContainer.DataSource;
			}
			set
			{
				owner.chart.DataContainer.DataSource = value;
			}
		}

		public bool SeriesDataSourceVisible => true;

		public object ParentDataSource => null;

		public void OnBoundDataChanged(EventArgs e)
		{
			BoundDataChanged?.Invoke(this, e);
		}

		public void OnPivotGridSeriesExcluded(PivotGridSeriesExcludedEventArgs e)
		{
		}

		public void OnPivotGridSeriesPointsExcluded(PivotGridSeriesPointsExcludedEventArgs e)
		{
		}

		/// <summary>
		/// The argument is ignored. The result is true whenever the assigned chart currently has a
		/// data source.
		/// </summary>
		public bool ShouldSerializeDataSource(object source)
		{
			return DataSource != null;
		}
	}

	/// <summary>
	/// No constructor sets these fields, so DisplayBounds is an empty rectangle,
	/// IsPrintingAvailable is false, and LookAndFeel and Printable are null. Image loading returns
	/// null, and invalidation does nothing.
	/// </summary>
	private class ChartRenderProvider : IChartRenderProvider
	{
		private readonly Rectangle displayBounds;

		private readonly bool isPrintingAvailable;

		private readonly object lookAndFeel;

		private readonly IBasePrintable printable;

		public Rectangle DisplayBounds => displayBounds;

		public bool IsPrintingAvailable => isPrintingAvailable;

		public object LookAndFeel => lookAndFeel;

		public IBasePrintable Printable => printable;

		public ComponentExporter CreateComponentPrinter(IBasePrintable printable)
		{
			return null;
		}

		public void Invalidate()
		{
		}

		public void InvokeInvalidate()
		{
		}

		public Bitmap LoadBitmapSource(string filePath)
		{
			return null;
		}

		DXBitmap IChartRenderProvider.LoadBitmap(string filePath)
		{
			return null;
		}
	}

	private DevExpress.XtraCharts.Native.Chart chart;

	/// <summary>
	/// Starts false and becomes true the first time HandleCustomDrawAxisLabel runs. Nothing in this
	/// class sets it back.
	/// </summary>
	public bool axisLabelCustomized;

	private readonly ChartDataProvider dataProvider;

	private readonly ChartServiceProvider serviceProvider = new ChartServiceProvider();

	private readonly ChartRenderProvider renderProvider = new ChartRenderProvider();

	public event CustomDrawCrosshairEventHandler CustomDrawCrosshair;

	/// <summary>
	/// The accessors store nothing, so handlers added to EndLoading, Refreshed or Invalidated are
	/// dropped and never called.
	/// </summary>
	public event EventHandler EndLoading
	{
		add
		{
		}
		remove
		{
		}
	}

	public event EventHandler Refreshed
	{
		add
		{
		}
		remove
		{
		}
	}

	public event EventHandler Invalidated
	{
		add
		{
		}
		remove
		{
		}
	}

	public ChartContainer()
	{
		dataProvider = new ChartDataProvider(this);
	}

	/// <summary>
	/// This must run before DataProvider.DataSource is read or written, since both go through this
	/// chart; until then they fail on a null reference.
	/// </summary>
	public void Assign(DevExpress.XtraCharts.Native.Chart chart)
	{
		this.chart = chart;
	}

	public bool IsReadOnlyMode()
	{
		return false;
	}

	public bool IsBoundToData()
	{
		return true;
	}

	public void Changed()
	{
	}

	public void Changing()
	{
	}

	public DevExpress.XtraCharts.Native.Chart Chart => chart;

	public void OnRefreshRequested()
	{
	}

	public ChartContainerType ControlType => ChartContainerType.WinControl;

	/// <summary>
	/// Returns null, unlike DataProvider.DataContext, which builds a new instance each time.
	/// </summary>
	public DataContext GetDataContext()
	{
		return null;
	}

	public bool DesignMode => false;

	/// <summary>
	/// The default bounds are 256 by 256 at the origin, while GetDefaultSize reports 1 by 1.
	/// </summary>
	public Rectangle GetDefaultBounds()
	{
		return new Rectangle(0, 0, 256, 256);
	}

	public bool IsHotTrackEnabled()
	{
		return false;
	}

	public bool IsTooltipEnabled()
	{
		return false;
	}

	public void OnLayoutChanged()
	{
	}

	public void OnDataRefreshed()
	{
	}

	public bool Loading => false;

	public void LockChangeService()
	{
	}

	/// <summary>
	/// Uses the application-wide default look-and-feel.
	/// </summary>
	public UserLookAndFeel GetLookAndFeel()
	{
		return UserLookAndFeel.Default;
	}

	public void HandleChartUpdated(EventArgs e)
	{
	}

	public void HandleCustomDrawSeries(CustomDrawSeriesEventArgs e)
	{
	}

	public virtual void HandleCustomDrawSeriesPoint(CustomDrawSeriesPointEventArgs e)
	{
	}

	public void HandleSelectionChanged(object objectUnderMouse)
	{
	}

	public void HandleHotTrack(HotTrackEventArgs e)
	{
	}

	public void HandleHotTrackEnd(HotTrackEventArgs e)
	{
	}

	public void HandlePieSeriesPointExploded(PieSeriesPointExplodedEventArgs e)
	{
	}

	public void HandleChartScroll(ChartScrollEventArgs e)
	{
	}

	public void HandleChartZoom(ChartZoomEventArgs e)
	{
	}

	public object GetOwnerComponent()
	{
		return null;
	}

	/// <summary>
	/// Returns the key unchanged, so it is used directly as the path.
	/// </summary>
	public string ResolvePath(string key)
	{
		return key;
	}

	public bool IsCustomizationAllowed()
	{
		return false;
	}

	public bool IsSeriesSelectable()
	{
		return false;
	}

	public IServiceProvider ServiceProvider => serviceProvider;

	/// <summary>
	/// Because the dictionary's Add is used, registering a type that is already present throws
	/// ArgumentException.
	/// </summary>
	public void RegisterService(Type type, object service)
	{
		serviceProvider.AddService(type, service);
	}

	public void OnContextAttached(object value)
	{
	}

	public void HandleNameChanged(string value)
	{
	}

	public void UnlockChangeService()
	{
	}

	public bool IsSerializing()
	{
		return false;
	}

	public bool IsPrintingEnabled()
	{
		return false;
	}

	public bool ShouldEnableFormsSkins => false;

	public bool ShowDesignerHints => false;

	public void ShowErrorMessage(string caption, string message)
	{
	}

	public void HandleCustomDrawAxisLabel(CustomDrawAxisLabelEventArgs e)
	{
		axisLabelCustomized = true;
	}

	public void HandleQueryCursor(QueryCursorEventArgs e)
	{
	}

	public void HandleChartScroll3D(ChartScroll3DEventArgs e)
	{
	}

	public void HandleChartZoom3D(ChartZoom3DEventArgs e)
	{
	}

	public bool IsTouchEnabled()
	{
		return true;
	}

	public bool CanSelectItem(object component)
	{
		return false;
	}

	public Bitmap LoadImage(string imagePath)
	{
		return null;
	}

	public void HandleCustomPaint(CustomPaintEventArgs e)
	{
	}

	public void HandleLayoutUpdated(EventArgs e)
	{
	}

	public void HandleCustomizeLegend(CustomizeLegendEventArgs e)
	{
	}

	public void HandleCustomizeOverlapping(CustomizeResolveOverlappingModeEventArgs e)
	{
	}

	public void HandleCustomizeDiagramLayout(CustomizeSimpleDiagramLayoutEventArgs e)
	{
	}

	public void HandleCustomizeXAxisLabels(CustomizeXAxisLabelsEventArgs e)
	{
	}

	public void HandlePivotSeriesExcluded(PivotGridSeriesExcludedEventArgs e)
	{
	}

	public void HandlePivotSeriesPointsExcluded(PivotGridSeriesPointsExcludedEventArgs e)
	{
	}

	public bool IsPivotGridBound()
	{
		return false;
	}

	public void RaiseRangeControlRangeChanged(object sender, object range, bool sync)
	{
	}

	public void RaiseUIUpdated()
	{
	}

	public bool IsDesignControl => false;

	public void HandleCustomDrawCrosshair(CustomDrawCrosshairEventArgs e)
	{
	}

	public IChartDataProvider DataProvider => dataProvider;

	/// <summary>
	/// EventsProvider and InteractionProvider are null, so the chart gets neither from this
	/// container.
	/// </summary>
	public virtual IChartEventsProvider EventsProvider => null;

	public IChartInteractionProvider InteractionProvider => null;

	public bool IsEndUserDesigner => false;

	public IChartRenderProvider RenderProvider => renderProvider;

	public void RefreshLayout()
	{
	}

	public Command GetCommand(ChartCommandId id)
	{
		return null;
	}

	public void ResetCommands()
	{
	}

	public bool GetActualRightToLeft()
	{
		return false;
	}

	public void AfterLoadLayout()
	{
	}

	/// <summary>
	/// The action is discarded without being run.
	/// </summary>
	public void Invoke(Action action)
	{
	}

	public CommandBasedKeyboardHandler<ChartCommandId> GetKeyboardHandler()
	{
		return null;
	}

	public bool CanDisposeItems => false;

	public SizeF GetDefaultSize()
	{
		return new SizeF(1f, 1f);
	}

	public IExpressionUpdater GetExpressionUpdater()
	{
		return null;
	}
}
