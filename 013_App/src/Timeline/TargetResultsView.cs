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
		/// Null until Analysis is assigned; every handler below checks for null or relies on the
		/// setter having run.
		/// </summary>
		private App.Elements2.TargetResultsView _definition;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public App.Elements2.TargetResultsView Analysis
		{
			get { return _definition; }
			set
			{
				// Detach from the previous definition before switching so its change events stop
				// redrawing this view and the combo no longer binds its targets.
				if (_definition != null)
				{
					smoreView1.TargetsComboBoxEdit.DataSource = null;
					_definition.RemoveChangeHandler(OnDefinitionChanged);
				}

				// Assigning null leaves the view unbound: the combo has no data source and no
				// change handler is attached.
				_definition = value;

				if (_definition != null)
				{
					smoreView1.TargetsComboBoxEdit.DataSource = _definition.GetBoundTargets();
					_definition.AddChangeHandler(OnDefinitionChanged);
				}
			}
		}

		/// <summary>
		/// Any change to the bound definition rebuilds the whole plot model.
		/// </summary>
		private void OnDefinitionChanged(object sender, EventArgs e)
		{
			smoreView1.UpdatePlotModel();
		}

		public TargetResultsView(CommandManager commandManager)
		{
			InitializeComponent();
			commandBinder.CommandManager = commandManager;
			// The chart calls back with the selected combo item; results come from whichever
			// definition is bound at that moment.
			smoreView1.ResultsSelector = GetTargetResults;
			smoreView1.FormatValue = (value, item) => App.Elements2.TargetResultsView.FormatValue(item as TableTarget, value);
			smoreView1.TargetsComboBoxEdit.Label.Text = ImageResources.TargetResultsComboBoxLabel;
			smoreView1.NoResults = ImageResources.NoTargetsDefined;
			smoreView1.ModelView.AutoScale = true;
			smoreView1.ModelView.ShowGridLines = true;
			smoreView1.ModelView.ShowNotes = false;
			smoreView1.ModelView.ShowValues = true;
			smoreView1.ModelView.ShowLegend = true;
			// Each resolver turns a lambda into a property name, so renaming a property on the
			// target or result type keeps these bindings in step.
			smoreView1.TargetsComboBoxEdit.ValueMember = Resources.PropertyNameResolver<TableTarget>.A<string>(t=>t.FullPathName);
			smoreView1.ValueSelector = Resources.PropertyNameResolver<TableTarget>.A<string>(t => t.TargetNameWithUnits);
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
			smoreView1.ModelView.Observations = Resources.PropertyNameResolver<TargetSMOREResult>.A<IEnumerable<double>>(r => r.Observations);
			smoreView1.ModelView.LineCaption = Resources.PropertyNameResolver<TargetSMOREResult>.A<string>(r => r.Description);
			smoreView1.ModelView.LineColor = Resources.PropertyNameResolver<TargetSMOREResult>.A<Color>(r => r.DescriptionColor);
			smoreView1.ModelView.Tag = Resources.PropertyNameResolver<TargetSMOREResult>.A<string>(r => r.RowIdentifier);
		}

		/// <summary>
		/// Raised for each chart point; a null label from the definition keeps the chart's own
		/// label.
		/// </summary>
		private void OnValueSelector(object sender, ChartView.ChartPointEventArgs e)
		{
			if (_definition == null) return;

			var series = ChartView.ToSeriesKey(e.GetSeriesItem());
			string label = _definition.BuildLabel(series, e.GetValue() as TargetSMOREResult);
			if (label != null)
			{
				e.SetLabel(label);
			}
		}

		private object GetTargetResults(object item)
		{
			// A non-target item becomes null here and is passed to GetResults as null.
			TableTarget target = item as TableTarget;
			if (_definition != null)
			{
				return _definition.GetResults(target);
			}
			// No definition bound means no results, which the chart shows as the NoResults text.
			return null;
		}

		#region IPlotOptions Implementation Methods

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
		public bool AutoScale
		{
			get { return smoreView1.ModelView.AutoScale; }
			set
			{
				// Unlike the other options, autoscale changes the axes, so the plot model is
				// rebuilt straight away.
				smoreView1.ModelView.SetAutoScale(value);
				smoreView1.UpdatePlotModel();
			}
		}

		/// <summary>
		/// Each read renders a new image; the caller owns and must dispose it.
		/// </summary>
		public Image PlotImage
		{
			get
			{
				using (var plotStream = new MemoryStream())
				{
					using (var image = SkiaSharp.SKImage.FromBitmap(smoreView1.ModelView.GetPlotModelAsBitmap()))
					{
						// PNG is lossless, so the quality value of 100 has no effect on the
						// output.
						image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).SaveTo(plotStream);
						// Rewind so Image.FromStream reads from the first byte instead of the end
						// of the written data.
						plotStream.Seek(0, SeekOrigin.Begin);
					}

					// The image is decoded while the stream is still open, since GDI+ images read
					// lazily from their source stream.
					return Image.FromStream(plotStream);
				}
			}
		}

		public void ZoomIn()
		{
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

		public bool IsZoomed => smoreView1.ModelView.IsPlotZoomed();

		#endregion
	}
}
