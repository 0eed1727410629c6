/*
 * Plots the results for the target picked in a combo, one SMORE box per result, drawn by the
 * ChartView control defined further down. The Analysis setter fills the combo with the
 * definition's bound targets. Each change of selection calls UpdatePlotModel, which asks
 * ResultsSelector (here GetTargetResults) for the target's results, orders them and repaints.
 * DrawPlot reads each part of a result by the property names set on ModelView in the constructor,
 * and for every drawn part it raises the chart point handlers, through which OnValueSelector gives
 * the definition's label. The IPlotOptions members forward to ModelView, and PlotImage renders the
 * current plot to a bitmap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using App.Editors;
using App.ViewStates;
using Commands;
using Targets;
using App.Resources;
using TargetSMOREResult = App.Elements2.TargetResultsView.TargetSMOREResult;

namespace Timeline
{
	internal partial class TargetResultsView : DevExpress.XtraEditors.XtraUserControl, IPlotOptions
	{
		/// <summary>
		/// The definition whose targets and results are shown; null shows no targets.
		/// </summary>
		private App.Elements2.TargetResultsView _definition;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public App.Elements2.TargetResultsView Analysis
		{
			get { return _definition; }
			set
			{
				if (_definition != null)
				{
					// The old definition is cleared from the combo and unhooked before the new one
					// is stored, so its change events no longer replot this view. Setting the
					// combo's source to null also replots at once, leaving no results.
					smoreView1.TargetsComboBoxEdit.DataSource = null;
					_definition.RemoveChangeHandler(OnDefinitionChanged);
				}

				_definition = value;

				if (_definition != null)
				{
					// Setting the source selects the first target, since PrimaryMember is not set
					// here, and replots through SelectedItemChanged.
					smoreView1.TargetsComboBoxEdit.DataSource = _definition.GetBoundTargets();
					_definition.AddChangeHandler(OnDefinitionChanged);
				}
			}
		}

		private void OnDefinitionChanged(object sender, EventArgs e)
		{
			// Reads the selected target's results again, so a change to the definition shows
			// without the user picking the target again.
			smoreView1.UpdatePlotModel();
		}

		public TargetResultsView(CommandManager commandManager)
		{
			// Must run first, since smoreView1 and commandBinder are created there.
			InitializeComponent();
			commandBinder.CommandManager = commandManager;
			// GetTargetResults supplies the results for each selected target, and every plotted
			// value is formatted by the definition for the selected target; an item that is not a
			// TableTarget is passed on as null.
			smoreView1.ResultsSelector = GetTargetResults;
			smoreView1.FormatValue = (value, item) => App.Elements2.TargetResultsView.FormatValue(item as TableTarget, value);
			smoreView1.TargetsComboBoxEdit.Label.Text = ImageResources.TargetResultsComboBoxLabel;
			smoreView1.NoResults = ImageResources.NoTargetsDefined;
			// These flags change the PlotModel start values; ShowTitles, ShowConfidenceIntervals,
			// ShowBounds and ShowExpectedValue are already on by default.
			smoreView1.ModelView.AutoScale = true;
			smoreView1.ModelView.ShowGridLines = true;
			smoreView1.ModelView.ShowNotes = false;
			smoreView1.ModelView.ShowValues = true;
			smoreView1.ModelView.ShowLegend = true;
			// The combo's edit value becomes each target's FullPathName, and ValueSelector sets
			// the DisplayMember shown in the combo and used as the plot title.
			smoreView1.TargetsComboBoxEdit.ValueMember = Resources.PropertyNameResolver<TableTarget>.A<string>(t=>t.FullPathName);
			smoreView1.ValueSelector = Resources.PropertyNameResolver<TableTarget>.A<string>(t => t.TargetNameWithUnits);
			// Each ModelView member from here on is a property name that DrawPlot looks up on
			// every result at paint time; a name that a result does not have reads as null, and
			// the part it feeds is skipped.
			smoreView1.ModelView.Minimum = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.Minimum);
			smoreView1.ModelView.Maximum = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.Maximum);
			smoreView1.ModelView.Mean = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.Average);
			smoreView1.ModelView.ExpectedValue = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.ExpectedValue);
			smoreView1.ModelView.Median = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.Median);
			smoreView1.ModelView.UpperPercentile = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.UpperPercentile);
			smoreView1.ModelView.LowerPercentile = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.LowerPercentile);
			smoreView1.ModelView.UpperPercentileConfidenceIntervalStart = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.UpperPercentileConfidenceIntervalStart);
			smoreView1.ModelView.UpperPercentileConfidenceIntervalEnd = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.UpperPercentileConfidenceIntervalEnd);
			smoreView1.ModelView.LowerPercentileConfidenceIntervalStart = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.LowerPercentileConfidenceIntervalStart);
			smoreView1.ModelView.LowerPercentileConfidenceIntervalEnd = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.LowerPercentileConfidenceIntervalEnd);
			smoreView1.ModelView.AverageConfidenceIntervalStart = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.AverageConfidenceIntervalStart);
			smoreView1.ModelView.AverageConfidenceIntervalEnd = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.AverageConfidenceIntervalEnd);
			smoreView1.ModelView.Upper = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.UpperBound);
			smoreView1.ModelView.Lower = Resources.PropertyNameResolver<TargetSMOREResult>.A<double>(r => r.LowerBound);
			// DrawPlot draws the observations only when this member gives an IEnumerable<double>.
			smoreView1.ModelView.Observations = Resources.PropertyNameResolver<TargetSMOREResult>.A<IEnumerable<double>>(r => r.Observations);
			smoreView1.ModelView.LineCaption = Resources.PropertyNameResolver<TargetSMOREResult>.A<string>(r => r.Description);
			// A missing or empty colour falls back to SteelBlue in DrawPlot.
			smoreView1.ModelView.LineColor = Resources.PropertyNameResolver<TargetSMOREResult>.A<Color>(r => r.DescriptionColor);
			smoreView1.ModelView.Tag = Resources.PropertyNameResolver<TargetSMOREResult>.A<string>(r => r.RowIdentifier);
		}

		private void OnValueSelector(object sender, ChartView.ChartPointEventArgs e)
		{
			// With no definition, the label LabelFor built from the formatted value is kept.
			if (_definition == null) return;

			// DrawPlot passes a ChartSeriesKey as the series item of every event, so the cast
			// holds for events it raises; the value is the whole result whose part is drawn.
			var series = ChartView.ToSeriesKey(e.GetSeriesItem());
			string label = _definition.BuildLabel(series, e.GetValue() as TargetSMOREResult);
			// A null from BuildLabel keeps the label the event already carries.
			if (label != null)
			{
				e.SetLabel(label);
			}
		}

		private object GetTargetResults(object item)
		{
			// An item that is not a TableTarget reaches GetResults as null.
			TableTarget target = item as TableTarget;
			if (_definition != null)
			{
				return _definition.GetResults(target);
			}
			return null;
		}

		#region IPlotOptions Implementation Methods

		/// <summary>
		/// The display options below read and write ModelView directly and take effect at the next
		/// paint, with AutoScale the only one that replots.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowLabels
		{
			get { return smoreView1.ModelView.ShowLabels; }
			set { smoreView1.ModelView.ShowLabels = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowGridLines
		{
			get { return smoreView1.ModelView.ShowGridLines; }
			set { smoreView1.ModelView.ShowGridLines = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowTitles
		{
			get { return smoreView1.ModelView.ShowTitles; }
			set { smoreView1.ModelView.ShowTitles = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowNotes
		{
			get { return smoreView1.ModelView.ShowNotes; }
			set { smoreView1.ModelView.ShowNotes = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowCrosshair
		{
			get { return smoreView1.ModelView.ShowCrosshair; }
			set { smoreView1.ModelView.ShowCrosshair = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowLegend
		{
			get { return smoreView1.ModelView.ShowLegend; }
			set { smoreView1.ModelView.ShowLegend = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowValues
		{
			get { return smoreView1.ModelView.ShowValues; }
			set { smoreView1.ModelView.ShowValues = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowLinesBetweenMeans
		{
			get { return smoreView1.ModelView.ShowLinesBetweenMeans; }
			set { smoreView1.ModelView.ShowLinesBetweenMeans = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowConfidenceIntervals
		{
			get { return smoreView1.ModelView.ShowConfidenceIntervals; }
			set { smoreView1.ModelView.ShowConfidenceIntervals = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowObservations
		{
			get { return smoreView1.ModelView.ShowObservations; }
			set { smoreView1.ModelView.ShowObservations = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowBounds
		{
			get { return smoreView1.ModelView.ShowBounds; }
			set { smoreView1.ModelView.ShowBounds = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowHistogram
		{
			get { return smoreView1.ModelView.ShowHistogram; }
			set { smoreView1.ModelView.ShowHistogram = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowExpectedValue
		{
			get { return smoreView1.ModelView.ShowExpectedValue; }
			set { smoreView1.ModelView.ShowExpectedValue = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowDescription
		{
			get { return smoreView1.ModelView.ShowDescription; }
			set { smoreView1.ModelView.ShowDescription = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowSMORERotated
		{
			get { return smoreView1.ModelView.ShowSMORERotated; }
			set { smoreView1.ModelView.ShowSMORERotated = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AutoScale
		{
			get { return smoreView1.ModelView.AutoScale; }
			set
			{
				// Unlike the other options, this one rereads the results and repaints.
				smoreView1.ModelView.SetAutoScale(value);
				smoreView1.UpdatePlotModel();
			}
		}

		public Image PlotImage
		{
			get
			{
				// The plot is drawn off screen at the control's size, encoded to PNG by SkiaSharp
				// and then decoded by GDI+.
				using (var plotStream = new MemoryStream())
				{
					using (var image = SkiaSharp.SKImage.FromBitmap(smoreView1.ModelView.GetPlotModelAsBitmap()))
					{
						image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).SaveTo(plotStream);
						// Rewinds the stream so Image.FromStream reads the PNG from its first
						// byte.
						plotStream.Seek(0, SeekOrigin.Begin);
					}

					// GDI+ images read lazily from their source stream, so the decoded image is
					// copied before the stream is disposed.
					using (var streamImage = Image.FromStream(plotStream))
					{
						return new Bitmap(streamImage);
					}
				}
			}
		}

		public void ZoomIn()
		{
			// Each step multiplies the zoom by 1.25, narrowing the value span around its centre.
			smoreView1.ZoomIn();
		}

		public void ZoomOut()
		{
			smoreView1.ZoomOut();
		}

		public void ZoomAll()
		{
			smoreView1.ZoomAll();
		}

		/// <summary>
		/// True whenever the zoom differs from 1.0; one ZoomIn followed by one ZoomOut gives 1.25 /
		/// 1.25, exactly 1.0, since 1.25 is exact in binary.
		/// </summary>
		public bool IsZoomed => smoreView1.ModelView.IsPlotZoomed();

		#endregion
	}
}

namespace Timeline
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using App.Elements2;
	using DevExpress.XtraEditors;

	/// <summary>
	/// The SMORE plot control of the results views: a combo of the items (targets or responses)
	/// above a plot of the results ResultsSelector gives for the selected item, one SMORE box per
	/// result (min/max whiskers, the box between the lower and upper percentiles around the
	/// median, the mean and its confidence intervals, the bounds and the expected value). The
	/// result members are read by the property names set on ModelView.
	/// </summary>
	internal class ChartView : XtraUserControl
	{
		/// <summary>
		/// Raised for each drawn part of each result so the owner can give its label.
		/// </summary>
		public class ChartPointEventArgs : EventArgs
		{
			private readonly object seriesItem;
			private readonly object value;
			/// <summary>
			/// The only mutable field: it starts as the formatted value, each handler may replace
			/// it, and LabelFor reads it after all handlers have run.
			/// </summary>
			private string label;

			public ChartPointEventArgs(object seriesItem, object value, string label)
			{
				this.seriesItem = seriesItem;
				this.value = value;
				this.label = label;
			}

			public object GetSeriesItem() => seriesItem;

			public object GetValue() => value;

			public string GetLabel() => label;

			public void SetLabel(string text)
			{
				label = text;
			}
		}

		/// <summary>
		/// The item combo above the plot, with its caption.
		/// </summary>
		public class ItemSelector : XtraUserControl
		{
			private readonly LookUpEdit edit = new LookUpEdit();

			public ItemSelector()
			{
				Label.Dock = DockStyle.Left;
				edit.Dock = DockStyle.Fill;
				// Re-raised as this control's SelectedItemChanged, so ChartView replots when the
				// user picks an item.
				edit.EditValueChanged += (sender, e) => SelectedItemChanged?.Invoke(this, EventArgs.Empty);
				Controls.Add(edit);
				// The label is added last so that it claims the left edge and the fill-docked edit
				// takes the rest, since WinForms docks later-added controls first.
				Controls.Add(Label);
				// The selector is as tall as the edit; ChartView's paint area starts below this
				// height.
				Height = edit.Height;
			}

			public event EventHandler SelectedItemChanged;

			public LabelControl Label { get; } = new LabelControl();

			public object DataSource
			{
				get => edit.Properties.DataSource;
				set
				{
					// The row selected is the first one, or the first whose PrimaryMember reads
					// true; for rows A and B with only B flagged, B is selected. An empty list or
					// a source that is not an IList selects nothing.
					edit.Properties.DataSource = value;
					IList rows = value as IList;
					object first = rows != null && rows.Count > 0 ? rows[0] : null;
					if (rows != null && !string.IsNullOrEmpty(PrimaryMember))
					{
						// The item flagged primary is shown first, when there is one.
						first = rows.Cast<object>().FirstOrDefault(row => PlotModel.ReadMember(row, PrimaryMember) is bool primary && primary) ?? first;
					}
					// The edit holds the row's ValueMember value, or the row itself when no
					// ValueMember is set; for no row, ReadMember returns null and the edit is
					// cleared.
					edit.EditValue = string.IsNullOrEmpty(ValueMember) ? first : PlotModel.ReadMember(first, ValueMember);
					// Raised here whatever the new edit value, so a new source always leads to a
					// replot, even when the selected value is unchanged.
					SelectedItemChanged?.Invoke(this, EventArgs.Empty);
				}
			}

			/// <summary>
			/// The name of the items' flag that marks the item shown first.
			/// </summary>
			public string PrimaryMember { get; set; }

			public string ValueMember
			{
				get => edit.Properties.ValueMember;
				set => edit.Properties.ValueMember = value;
			}

			public string DisplayMember
			{
				get => edit.Properties.DisplayMember;
				set => edit.Properties.DisplayMember = value;
			}

			/// <summary>
			/// The data row behind the current edit value, which ResultsSelector receives.
			/// </summary>
			public object SelectedItem => edit.GetSelectedDataRow();
		}

		/// <summary>
		/// What the plot shows and the names of the result members it reads.
		/// </summary>
		public class PlotModel
		{
			/// <summary>
			/// Used to repaint after SetOrder and to draw the plot in GetPlotModelAsBitmap.
			/// </summary>
			private readonly ChartView owner;
			/// <summary>
			/// 1.0 shows the full range; larger values show a narrower span around the centre.
			/// </summary>
			private double zoom = 1.0;

			public PlotModel(ChartView owner)
			{
				this.owner = owner;
			}

			public bool AutoScale { get; set; }
			public bool ShowGridLines { get; set; }
			public bool ShowNotes { get; set; }
			public bool ShowValues { get; set; }
			public bool ShowLegend { get; set; }
			public bool ShowLabels { get; set; }
			public bool ShowTitles { get; set; } = true;
			public bool ShowCrosshair { get; set; }
			public bool ShowLinesBetweenMeans { get; set; }
			public bool ShowConfidenceIntervals { get; set; } = true;
			public bool ShowObservations { get; set; }
			public bool ShowBounds { get; set; } = true;
			public bool ShowHistogram { get; set; }
			public bool ShowExpectedValue { get; set; } = true;
			public bool ShowDescription { get; set; }
			public bool ShowSMORERotated { get; set; }

			/// <summary>
			/// Names of result properties, read through ReadMember and ReadValue; a null or empty
			/// name reads nothing.
			/// </summary>
			public string Minimum { get; set; }
			public string Maximum { get; set; }
			public string Mean { get; set; }
			public string ExpectedValue { get; set; }
			public string Median { get; set; }
			public string UpperPercentile { get; set; }
			public string LowerPercentile { get; set; }
			public string UpperPercentileConfidenceIntervalStart { get; set; }
			public string UpperPercentileConfidenceIntervalEnd { get; set; }
			public string LowerPercentileConfidenceIntervalStart { get; set; }
			public string LowerPercentileConfidenceIntervalEnd { get; set; }
			public string AverageConfidenceIntervalStart { get; set; }
			public string AverageConfidenceIntervalEnd { get; set; }
			public string Upper { get; set; }
			public string Lower { get; set; }
			public string Observations { get; set; }
			public string LineCaption { get; set; }
			public string LineColor { get; set; }
			public string Tag { get; set; }

			/// <summary>
			/// The name of the results' flag that marks a result whose values are not to be
			/// trusted; such a result is drawn greyed.
			/// </summary>
			public string BadResult { get; set; }

			/// <summary>
			/// Captions in drawing order; null keeps the order ResultsSelector gives.
			/// </summary>
			private string[] order;

			/// <summary>
			/// The order the results are drawn in, by their captions; results not named come
			/// after, as given.
			/// </summary>
			public void SetOrder(string[] captions)
			{
				order = captions;
				owner.UpdatePlotModel();
			}

			internal List<object> Ordered(List<object> items)
			{
				// Without an order or a caption member, the list is returned as it is.
				if (order == null || string.IsNullOrEmpty(LineCaption))
				{
					return items;
				}
				// OrderBy is stable, so unnamed results keep their given order after the named
				// ones. With order B, A and captions A, C, B, the keys are 1, MaxValue, 0 and the
				// result is B, A, C.
				return items.OrderBy(item =>
				{
					int position = Array.IndexOf(order, Convert.ToString(ReadMember(item, LineCaption)));
					return position < 0 ? int.MaxValue : position;
				}).ToList();
			}

			public void SetAutoScale(bool value)
			{
				// Only stores the flag; the caller replots.
				AutoScale = value;
			}

			public bool IsPlotZoomed() => zoom != 1.0;

			internal double Zoom
			{
				get => zoom;
				set => zoom = value;
			}

			/// <summary>
			/// The plot as drawn now, at the control's size, as a Skia bitmap.
			/// </summary>
			public SkiaSharp.SKBitmap GetPlotModelAsBitmap()
			{
				// A control with no area yet, such as one never shown, is drawn at 640 by 480.
				Size size = owner.ClientSize.Width > 0 && owner.ClientSize.Height > 0 ? owner.ClientSize : new Size(640, 480);
				using (var bitmap = new Bitmap(size.Width, size.Height))
				using (var graphics = Graphics.FromImage(bitmap))
				using (var stream = new MemoryStream())
				{
					// Cleared to white because a new Bitmap starts transparent.
					graphics.Clear(Color.White);
					owner.DrawPlot(graphics, new Rectangle(Point.Empty, size));
					bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
					stream.Seek(0, SeekOrigin.Begin);
					// The GDI+ drawing reaches Skia by saving it as PNG and decoding it again.
					return SkiaSharp.SKBitmap.Decode(stream);
				}
			}

			internal static object ReadMember(object item, string name)
			{
				if (item == null || string.IsNullOrEmpty(name))
				{
					return null;
				}

				// The lookup is case-sensitive and also returns null for a property the item does
				// not have.
				return TypeDescriptor.GetProperties(item).Find(name, false)?.GetValue(item);
			}

			internal double? ReadValue(object item, string name)
			{
				object value = ReadMember(item, name);
				return value == null ? (double?)null : Convert.ToDouble(value);
			}
		}

		/// <summary>
		/// Run in the order added by LabelFor; adding a handler twice runs it twice.
		/// </summary>
		private readonly List<EventHandler<ChartPointEventArgs>> chartPointHandlers = new List<EventHandler<ChartPointEventArgs>>();
		/// <summary>
		/// The selected item's results in drawing order, replaced as a whole by UpdatePlotModel.
		/// </summary>
		private List<object> results = new List<object>();

		public ChartView()
		{
			// Created before the combo is wired, because its SelectedItemChanged handler calls
			// UpdatePlotModel, which uses ModelView.
			ModelView = new PlotModel(this);
			TargetsComboBoxEdit.Dock = DockStyle.Top;
			TargetsComboBoxEdit.SelectedItemChanged += (sender, e) => UpdatePlotModel();
			Controls.Add(TargetsComboBoxEdit);
			// Painting to an off-screen buffer avoids flicker when the plot is redrawn.
			DoubleBuffered = true;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ItemSelector TargetsComboBoxEdit { get; } = new ItemSelector();

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PlotModel ModelView { get; }

		/// <summary>
		/// Gives the results to plot for the selected item.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Func<object, object> ResultsSelector { get; set; }

		/// <summary>
		/// Formats a plotted value for the selected item.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Func<double, object, string> FormatValue { get; set; }

		/// <summary>
		/// The text shown while there are no results.
		/// </summary>
		public string NoResults { get; set; }

		/// <summary>
		/// The name of the item member the combo shows and the plot is titled with.
		/// </summary>
		public string ValueSelector
		{
			get => TargetsComboBoxEdit.DisplayMember;
			set => TargetsComboBoxEdit.DisplayMember = value;
		}

		/// <summary>
		/// The names of the selected item's upper and lower bound members, drawn across the plot
		/// with the bounds.
		/// </summary>
		public string UpperBound { get; set; }

		public string LowerBound { get; set; }

		public string Title { get; set; }

		public string Subtitle { get; set; }

		public int HScrollValue { get; set; }

		public int VScrollValue { get; set; }

		public void AddChartPointHandler(EventHandler<ChartPointEventArgs> handler)
		{
			chartPointHandlers.Add(handler);
		}

		public void RemoveChartPointHandler(EventHandler<ChartPointEventArgs> handler)
		{
			chartPointHandlers.Remove(handler);
		}

		/// <summary>
		/// The part of a SMORE plot a series item stands for.
		/// </summary>
		public static SMOREViewBase.ChartSeriesKey ToSeriesKey(object seriesItem)
		{
			// Casts without a check; any other kind of object throws.
			return (SMOREViewBase.ChartSeriesKey)seriesItem;
		}

		/// <summary>
		/// Reads the results of the selected item again and redraws.
		/// </summary>
		public void UpdatePlotModel()
		{
			object selected = TargetsComboBoxEdit.SelectedItem;
			// With no selection or no selector, the result is null, and the plot shows the
			// NoResults text.
			object found = selected != null && ResultsSelector != null ? ResultsSelector(selected) : null;
			// A result that is not enumerable also gives an empty list.
			results = ModelView.Ordered(found is IEnumerable items ? items.Cast<object>().ToList() : new List<object>());
			Invalidate();
		}

		public void ZoomIn()
		{
			// Only repaints; the results are not read again.
			ModelView.Zoom *= 1.25;
			Invalidate();
		}

		public void ZoomOut()
		{
			ModelView.Zoom /= 1.25;
			Invalidate();
		}

		public void ZoomAll()
		{
			ModelView.Zoom = 1.0;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The plot uses the area below the item combo, which is docked at the top.
			Rectangle area = ClientRectangle;
			area.Y += TargetsComboBoxEdit.Height;
			area.Height -= TargetsComboBoxEdit.Height;
			DrawPlot(e.Graphics, area);
		}

		private string LabelFor(SMOREViewBase.ChartSeriesKey part, object result, double value)
		{
			// The default label is the value formatted for the selected item, or ToString when no
			// formatter is set; each handler sees the label left by the one before it.
			var args = new ChartPointEventArgs(part, result, FormatValue != null ? FormatValue(value, TargetsComboBoxEdit.SelectedItem) : value.ToString());
			// Iterates over a copy, so a handler may add or remove handlers while the labels are
			// built.
			foreach (var handler in chartPointHandlers.ToArray())
			{
				handler(this, args);
			}

			return args.GetLabel();
		}

		/// <summary>
		/// Draws one SMORE box per result across the area, values rising upwards (or to the right
		/// when rotated).
		/// </summary>
		internal void DrawPlot(Graphics graphics, Rectangle area)
		{
			PlotModel m = ModelView;
			if (results.Count == 0)
			{
				TextRenderer.DrawText(graphics, NoResults ?? string.Empty, Font, area, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				return;
			}

			int top = area.Top;
			if (m.ShowTitles)
			{
				// An explicit Title wins; otherwise the selected item's ValueSelector member is
				// used, and an empty title takes no room.
				string title = Title ?? Convert.ToString(PlotModel.ReadMember(TargetsComboBoxEdit.SelectedItem, ValueSelector));
				if (!string.IsNullOrEmpty(title))
				{
					TextRenderer.DrawText(graphics, title, Font, new Rectangle(area.Left, top, area.Width, Font.Height + 4), ForeColor, TextFormatFlags.HorizontalCenter);
					top += Font.Height + 4;
				}
			}

			// A 10-pixel margin on each side, with room for one line of legend at the bottom when
			// the legend is shown.
			Rectangle plot = Rectangle.FromLTRB(area.Left + 10, top + 10, area.Right - 10, area.Bottom - (m.ShowLegend ? Font.Height + 14 : 10));
			if (plot.Width <= 0 || plot.Height <= 0)
			{
				return;
			}

			// The range covers only the minimum, maximum, lower, upper and expected value of each
			// result, skipping NaN and infinite values; boxes, confidence intervals and
			// observations outside it are not counted.
			double low = double.MaxValue, high = double.MinValue;
			foreach (object result in results)
			{
				foreach (string name in new[] { m.Minimum, m.Maximum, m.Lower, m.Upper, m.ExpectedValue })
				{
					double? v = m.ReadValue(result, name);
					if (v.HasValue && !double.IsNaN(v.Value) && !double.IsInfinity(v.Value))
					{
						low = Math.Min(low, v.Value);
						high = Math.Max(high, v.Value);
					}
				}
			}

			object selectedItem = TargetsComboBoxEdit.SelectedItem;
			// The selected item's own limits widen the range only while bounds are shown.
			double? itemUpper = m.ShowBounds ? m.ReadValue(selectedItem, UpperBound) : null;
			double? itemLower = m.ShowBounds ? m.ReadValue(selectedItem, LowerBound) : null;
			foreach (double? limit in new[] { itemUpper, itemLower })
			{
				if (limit.HasValue)
				{
					low = Math.Min(low, limit.Value);
					high = Math.Max(high, limit.Value);
				}
			}

			// Still true only when no finite value was found, and then nothing is drawn.
			if (low > high)
			{
				return;
			}

			// With low 10 and high 30 at zoom 1: span 20, centre 20, padded span 22 and low 9, so
			// 30 lands at 21/22 of the height. A single value gets span 1.0, padded to 1.1.
			double span = high > low ? high - low : 1.0;
			double centre = (high + low) / 2;
			span = span * 1.1 / m.Zoom;
			low = centre - span / 2;
			bool rotated = m.ShowSMORERotated;
			Func<double, float> along = v => rotated
				? (float)(plot.Left + (v - low) / span * plot.Width)
				: (float)(plot.Bottom - (v - low) / span * plot.Height);

			if (m.ShowGridLines)
			{
				using (var grid = new Pen(Color.Gainsboro))
				{
					// Eleven lines, at both edges and every tenth of the span.
					for (int i = 0; i <= 10; i++)
					{
						float p = along(low + span * i / 10);
						if (rotated) graphics.DrawLine(grid, p, plot.Top, p, plot.Bottom);
						else graphics.DrawLine(grid, plot.Left, p, plot.Right, p);
					}
				}
			}

			// The selected item's limits are drawn solid across the whole plot; each result's own
			// limits are drawn dotted further down.
			using (var boundPen = new Pen(Color.Firebrick, 1.5f))
			{
				foreach (double? limit in new[] { itemUpper, itemLower })
				{
					if (!limit.HasValue) continue;
					float p = along(limit.Value);
					if (rotated) graphics.DrawLine(boundPen, p, plot.Top, p, plot.Bottom);
					else graphics.DrawLine(boundPen, plot.Left, p, plot.Right, p);
				}
			}

			// Each result gets an equal slot, and its box is half a slot wide. With a width of 400
			// and 4 results, the slot is 100, the second box centres at left + 150 and half is 25.
			float slot = (rotated ? plot.Height : plot.Width) / (float)results.Count;
			PointF? lastMean = null;
			for (int index = 0; index < results.Count; index++)
			{
				object result = results[index];
				float middle = (rotated ? plot.Top : plot.Left) + slot * (index + 0.5f);
				float half = slot * 0.25f;
				object colour = PlotModel.ReadMember(result, m.LineColor);
				// An empty or missing colour gives SteelBlue, and a result flagged by BadResult is
				// drawn gray whatever its colour.
				Color color = colour is Color c && !c.IsEmpty ? c : Color.SteelBlue;
				if (PlotModel.ReadMember(result, m.BadResult) is bool bad && bad)
				{
					color = Color.Gray;
				}
				using (var pen = new Pen(color, 1.5f))
				using (var fill = new SolidBrush(Color.FromArgb(60, color)))
				{
					// Draws a box between two values, skipped when either is missing; Min and Max
					// allow either order. Its label is for the to value, placed right of the box.
					Action<double?, double?, float, SMOREViewBase.ChartSeriesKey> span2 = (from, to, width, part) =>
					{
						if (!from.HasValue || !to.HasValue) return;
						float a = along(from.Value), b = along(to.Value);
						RectangleF box = rotated
							? RectangleF.FromLTRB(Math.Min(a, b), middle - width, Math.Max(a, b), middle + width)
							: RectangleF.FromLTRB(middle - width, Math.Min(a, b), middle + width, Math.Max(a, b));
						graphics.FillRectangle(fill, box);
						graphics.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
						if (m.ShowLabels || m.ShowValues)
						{
							string text = LabelFor(part, result, to.Value);
							if (!string.IsNullOrEmpty(text))
								graphics.DrawString(text, Font, Brushes.Black, box.Right + 2, box.Top);
						}
					};
					// Draws a tick of twice the given half-width across the slot centre, with its
					// label beside it.
					Action<double?, float, SMOREViewBase.ChartSeriesKey> mark = (value, width, part) =>
					{
						if (!value.HasValue) return;
						float p = along(value.Value);
						if (rotated) graphics.DrawLine(pen, p, middle - width, p, middle + width);
						else graphics.DrawLine(pen, middle - width, p, middle + width, p);
						if (m.ShowLabels || m.ShowValues)
						{
							string text = LabelFor(part, result, value.Value);
							if (!string.IsNullOrEmpty(text))
								graphics.DrawString(text, Font, Brushes.Black, rotated ? p : middle + width + 2, rotated ? middle + width : p);
						}
					};

					double? min = m.ReadValue(result, m.Minimum), max = m.ReadValue(result, m.Maximum);
					// The whisker line needs both ends; each end gets a tick of half the box
					// half-width.
					if (min.HasValue && max.HasValue)
					{
						float a = along(min.Value), b = along(max.Value);
						if (rotated) graphics.DrawLine(pen, a, middle, b, middle);
						else graphics.DrawLine(pen, middle, a, middle, b);
						mark(min, half / 2, SMOREViewBase.ChartSeriesKey.MinMax);
						mark(max, half / 2, SMOREViewBase.ChartSeriesKey.MinMax);
					}

					double? median = m.ReadValue(result, m.Median);
					// The upper box labels the upper percentile and the lower box labels the
					// median, since span2 labels its to value.
					span2(median, m.ReadValue(result, m.UpperPercentile), half, SMOREViewBase.ChartSeriesKey.TopBox);
					span2(m.ReadValue(result, m.LowerPercentile), median, half, SMOREViewBase.ChartSeriesKey.BottomBox);
					if (m.ShowConfidenceIntervals)
					{
						// Drawn over the boxes: percentile intervals slightly wider than a box,
						// and the mean interval narrower.
						span2(m.ReadValue(result, m.UpperPercentileConfidenceIntervalStart), m.ReadValue(result, m.UpperPercentileConfidenceIntervalEnd), half * 1.2f, SMOREViewBase.ChartSeriesKey.UpperConfidenceInterval);
						span2(m.ReadValue(result, m.LowerPercentileConfidenceIntervalStart), m.ReadValue(result, m.LowerPercentileConfidenceIntervalEnd), half * 1.2f, SMOREViewBase.ChartSeriesKey.LowerConfidenceInterval);
						span2(m.ReadValue(result, m.AverageConfidenceIntervalStart), m.ReadValue(result, m.AverageConfidenceIntervalEnd), half * 0.6f, SMOREViewBase.ChartSeriesKey.MeanConfidenceInterval);
					}

					double? mean = m.ReadValue(result, m.Mean);
					mark(mean, half * 1.2f, SMOREViewBase.ChartSeriesKey.Mean);
					if (mean.HasValue)
					{
						// Only results with a mean update lastMean, so a line between means skips
						// a result without one and joins its neighbours.
						PointF point = rotated ? new PointF(along(mean.Value), middle) : new PointF(middle, along(mean.Value));
						if (m.ShowLinesBetweenMeans && lastMean.HasValue)
							graphics.DrawLine(pen, lastMean.Value, point);
						lastMean = point;
					}

					if (m.ShowExpectedValue)
					{
						using (var dashed = new Pen(Color.DarkGreen) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
						{
							// The expected value is a dashed tick, wider than the box and without
							// a label.
							double? expected = m.ReadValue(result, m.ExpectedValue);
							if (expected.HasValue)
							{
								float p = along(expected.Value);
								if (rotated) graphics.DrawLine(dashed, p, middle - half * 1.5f, p, middle + half * 1.5f);
								else graphics.DrawLine(dashed, middle - half * 1.5f, p, middle + half * 1.5f, p);
							}
						}
					}

					if (m.ShowBounds)
					{
						using (var bound = new Pen(Color.Firebrick) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
						{
							// Each result's own lower and upper limits, dotted and wider than the
							// box.
							foreach (double? limit in new[] { m.ReadValue(result, m.Lower), m.ReadValue(result, m.Upper) })
							{
								if (!limit.HasValue) continue;
								float p = along(limit.Value);
								if (rotated) graphics.DrawLine(bound, p, middle - half * 1.5f, p, middle + half * 1.5f);
								else graphics.DrawLine(bound, middle - half * 1.5f, p, middle + half * 1.5f, p);
							}
						}
					}

					// Each observation is a 4-pixel dot on the slot centre.
					if (m.ShowObservations && PlotModel.ReadMember(result, m.Observations) is IEnumerable<double> observations)
					{
						foreach (double value in observations)
						{
							float p = along(value);
							if (rotated) graphics.FillEllipse(Brushes.Black, p - 2, middle - 2, 4, 4);
							else graphics.FillEllipse(Brushes.Black, middle - 2, p - 2, 4, 4);
						}
					}
				}

				if (m.ShowLegend)
				{
					// One caption under each slot, cut with an ellipsis to the slot width.
					string caption = Convert.ToString(PlotModel.ReadMember(result, m.LineCaption));
					float x = rotated ? plot.Left + slot * index : middle - slot / 2;
					TextRenderer.DrawText(graphics, caption, Font, new Rectangle((int)x, plot.Bottom + 4, (int)slot, Font.Height + 4), ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis);
				}
			}
		}
	}
}
