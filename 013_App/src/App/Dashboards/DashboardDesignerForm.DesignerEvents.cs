/*
 * Hosts a DevExpress dashboard designer that edits a dashboard kept in memory as XML bytes rather
 * than opened from or saved to files. The constructor wires the designer events, removes the new,
 * open and save-as ribbon links, registers the Sankey and Gantt custom items and adds an axis
 * scale settings button. The caller supplies DataProvider and a list of data source names:
 * ApplyDataSourceNames prunes unused sources and adds or refreshes object sources from the
 * provider, and OnDataLoading feeds the same provider's objects at load time. Saving writes the
 * layout into layoutData, read through DashboardBytes. Chart axis settings live in the chartItems
 * dictionary keyed by item component name; they are edited through a dialog and reapplied whenever
 * a chart control updates.
 */
#region Using Directives

    using System.Collections.Generic;
    using System;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;
    using Dorvetec.Containers;
    using DevExpress.DashboardWin;
    using Dorvetec.Controls;
    using DevExpress.XtraBars.Ribbon;
    using DevExpress.DashboardCommon;
    using DevExpress.XtraCharts;
    using DevExpress.DashboardWin.Bars;
    using System.Linq;
    using DevExpress.XtraBars;
    using DevExpress.DataAccess.DataFederation;
    using DevExpress.DataAccess;
    using System.ComponentModel;
    using DevExpress.Utils;
    using System.IO;
    using DevExpress.Charts.Native;
    using App.Grid.TimeEditors;
    using App.Editors;
using DevExpress.Drawing;
using App.Resources;

#endregion

namespace App.Dashboards
{
	internal partial class DashboardDesignerForm : XtraForm
    {
		#region Constructor

		// Initializes a new instance of the DashboardDesignerForm class.
		public DashboardDesignerForm() {
			InitializeComponent();

			// Database credentials entered in the SQL data source wizard are never kept with the
			// dashboard.
			designer.DataSourceWizard.SqlWizardSettings.DatabaseCredentialsSavingBehavior = DevExpress.DataAccess.Wizard.SensitiveInfoSavingBehavior.Never;

			// Creating and opening are marked handled below, so the designer's own new and open
			// actions do nothing. Saving is redirected to memory.
			designer.DashboardCreating += OnDashboardCreating;
			designer.DashboardOpening += OnDashboardOpening;
			designer.DashboardClosing += OnDashboardClosing;
			designer.DashboardSaving += OnDashboardSaving;
			designer.DataLoading += OnDataLoading;
			designer.DashboardLoaded += OnDashboardLoaded;
			designer.DashboardItemControlUpdated += OnDashboardItemControlUpdated;

			// Relative Excel paths are resolved before each fill; see OnExcelDataSourceBeforeFill.
			designer.AsyncExcelDataSourceBeforeFill += OnExcelDataSourceBeforeFill;

			// Only the remaining save link is left in the file group, and it ends in
			// OnDashboardSaving.
			fileGroup.ItemLinks.Remove(fileNewItem);
			fileGroup.ItemLinks.Remove(fileOpenItem);
			fileGroup.ItemLinks.Remove(fileSaveAsItem);

			// Each custom item's metadata type is registered with the static Dashboard registry,
			// and its attacher is then bound to this designer.
			var sankey = new SankeyItemAttacher();
			DevExpress.DashboardCommon.Dashboard.CustomItemMetadataTypes.Register<SankeyItemMetadata>();
			sankey.AttachDesigner(designer);
			var gantt = new GanttItemAttacher();
			DevExpress.DashboardCommon.Dashboard.CustomItemMetadataTypes.Register<GanttItemMetadata>();
			gantt.AttachDesigner(designer);
			// The button opens the axis dialog in OnAxisScaleSettingsClick for the selected chart
			// item.
			var barButtonItem = new DevExpress.XtraBars.BarButtonItem {
				Caption = "Axis Scale Settings"
			};
			barButtonItem.ItemClick += OnAxisScaleSettingsClick;
			barButtonItem.ImageOptions.SvgImage = ImageResources.ChartAxesScaleSettings;
			chartLayoutGroup.ItemLinks.Add(barButtonItem);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Holds the XML written by the most recent successful SaveDashboard call.
		/// </summary>
		public byte[] DashboardBytes {
			get { return layoutData; }
		}

		// Gets or sets a value indicating whether the dashboard's content has been changed and has to be saved.
		private bool GetDashboardModified() {
			return dashboardModified;
		}

		/// <summary>
		/// Set to true by axis changes from the dialog or from reapplied chart items. Set to false
		/// after a successful save. OnDashboardClosing combines it with the designer's own flag.
		/// </summary>
		private void SetDashboardModified(bool value) {
			dashboardModified = value;
		}

		/// <summary>
		/// The dictionary is kept by reference, so axis edits stored by OnAxisScaleSettingsClick
		/// are visible to the caller's instance.
		/// </summary>
		public void SetChartItems(Dictionary<string, DashboardChartItem> chartItems) {
			this.chartItems = chartItems;
		}

		/// <summary>
		/// A rooted path is left as is. For a relative name such as data.xlsx, the code prefixes
		/// the model directory from SetDashboardFile, or the desktop folder when none is set.
		/// </summary>
		void OnExcelDataSourceBeforeFill(object sender, ExcelDataSourceBeforeFillEventArgs e) {
			if(!Path.IsPathRooted(e.FileName))
				e.FileName = Path.Combine(CurrentFilePath ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop), e.FileName);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Func<string, object> DataProvider {
			get { return dataProvider; }
			set { dataProvider = value; }
		}

		#endregion

		public void SetTitle(string newTitle) {
			this.Text = newTitle;
		}

		/// <summary>
		/// Only the directory of the given path is stored. It becomes the base for relative Excel
		/// files and for the wizard customizer.
		/// </summary>
		public void SetDashboardFile(string originalModelPath) {
			CurrentFilePath = Path.GetDirectoryName(originalModelPath);
			designer.DataSourceWizardCustomizationService = new WizardCustomizer(CurrentFilePath);
		}
		public string GetDefaultFolder() {
			return CurrentFilePath;
		}
		#region Methods

		// Updates names in the Data Sources list.
		public void SetDataSourceNames(IEnumerable<string> values) {
			// The names are copied so they can be reapplied to each later loaded dashboard through
			// OnDashboardLoaded. They take effect at once only if a dashboard is already open.
			this.pendingDataSourceNames = values.ToArray();
			if(designer.Dashboard != null)
				ApplyDataSourceNames(this.pendingDataSourceNames, designer.Dashboard);
		}

		/// <summary>
		/// All changes happen between BeginUpdate and EndUpdate. The finally block ends the update
		/// even if dataProvider throws.
		/// </summary>
		void ApplyDataSourceNames(string[] values, Dashboard dashboard) {
			var notifyingDataSources = dashboard.DataSources;
			try {
				notifyingDataSources.BeginUpdate();

				// Retain only data sources employed in dashboard items.
				var items = new HashSet<IDashboardDataSource>();
				// Only data-bound items contribute their source. Sources referenced by no item are
				// candidates for removal.
				foreach(DashboardItem item in dashboard.Items) {
					DataDashboardItem dataItem = item as DataDashboardItem;
					if(dataItem != null) {
						items.Add(dataItem.DataSource);
					}
				}

				// Retain data sources employed in federations.
				foreach(DashboardFederationDataSource federation in dashboard.DataSources.Where<IDashboardDataSource>(f => f is DashboardFederationDataSource).OfType<DashboardFederationDataSource>()) {
					foreach(Source source in federation.Sources) {
						var dataSource = source.DataSource as IDashboardDataSource;
						if(dataSource != null) {
							items.Add(dataSource);
						}
					}
				}

				// Remove data sources that are not in use.
				for(int ii = dashboard.DataSources.Count - 1; ii >= 0; ii--) {
					if(!items.Contains(dashboard.DataSources[ii])) {
						dashboard.DataSources.RemoveAt(ii);
					}
				}

				// Replace or add the specified data sources (objects).
				foreach(string name in values) {
					 // A null provider result skips the name. A source with a matching
					 // ComponentName gets its Data replaced; otherwise a new object source is
					 // added. A duplicate name finds the source added on its first pass and only
					 // resets its data.
					 object obj = dataProvider(name);
					if(obj != null) {
						var dashboardDataSource = dashboard.DataSources.FirstOrDefault(ds => ds.ComponentName == name);
						if(dashboardDataSource == null) {
							var objectSource = new DashboardObjectDataSource(name, obj);
							dashboard.DataSources.Add(objectSource);
						} else {
							dashboardDataSource.Data = obj;
						}
					}
				}
			} finally {
				notifyingDataSources.EndUpdate();
			}
		}

		protected override void OnShown(EventArgs e) {
			base.OnShown(e);
			// BeginInvoke queues the call, so it runs after the Shown processing completes rather
			// than inside it.
			BeginInvoke(new MethodInvoker(ApplySelectedDataSource));
		}
		#endregion
		#region Event Handling
		// Loads a dashboard from a stream.
		public void LoadDashboard(Stream stream) {
			// After loading, the join conditions of the data sources are rewritten. The selected
			// item's data source is remembered if the selection is data-bound.
			DeserializationSettings.InvokeTrusted(() => designer.LoadDashboard(stream));
			DashboardChartHelpers.RewriteJoinConditions(designer.Dashboard.DataSources);
			if(designer.SelectedDashboardItem is DataDashboardItem s)
				dashboardDataSource = s.DataSource;
		}

		// Handles the DashboardClosing event.
		void OnDashboardClosing(System.Object sender, DashboardClosingEventArgs e) {
			// The prompt appears if either the designer or the axis code marked changes. Only Yes
			// saves. Cancel behaves like No, because nothing here cancels the close.
			if(e.IsDashboardModified || GetDashboardModified()) {
				e.IsDashboardModified = false;
				if(MessageBox.Show("Do you want to save changes to dashboard?", "Dashboard Designer", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
					SaveDashboard(e.Dashboard);
			}
		}

		// Handles the DashboardLoaded event.
		void OnDashboardLoaded(System.Object sender, DashboardLoadedEventArgs e) {
			// Applies names set by SetDataSourceNames before this dashboard finished loading.
			if(pendingDataSourceNames != null)
				ApplyDataSourceNames(pendingDataSourceNames, e.Dashboard);
		}

		/// <summary>
		/// When a chart item's control is rebuilt, any stored axis settings for that item are
		/// reapplied using the item's current argument values, and the dashboard is flagged as
		/// changed.
		/// </summary>
		void OnDashboardItemControlUpdated(object sender, DashboardItemControlEventArgs e) {
			ChartControl chartControl = e.ChartControl as ChartControl;
			if (chartControl != null && this.chartItems != null && this.chartItems.Count > 0) {
				DashboardChartItem dashboardChartItem = null;
				if (this.chartItems.TryGetValue(e.DashboardItemName, out dashboardChartItem)) {
					this.SetDashboardModified(true);
					DashboardChartHelpers.ApplyAxisSettings(dashboardChartItem, chartControl, DashboardChartHelpers.GetArgumentAxisValues(this.designer.GetItemData(e.DashboardItemName), chartControl));
				}
			}
		}

		void OnDataLoading(System.Object sender, DevExpress.DashboardCommon.DataLoadingEventArgs e) {
			// When the provider returns null, e.Data is left as the designer set it.
			object objectSourceData = this.dataProvider(e.DataSourceName);
			if(objectSourceData != null) {
				e.Data = objectSourceData;
			}
		}
		/// <summary>
		/// Marking the event handled suppresses the designer's default open behavior.
		/// </summary>
		void OnDashboardOpening(System.Object sender, DashboardOpeningEventArgs e) {
			e.Handled = true;
		}

		// Handles the DashboardCreating event.
		void OnDashboardCreating(System.Object sender, DashboardCreatingEventArgs e) {
			e.Handled = true;
		}
		#endregion

		/// <summary>
		/// Returns false on any exception. SaveDashboard serializes before assigning, so a failed
		/// save leaves layoutData and the modified flag unchanged.
		/// </summary>
		bool SaveDashboard(Dashboard dashboard) {
			try {
				using(var stream = new MemoryStream()) {
					dashboard.SaveToXml(stream);
					this.layoutData = stream.ToArray();
					this.SetDashboardModified(false);
				}

				return true;
			}
			catch { return false; }
		}

		// Handles the DashboardSaving event.
		void OnDashboardSaving(System.Object sender, DashboardSavingEventArgs e) {
			// Handled stops the designer from saving to a file, and Saved reports whether the
			// in-memory save succeeded.
			e.Saved = this.SaveDashboard(e.Dashboard);
			e.Handled = true;
		}

		/// <summary>
		/// Snapshots the primary X axis and the secondary Y axis named like the pane. If no such Y
		/// axis exists, the Y fields keep their defaults. Returns null for non-XY diagrams.
		/// </summary>
		DashboardChartItem CreateChartItem(XYDiagram diagram, string paneName) {
			if(diagram == null) {
				return null;
			}
			DashboardChartItem chartItem = new DashboardChartItem();
			chartItem.XAxis.WholeRangeAuto = diagram.AxisX.WholeRange.Auto;
			chartItem.XAxis.MinWholeRange = diagram.AxisX.WholeRange.MinValue;
			chartItem.XAxis.MaxWholeRange = diagram.AxisX.WholeRange.MaxValue;
			chartItem.XAxis.VisualRangeAuto = diagram.AxisX.VisualRange.Auto;
			chartItem.XAxis.MinVisualRange = diagram.AxisX.VisualRange.MinValue;
			chartItem.XAxis.MaxVisualRange = diagram.AxisX.VisualRange.MaxValue;	
			chartItem.XAxis.MinorTicks = diagram.AxisX.Tickmarks.MinorVisible;
			chartItem.XAxis.MinorLength = diagram.AxisX.Tickmarks.MinorLength;
			chartItem.XAxis.MinorThickness = diagram.AxisX.Tickmarks.MinorThickness;
			chartItem.XAxis.Minorcount = diagram.AxisX.MinorCount;
			chartItem.XAxis.MajorTicks = diagram.AxisX.Tickmarks.Visible;
			chartItem.XAxis.MajorLength = diagram.AxisX.Tickmarks.Length;
			chartItem.XAxis.MajorThickness = diagram.AxisX.Tickmarks.Thickness;
			chartItem.XAxis.CrossAxis = diagram.AxisX.Tickmarks.CrossAxis;
			chartItem.YAxis.PaneName = paneName;
			SecondaryAxisY axisByName = diagram.SecondaryAxesY.GetAxisByName(paneName);
			if(axisByName != null) {
				chartItem.YAxis.WholeRangeAuto = axisByName.WholeRange.Auto;
				chartItem.YAxis.MinWholeRange = axisByName.WholeRange.MinValue;
				chartItem.YAxis.MaxWholeRange = axisByName.WholeRange.MaxValue;
				chartItem.YAxis.VisualRangeAuto = axisByName.VisualRange.Auto;
				chartItem.YAxis.MinVisualRange = axisByName.VisualRange.MinValue;
				chartItem.YAxis.MaxVisualRange = axisByName.VisualRange.MaxValue;
				chartItem.YAxis.MinorTicks = axisByName.Tickmarks.MinorVisible;
				chartItem.YAxis.MinorLength = axisByName.Tickmarks.MinorLength;
				chartItem.YAxis.MinorThickness = axisByName.Tickmarks.MinorThickness;
				chartItem.YAxis.Minorcount = axisByName.MinorCount;
				chartItem.YAxis.MajorTicks = axisByName.Tickmarks.Visible;
				chartItem.YAxis.MajorLength = axisByName.Tickmarks.Length;
				chartItem.YAxis.MajorThickness = axisByName.Tickmarks.Thickness;
				chartItem.YAxis.CrossAxis = axisByName.Tickmarks.CrossAxis;
			}
			// Each axis is compared to a fresh DashboardChartItemAxis. Any difference in tick or
			// auto-range settings clears IsDefault; min and max range values are not compared.
			DashboardChartItemAxis axis = new DashboardChartItemAxis();
			if(chartItem.YAxis.CrossAxis != axis.CrossAxis
				|| chartItem.YAxis.MajorLength != axis.MajorLength
				|| chartItem.YAxis.MajorThickness != axis.MajorThickness
				|| chartItem.YAxis.Minorcount != axis.Minorcount
				|| chartItem.YAxis.MinorLength != axis.MinorLength
				|| chartItem.YAxis.MinorThickness != axis.MinorThickness
				|| chartItem.YAxis.MajorTicks != axis.MajorTicks
				|| chartItem.YAxis.MinorTicks != axis.MinorTicks
				|| chartItem.YAxis.VisualRangeAuto != axis.VisualRangeAuto
				|| chartItem.YAxis.WholeRangeAuto != axis.WholeRangeAuto) {
				chartItem.YAxis.IsDefault = false;
			}
			if(chartItem.XAxis.CrossAxis != axis.CrossAxis
				|| chartItem.XAxis.MajorLength != axis.MajorLength
				|| chartItem.XAxis.MajorThickness != axis.MajorThickness
				|| chartItem.XAxis.Minorcount != axis.Minorcount
				|| chartItem.XAxis.MinorLength != axis.MinorLength
				|| chartItem.XAxis.MinorThickness != axis.MinorThickness
				|| chartItem.XAxis.MajorTicks != axis.MajorTicks
				|| chartItem.XAxis.MinorTicks != axis.MinorTicks
				|| chartItem.XAxis.VisualRangeAuto != axis.VisualRangeAuto
				|| chartItem.XAxis.WholeRangeAuto != axis.WholeRangeAuto) {
				chartItem.XAxis.IsDefault = false;
			}
			return chartItem;
		}

		private void OnAxisScaleSettingsClick(object sender, ItemClickEventArgs e) {
			// The method returns quietly if the selection is not a chart, or if the chart has no
			// control, no pane, no XY diagram or no series.
			ChartDashboardItem dashboardItem = designer.SelectedDashboardItem as ChartDashboardItem;
			if(dashboardItem != null) {
				ChartControl chartControl = designer.GetUnderlyingControl(dashboardItem.ComponentName) as ChartControl;
				if(chartControl == null) {
					return;
				}
				ChartPane chartPane = dashboardItem.Panes.FirstOrDefault();
				if(chartPane == null) {
					return;
				}
				DashboardChartItem cachedOptions = CreateChartItem(chartControl.Diagram as XYDiagram, chartPane.Name);
				if(cachedOptions == null) {
					return;
				}
				// The first series supplies the argument and value scale types for the editor.
				ISeries s = chartControl.Series.FirstOrDefault();
				if (s == null) {
					return;
				}
				// The argument values are computed once and reused both by the editor and when
				// applying the result.
				var list = DashboardChartHelpers.GetArgumentAxisValues(designer.GetItemData(dashboardItem.ComponentName), chartControl);
				using (var chartOptionsControl = new DashboardChartAxisSettingsEditor(cachedOptions, dashboardItem.Panes.Select(p => p.Name).ToList(), s.ArgumentScaleType, s.ValueScaleType, 
					list, null)) {
					string message = string.Format("Axis Scale Options - {0}", dashboardItem.Name);

                    XtraDialogArgs args = new XtraDialogArgs(null, null, chartOptionsControl, message, 
                        new System.Windows.Forms.DialogResult[] {
                        System.Windows.Forms.DialogResult.OK,
                        System.Windows.Forms.DialogResult.Cancel
                    },
                    0, DefaultBoolean.Default, MessageBeepSound.Default);
                    args.Showing += OnDialogShowing;
                    // Only OK stores the edited item under the component name, applies it to the
                    // live chart and marks the dashboard as changed.
                    if (XtraDialog.Show(args) == DialogResult.OK) {
						this.SetDashboardModified(true);
						this.chartItems[dashboardItem.ComponentName] = chartOptionsControl.ChartItem;
						DashboardChartHelpers.ApplyAxisSettings(chartOptionsControl.ChartItem, chartControl, list);
					}
				}
			}
		}

		private void OnDialogShowing(object sender, XtraMessageShowingArgs e) {
			// Removing the control box leaves the OK and Cancel buttons as the way to close the
			// dialog.
			e.Form.ControlBox = false;
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
