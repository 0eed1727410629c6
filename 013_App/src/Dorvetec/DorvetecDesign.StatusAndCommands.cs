/*
 * Keeps the main form's status, tool windows and commands in step with the session. Panel titles
 * fall back to resource defaults when no text is given. Show and hide calls keep a count per tool
 * control, and every such call queues a dock refresh. Control adapters are registered on the
 * command manager, and ribbon items are bound to commands through callbacks that change captions,
 * glyphs and chart icons when a command's value changes. Command states are pushed to all items on
 * application idle and on each view refresh. The dock layout is saved and restored through a
 * temporary XML file.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DevExpress.Images;
using DevExpress.Utils.Menu;
using DevExpress.Utils.Taskbar;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraNavBar;
using DevExpress.XtraTab;
using DevExpress.XtraTab.Buttons;
using Dorvetec.Subdermal;
using EvlaRex;
using App;
using App.Adapters2;
using App.ChartHosting;
using App.Dashboards;
using App.Editors;
using App.Grid.TimeEditors;
using App.Resources;
using Commands;
using Engine;
using Timeline;

namespace Dorvetec
{
    public partial class DorvetecDesign : DevExpress.XtraBars.Ribbon.RibbonForm, IMessageFilter
    {
		/// <summary>
		/// Only null picks the plain title; any other string, an empty one included, is formatted
		/// into the title text.
		/// </summary>
		private void SetStatusText(string fileName)
		{
			this.statusPanel.Text = fileName != null
				? string.Format(ImageResources.TraceWindowTitle_WithStatus, fileName)
				: ImageResources.TraceWindowTitle;
		}
		/// <summary>
		/// The titled panels follow one rule: a non-null title is shown as given, and null restores
		/// the resource default, so callers reset a panel by passing null.
		/// </summary>
		private void SetOutputText(string title)
		{
			this.outputPanel.Text = title != null
				? title
				: ImageResources.OutputPanelTitle();
		}
		private void SetErrorText(string title)
		{
			this.errorPanel.Text = title != null
				? title
				: ImageResources.ErrorPanelTitle();
		}
		private void SetLibraryText(string func)
		{
			this.standardLibraryPanel.Text = func != null
				? func
				: ImageResources.ObjectListWindowTitle;
		}
		private void SetProgressText(string objectName)
		{
			// The object name is formatted into the progress title, so a name such as "Pump1"
			// fills the format's placeholder. With no name the title has no object part.
			this.progressPanel.Text = objectName != null
				? string.Format(ImageResources.ProgressPanelTitleFormat(), objectName)
				: ImageResources.ProgressPanelTitle();
		}
		private void SetPropertiesText(string title)
		{
			this.propertiesPanel.Text = title != null
				? title
				: ImageResources.OutputWindowTitle;
		}
		/// <summary>
		/// Keeps a show count per known tool control. A negative count restarts at 1 rather than
		/// being incremented, so extra hides made earlier do not leave a control counted as hidden
		/// after it is shown again.
		/// </summary>
		private void TrackControlShown(Control control, bool pIsRed)
		{
			if (control == this.traceView)
			{
				// Example: a count of -2 becomes 1, 0 becomes 1, and 3 becomes 4.
				this.traceViewRefs = this.traceViewRefs < 0 ? 1 : this.traceViewRefs + 1;
			}
			else if (control == this.chartView)
			{
				this.chartViewRefs = this.chartViewRefs < 0 ? 1 : this.chartViewRefs + 1;
				// Each show overwrites the chart's visible flag with the caller's value, so the
				// last show wins.
				this.chartViewVisible = pIsRed;
			}
			else if (control == this.toolboxPanel)
			{
				this.toolboxPanelRefs = this.toolboxPanelRefs < 0 ? 1 : this.toolboxPanelRefs + 1;
			}
			else if (control == this.propertyPanel)
			{
				this.propertyPanelRefs = this.propertyPanelRefs < 0 ? 1 : this.propertyPanelRefs + 1;
			}
			else if (control == this.objectTree)
			{
				this.objectTreeRefs = this.objectTreeRefs < 0 ? 1 : this.objectTreeRefs + 1;
			}
			else if (control == this.documentView)
			{
				this.documentViewRefs = this.documentViewRefs < 0 ? 1 : this.documentViewRefs + 1;
			}
			else if (control == this.messagePanel)
			{
				this.messagePanelRefs = this.messagePanelRefs < 0 ? 1 : this.messagePanelRefs + 1;
			}
			else if (control == this.propertyGrid)
			{
				this.propertyGridRefs = this.propertyGridRefs < 0 ? 1 : this.propertyGridRefs + 1;
				// Unlike the counts, this flag follows only the latest call, so a single show
				// clears it however many hides came before.
				this.propertyGridHidden = false;
			}
			else if (control == this.statusProgress)
			{
				this.statusProgressRefs = this.statusProgressRefs < 0 ? 1 : this.statusProgressRefs + 1;
			}
			// The refresh is queued for every control, including one that matches no branch.
			this.QueueDockRefresh();
		}
		/// <summary>
		/// Hides decrement without a floor, so a hide with no matching show drives a count
		/// negative. TrackControlShown then resets that count to 1.
		/// </summary>
		private void TrackControlHidden(Control control)
		{
			if (control == this.traceView)
			{
				this.traceViewRefs--;
			}
			else if (control == this.chartView)
			{
				this.chartViewRefs--;
				// The flag is cleared only when the count lands exactly on zero. A count that goes
				// from 0 to -1 leaves the flag as it was.
				if (this.chartViewRefs == 0)
				{
					this.chartViewVisible = false;
				}
			}
			else if (control == this.toolboxPanel)
			{
				this.toolboxPanelRefs--;
			}
			else if (control == this.propertyPanel)
			{
				this.propertyPanelRefs--;
			}
			else if (control == this.objectTree)
			{
				this.objectTreeRefs--;
			}
			else if (control == this.documentView)
			{
				this.documentViewRefs--;
			}
			else if (control == this.messagePanel)
			{
				this.messagePanelRefs--;
			}
			else if (control == this.propertyGrid)
			{
				this.propertyGridRefs--;
				// This flag is set on any hide, even while other shows still keep the grid's count
				// above zero.
				this.propertyGridHidden = true;
			}
			else if (control == this.statusProgress)
			{
				this.statusProgressRefs--;
			}
			this.QueueDockRefresh();
		}
		private void SetNavigatorText(string fileName)
		{
			this.navigatorPanel.Text = fileName != null ? fileName : ImageResources.NavigatorPanelTitle();
		}
		private void OnPanelClosing(object sender, DockPanelCancelEventArgs e)
		{
			// Tool panels refuse to close unless the session reports trace as disabled.
			e.Cancel = !this.sessionManager.IsTraceDisabled;
		}
		private void ShowLogMessage(object sender, RenderEngine.StatusEventArgs e)
		{
			// The host log is optional and is skipped when either the host services or their log
			// is null. The message box below still appears.
			if (this.hostServices != null && this.hostServices.Log != null)
				this.hostServices.Log.LogMessage(e.Message);

			// The box is modal and owned by this form, so the event's caller blocks until the user
			// dismisses it.
			MessageBox.Show(this, e.Message, "3D Subsystem", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		private void EnsureHomeControl(object sender, CancelEventArgs e)
		{
			// The units control is built on the first opening only. Later openings find it already
			// in the container and reuse it, along with its selections.
			if (this.popupContainer.Controls.Count == 0)
			{
				this.popupContainer.Controls.Add(new StatusUnitsControl(this.sessionManager.GetCommandDispatcher()));
			}
		}
		private void OnLicenseNotification(object sender, AuthenticationEventArgs e)
		{
			if (this.hostServices != null)
			{
				// Silent events become a passive notification: warnings get the warning kind, and
				// the third argument is true only when the event is not a warning. Other events
				// get an extended notification with the event's caption.
				if (e.IsSilent())
					this.hostServices.StaticViewContainer.DoPassiveNotification(
						sender,
						e.GetShortMessage(),
						!e.IsWarning(),
						e.IsWarning() ? NotificationKind.Warning : NotificationKind.Information,
						null,
						true
						);
				else
					this.hostServices.NotifyInformationExtended(
						"Dorvetec Licensing",
						e.GetShortMessage(),
						e.GetCaption(),
						null
						);
			}
			// The session refresh runs even when no host services exist to show the notification.
			this.sessionManager.RefreshNotification();
		}
		private void RunOnUiThread(Action action)
		{
			// BeginInvoke queues the action on the form's thread and returns at once, so the
			// action runs later, not before this method returns. The form's window handle must
			// exist, or BeginInvoke throws.
			BeginInvoke(new MethodInvoker(() =>
			{
				action();
			}));
		}
		private void WriteConsoleLine(string text)
		{
			Console.WriteLine(text);
		}
		private void WriteConsoleError(string text)
		{
			Console.Error.WriteLine(text);
		}
		/// <summary>
		/// A recent project opens only once the open project may be closed.
		/// </summary>
		private async void OpenRecentProject(string projectPath)
		{
			// As an async void method, the load cannot be awaited by the caller, and an exception
			// from it is raised on the synchronization context rather than returned.
			if (this.sessionManager.CanCloseProject())
				await this.sessionManager.LoadProjectAsync(projectPath, true);
		}
		/// <summary>
		/// A recent place opens the project file dialog in that folder.
		/// </summary>
		private async void OpenRecentFolder(string folderPath)
		{
			await this.sessionManager.OpenFileAsync(folderPath);
		}
		private void OnItemClicked(object sender, ItemClickEventArgs e)
		{
			// Any item click resets the quick access toolbar, whichever item was clicked.
			this.ResetQuickAccessToolbar();
		}
		private bool IsDefaultLink(BarItemLink link)
		{
			return link.Item == this.defaultButton;
		}
		private void OpenModelFile(string projectPath)
		{
			// The file goes into one recent list and its folder into another. For example, a path
			// "C:\Work\a.prj" adds "C:\Work" to the folder list.
			this.modelLoader.AddRecentFile(projectPath);
			this.modelFolderLoader.AddRecentFile(Path.GetDirectoryName(projectPath));
		}
		private void RegisterControlFactories(CommandManager commandManager)
		{
			// Each control type is mapped to the binding that carries command state onto controls
			// of that type. Most bindings are stateless; a few get the session manager or the
			// ribbon control that they need.
			commandManager.RegisterAdapter(typeof(TextEdit), new TextEditBinding());
			commandManager.RegisterAdapter(typeof(ComboBoxEdit), new ComboBoxEditBinding());
			commandManager.RegisterAdapter(typeof(DateEdit), new DateEditBinding());
			commandManager.RegisterAdapter(typeof(CheckEdit), new CheckEditBinding());
			commandManager.RegisterAdapter(typeof(BarEditItem), new BarEditItemBinding(this.sessionManager));
			commandManager.RegisterAdapter(typeof(RadioGroup), new RadioGroupBinding());
			commandManager.RegisterAdapter(typeof(BarCheckItem), new BarCheckItemBinding());
			commandManager.RegisterAdapter(typeof(BarButtonItem), new ButtonBinding());
			commandManager.RegisterAdapter(typeof(SimpleButton), new SimpleButtonBinding());
			commandManager.RegisterAdapter(typeof(BarStaticItem), new RibbonStaticItemBinding(this.ribbonControl));
			commandManager.RegisterAdapter(typeof(ToolStripMenuItem), new ToolStripMenuItemBinding());
			commandManager.RegisterAdapter(typeof(ToolStripSeparator), new SeparatorVisibilityHandler());
			commandManager.RegisterAdapter(typeof(DXMenuItem), new DxMenuItemBinding());
			// Plain and sub menu items share a binding class but get separate instances. The same
			// applies to the two navigation bar types and the two drop-down buttons.
			commandManager.RegisterAdapter(typeof(DXSubMenuItem), new DxMenuItemBinding());
			commandManager.RegisterAdapter(typeof(DorvetecDesign), new FormTextBinding());
			// The category binding is given ConfigureRibbonPage as its callback, which selects the
			// page it is handed.
			commandManager.RegisterAdapter(typeof(RibbonPageCategory), new RibbonCategoryBinding(new Action<RibbonPage>(this.ConfigureRibbonPage)));
			commandManager.RegisterAdapter(typeof(RibbonPage), new RibbonPageBinding());
			commandManager.RegisterAdapter(typeof(RibbonPageGroup), new RibbonPageGroupBinding());
			commandManager.RegisterAdapter(typeof(DockPanel), new DockPanelTextBinding());
			commandManager.RegisterAdapter(typeof(PopupMenu), new PopupMenuBinding());
			commandManager.RegisterAdapter(typeof(ContextMenuStrip), new ContextMenuBinding(this.sessionManager));
			commandManager.RegisterAdapter(typeof(HyperLinkEdit), new HyperLinkBinding());
			commandManager.RegisterAdapter(typeof(CheckedListBoxControl), new CheckedListBinding());
			commandManager.RegisterAdapter(typeof(SplitterPanel), new SplitterPanelBinding());
			commandManager.RegisterAdapter(typeof(XtraTabControl), new TabControlBinding());
			commandManager.RegisterAdapter(typeof(GridHost), new ReadOnlyFlagBinding());
			commandManager.RegisterAdapter(typeof(ListBoxControl), new ListBoxItemsBinding());
			commandManager.RegisterAdapter(typeof(NavBarControl), new NavBarBinding());
			commandManager.RegisterAdapter(typeof(NavigationBarControl), new NavBarBinding());
			commandManager.RegisterAdapter(typeof(DropDownButton), new DropDownTextBinding());
			commandManager.RegisterAdapter(typeof(ModelChangeDropDownButton), new DropDownTextBinding());
			commandManager.RegisterAdapter(typeof(GroupControl), new GroupCaptionBinding());
			commandManager.RegisterAdapter(typeof(LabelControl), new LabelBinding());
			commandManager.RegisterAdapter(typeof(SplitterControl), new SplitterVisibilityBinding());
			commandManager.RegisterAdapter(typeof(PanelControl), new PanelVisibilityBinding());
			commandManager.RegisterAdapter(typeof(BackstageViewButtonItem), new BackstageButtonBinding());
			commandManager.RegisterAdapter(typeof(BackstageViewTabItem), new BackstageTabVisibilityBinding());
			commandManager.RegisterAdapter(typeof(TaskbarAssistant), new TaskbarProgressBinding());
			commandManager.RegisterAdapter(typeof(RecentItemControl), new RecentItemsBinding());
			commandManager.RegisterAdapter(typeof(RecentPinItem), new RecentPinItemBinding());
			commandManager.RegisterAdapter(typeof(CustomHeaderButton), new HeaderButtonBinding());
		}
		private void ConfigureRibbonPage(RibbonPage page)
		{
			this.SelectRibbonPage(page);
		}
		private void OnIdleUpdate(object sender, EventArgs e)
		{
			try
			{
				// The tracing flag and the counter on the render engine are set around DoEvents.
				// The finally block turns tracing off even if a handler run inside DoEvents
				// throws.
				RenderEngine.enableTracing = true;
				RenderEngine.instanceCount++;
				// DoEvents dispatches pending window messages here, so other handlers, this one
				// included, can run before the next steps.
				Application.DoEvents();
			}
			finally
			{
				RenderEngine.enableTracing = false;
			}
			// The state-changed notice is raised before command states are pulled, so the update
			// reads the latest session state.
			this.sessionManager.RaiseStateChanged();
			this.UpdateCommandStates(sender, e);
		}
		private void SetToggleCaption(object objValue)
		{
			// The command value is unboxed as bool, so any other value type throws. True and false
			// each set their own caption and their own pair of small and large glyphs.
			if ((bool)objValue)
			{
				this.toggleButton.Caption = ResourceCatalog.ResourceText2;
				this.toggleButton.Glyph = ResourceCatalog.ResourceImage4;
				this.toggleButton.LargeGlyph = ResourceCatalog.ResourceImage3;
				return;
			}
			this.toggleButton.Caption = ResourceCatalog.ResourceText1;
			this.toggleButton.Glyph = ResourceCatalog.ResourceImage2;
			this.toggleButton.LargeGlyph = ResourceCatalog.ResourceImage1;
		}
		private void SetProgressStopped(object objValue)
		{
			RepositoryItemMarqueeProgressBar marqueeProgressBar = this.marqueeItem.Edit as RepositoryItemMarqueeProgressBar;
			if (marqueeProgressBar != null)
			{
				// Zero stops the marquee; any other integer runs it. For example, 0 gives Stopped
				// true and 1 gives Stopped false.
				bool isStopped = ((int)objValue == 0);
				// The property is written only when the value changes, which spares the editor a
				// redundant update on every idle pass.
				if (marqueeProgressBar.Stopped != isStopped)
				{
					marqueeProgressBar.Stopped = isStopped;
				}
			}
		}
		private void SetRunGlyph(object glyph)
		{
			// A value that is not an Image, null included, leaves the current glyph in place. This
			// rule holds for each of the Set...Glyph handlers that follow.
			Image newGlyph = glyph as Image;
			if (newGlyph != null)
			{
				this.runButton.Glyph = newGlyph;
				// The same image serves as both the small and the large glyph.
				this.runButton.LargeGlyph = this.runButton.Glyph; 
			}
		}
		private void SetStopGlyph(object glyph)
		{
			Image newGlyph = glyph as Image;
			if(newGlyph != null)
			{
				this.stopButton.Glyph = newGlyph;
				this.stopButton.LargeGlyph = this.stopButton.Glyph;
			}
		}
		private void SetPauseGlyph(object glyph)
		{
			Image newGlyph = glyph as Image;
			if(newGlyph != null)
			{
				this.pauseButton.Glyph = newGlyph;
				this.pauseButton.LargeGlyph = this.pauseButton.Glyph;
			}
		}
		private void SetStepGlyph(object glyph)
		{
			Image newGlyph = glyph as Image;
			if(newGlyph != null)
			{
				this.stepButton.Glyph = newGlyph;
				this.stepButton.LargeGlyph = this.stepButton.Glyph;
			}
		}
		private void SetResetGlyph(object glyph)
		{
			Image newGlyph = glyph as Image;
			if(newGlyph != null)
			{
				this.resetButton.Glyph = newGlyph;
				this.resetButton.LargeGlyph = this.resetButton.Glyph;
			}
		}
		private void SetExportGlyph(object glyph)
		{
			Image newGlyph = glyph as Image;
			if (newGlyph != null)
			{
				this.exportButton.Glyph = newGlyph;
				this.exportButton.LargeGlyph = this.exportButton.Glyph;
			}
		}
		private void SetPrintGlyph(object glyph)
		{
			Image newGlyph = glyph as Image;
			if(newGlyph != null)
			{
				this.printButton.Glyph = newGlyph;
				this.printButton.LargeGlyph = this.printButton.Glyph;
			}
		}
		private void SetViewGlyph(object glyph)
		{
			Image newGlyph = glyph as Image;
			if(newGlyph != null)
			{
				this.viewButton.Glyph = newGlyph;
				this.viewButton.LargeGlyph = this.viewButton.Glyph;
			}
		}
		private void SetLayoutGlyph(object objValue)
		{
			// The value is unboxed as the Gantt time range mode. Each listed mode sets its own
			// small and large icon pair, and any other mode leaves the button unchanged.
			switch( (GanttControllerBase.TimeRangeMode)objValue )
			{
				case GanttControllerBase.TimeRangeMode.Day:
					this.layoutButton.Glyph = MenuIconCatalog.MenuIcon2;
					this.layoutButton.LargeGlyph = MenuIconCatalog.MenuIcon1;
					return;
				case GanttControllerBase.TimeRangeMode.Week:
					this.layoutButton.Glyph = MenuIconCatalog.MenuIcon4;
					this.layoutButton.LargeGlyph = MenuIconCatalog.MenuIcon3;
					return;
				case GanttControllerBase.TimeRangeMode.Month:
					this.layoutButton.Glyph = MenuIconCatalog.MenuIcon6;
					this.layoutButton.LargeGlyph = MenuIconCatalog.MenuIcon5;
					return;
				case GanttControllerBase.TimeRangeMode.Custom:
					this.layoutButton.Glyph = MenuIconCatalog.MenuIcon8;
					this.layoutButton.LargeGlyph = MenuIconCatalog.MenuIcon7;
					return;
			}
		}
		private void SetZoomGlyph(object glyph)
		{
			Image newGlyph = glyph as Image;
			if(newGlyph != null)
			{
				this.zoomButton.Glyph = newGlyph;
				this.zoomButton.LargeGlyph = this.zoomButton.Glyph;
			}
		}
		internal static void ApplyBarChartIcon(DevExpress.XtraBars.BarButtonItem barButton, StatusChartBarType cType)
		{
			// The three chart icon helpers are static and receive the button to change, so
			// ApplyChartCommand can use them for buttons other than the form's own. An unlisted
			// type falls back to the plain bar icon.
			var imageOption = barButton.ImageOptions;
			switch (cType)
			{
				case StatusChartBarType.Bar:
					imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_bar.svg");
					break;
				case StatusChartBarType.StackedBar:
					imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_barstacked.svg");
					break;
				case StatusChartBarType.FullStackedBar:
					imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_barstacked100.svg");
					break;
				default:
					imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_bar.svg");
					break;
			}
		}

		internal static void ApplyPieChartIcon(DevExpress.XtraBars.BarButtonItem barButton, StatusChartPieType cType)
		{
			var imageOption = barButton.ImageOptions;
			switch (cType)
			{
				case StatusChartPieType.Pie:
					imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_pie.svg");
					break;
				case StatusChartPieType.Doughnut:
					imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_doughnut.svg");
					break;
				case StatusChartPieType.NestedDoughnut:
					imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_nesteddoughnut.svg");
					break;
				default:
					imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_pie.svg");
					break;
			}
		}

		internal static void ApplyPlotChartIcon(DevExpress.XtraBars.BarButtonItem barButton, StatusChartPlotType cType)
		{
			// Point charts use the raster images and clear the SVG, so the SVG does not take
			// precedence over them. Every other plot type clears both raster images and sets an
			// SVG, with the line icon as the fallback.
			if (cType == StatusChartPlotType.Point)
			{
				barButton.ImageOptions.LargeImage = ImageResources.PointChartLargeImage();
				barButton.ImageOptions.Image = ImageResources.PointChartSmallImage();
				barButton.ImageOptions.SvgImage = null;
			}
			else
			{
				barButton.ImageOptions.LargeImage = null;
				barButton.ImageOptions.Image = null;
				var imageOption = barButton.ImageOptions;
				switch (cType)
				{
					case StatusChartPlotType.Point:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_point.svg");
						break;
					case StatusChartPlotType.Line:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_line.svg");
						break;
					case StatusChartPlotType.StackedLine:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_linestacked.svg");
						break;
					case StatusChartPlotType.FullStackedLine:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_linestacked100.svg");
						break;
					case StatusChartPlotType.StepLine:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_stepline.svg");
						break;
					case StatusChartPlotType.Area:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_area.svg");
						break;
					case StatusChartPlotType.StackedArea:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_areastacked.svg");
						break;
					case StatusChartPlotType.FullStackedArea:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_areastacked100.svg");
						break;
					case StatusChartPlotType.StepArea:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_steparea.svg");
						break;
					case StatusChartPlotType.StackedStepArea:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_areastepstacked.svg");
						break;
					case StatusChartPlotType.FullStackedStepArea:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_areastepstacked100.svg");
						break;
					default:
						imageOption.SvgImage = ImageResourceCache.Default.GetSvgImage("svgimages/chart/charttype_line.svg");
						break;
				}
			}
		}
		
		private void OnPieChartTypeChanged(object pp)
		{
			// The type test means a value of another type, or null, is ignored and the icon stays
			// as it was.
			if (pp is EvlaRex.StatusChartPieType)
			{
				EvlaRex.StatusChartPieType sdp = (EvlaRex.StatusChartPieType)pp;
				
				ApplyPieChartIcon(this.pieChartButton, sdp);
			}
		}

		private void OnBarChartTypeChanged(object pp)
		{
			if (pp is EvlaRex.StatusChartBarType)
			{
				EvlaRex.StatusChartBarType sdb = (EvlaRex.StatusChartBarType)pp;
				ApplyBarChartIcon(this.barChartButton, sdb);
			}
		}

		private void OnPlotChartTypeChanged(object pp)
		{
			if (pp is EvlaRex.StatusChartPlotType)
			{
				EvlaRex.StatusChartPlotType sdpl = (EvlaRex.StatusChartPlotType)pp;
				ApplyPlotChartIcon(this.plotChartButton, sdpl);
			}
		}

		private void ApplyChartCommand(BarButtonItem button, DorvetecCommand dorvetecCommand, object pp)
		{
			// A branch applies only when the command and the runtime type of the value both match.
			// A mismatched value falls through to the later checks, and a command that matches
			// none leaves the button unchanged.
			if (dorvetecCommand == DorvetecCommand.BarChartType && pp is EvlaRex.StatusChartBarType)
			{
				EvlaRex.StatusChartBarType sdb = (EvlaRex.StatusChartBarType)pp;
				ApplyBarChartIcon(button, sdb);
				return;
			}
			if (dorvetecCommand == DorvetecCommand.PieChartType && pp is EvlaRex.StatusChartPieType)
			{
				EvlaRex.StatusChartPieType sdp = (EvlaRex.StatusChartPieType)pp;
				ApplyPieChartIcon(button, sdp);
				return;
			}
			if (dorvetecCommand == DorvetecCommand.PlotChartType && pp is EvlaRex.StatusChartPlotType)
			{
				EvlaRex.StatusChartPlotType sdpl = (EvlaRex.StatusChartPlotType)pp;
				ApplyPlotChartIcon(button, sdpl);
				return;
			}
			if (dorvetecCommand == DorvetecCommand.ListLoadGISLinkVertexData)
			{
				// For this command the value is not used. The button becomes a drop-down that
				// opens the GIS link menu.
				button.DropDownControl = this.gisLinkMenu;
				button.ButtonStyle = BarButtonStyle.DropDown;
				button.DropDownEnabled = true;
				button.ActAsDropDown = true;
			}
		}

		/// <summary>
		/// Wraps the C runtime's _controlfp to change the floating-point control word of the
		/// calling thread.
		/// </summary>
		private class FloatingPointControl
		{
			private const int PrecisionMask = 196608;
			private const int SinglePrecision = 131072;
			private const int DoublePrecision = 65536;
			private const int FullPrecision = 0;

			[DllImport("msvcrt.dll", EntryPoint = "_controlfp", CallingConvention = CallingConvention.Cdecl)]
			private static extern int _controlfp(int newControl, int mask);

			public static void SetPrecision()
			{
				// Passing PrecisionMask as the mask limits the change to the precision-control
				// bits, so rounding and exception settings are left alone. The returned control
				// word is not used.
				_controlfp(DoublePrecision, PrecisionMask);
			}
		}

		/// <summary>
		/// A drop-down button whose painter adds a gray hint over the normal content.
		/// </summary>
		private class ModelChangeDropDownButton : DropDownButton
		{
			protected override BaseControlPainter CreatePainter()
			{
				return new ModelButtonPainter();
			}

			public class ModelButtonPainter : BaseButtonPainter
			{
				protected override void DrawContent(ControlGraphicsInfoArgs info)
				{
					base.DrawContent(info);
					// The hint is drawn after the base content, so it lies on top of it. It is
					// right-aligned, centered vertically, and kept 5 pixels in from each side of
					// the bounds.
					info.Cache.DrawString(
						"(Click here to change models)",
						new Font("Tahoma", 8f),
						Brushes.Gray,
						Rectangle.Inflate(info.Bounds, -5, 0),
						new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center });
				}
			}
		}
	

		/// <summary>
		/// Joins the form's items to the controller's commands: the adapters for each control type go
		/// into the controller's command manager and the property grid's, the items are bound to
		/// their commands, and the items whose look follows a command's value get their handler.
		/// </summary>
		private void InitializeCommandHandlers()
		{
			CommandManager commandManager = sessionManager.GetCommandDispatcher();
			sessionManager.AddSelectionChanged(RegisterControlFactories);
			// The extender receives the manager before the BindCommand calls below, since those
			// calls hand items to this extender.
			commandExtender.CommandManager = commandManager;

			// Each handler receives the command's value and updates the item's caption, glyph or
			// icon from it.
			BindCommand(toggleButton, DorvetecCommand.RunPause, SetToggleCaption);
			BindCommand(marqueeItem, DorvetecCommand.SimulationInfinteProgressStatus, SetProgressStopped);
			BindCommand(layoutButton, DorvetecCommand.GanttGoToCurrentHome, SetLayoutGlyph);
			BindCommand(stopButton, DorvetecCommand.SelectMaterialColor, SetStopGlyph);
			BindCommand(exportButton, DorvetecCommand.ApplyLabelBackColor, SetExportGlyph);
			BindCommand(printButton, DorvetecCommand.ApplyViewBackgroundColor, SetPrintGlyph);
			BindCommand(viewButton, DorvetecCommand.SetStepColor, SetViewGlyph);
			BindCommand(pieChartButton, DorvetecCommand.PieChartType, OnPieChartTypeChanged);
			BindCommand(barChartButton, DorvetecCommand.BarChartType, OnBarChartTypeChanged);
			BindCommand(plotChartButton, DorvetecCommand.PlotChartType, OnPlotChartTypeChanged);

			// Command states are brought up to date whenever the application goes idle, and on each
			// callback of a run on the window's thread, where the window takes its messages meanwhile.
			Application.Idle += OnIdleUpdate;
			sessionManager.AddViewRefreshed(new EventHandler(OnIdleUpdate));
		}

		/// <summary>
		/// Binds the item to the command; the handler then takes the command's value in place of the
		/// item's adapter.
		/// </summary>
		private void BindCommand(System.ComponentModel.Component item, DorvetecCommand command, Action<object> onValue)
		{
			commandExtender.SetCommand(item, command);
			// The command is looked up by key in the dispatcher's command collection. The callback
			// is registered on that command's instances for this item.
			sessionManager.GetCommandDispatcher().GetCommands()[command].GetInstances().SetCallback(item, onValue);
		}

		/// <summary>
		/// Gives the tool windows their plain titles until a view names them.
		/// </summary>
		private void InitializePanels()
		{
			SetStatusText(null);
			SetOutputText(null);
			SetErrorText(null);
			SetLibraryText(null);
			SetProgressText(null);
			SetPropertiesText(null);
			SetNavigatorText(null);
		}

		/// <summary>
		/// Brings every command's state to the items once the add-ins are in, so the window shows
		/// them right when it first appears.
		/// </summary>
		private void FinishInitialization()
		{
			UpdateCommandStates(this, EventArgs.Empty);
		}

		private void UpdateCommandStates(object sender, EventArgs e)
		{
			// All commands update first; the ribbon then switches to the selected page, which may
			// have changed during the update.
			sessionManager.GetCommandDispatcher().UpdateAll(sender, e);
			UpdateToSelectedRibbonPage();
		}

		/// <summary>
		/// Opens the project named on the command line once the window is shown.
		/// </summary>
		private async void InitializeAfterShownAsync()
		{
			// Nothing happens when no file was named, or when the open project cannot be closed.
			if (commandLineFile != null && sessionManager.CanCloseProject())
				await sessionManager.LoadProjectAsync(commandLineFile, true);
		}

		/// <summary>
		/// Both flag tests compare the whole argument with the name comparer, not a prefix, so only
		/// the exact switch matches.
		/// </summary>
		private static bool HasShowDocumentationFlag(string arg) => Csv.NameComparer.AreEqual(arg, "-show-documentation");

		private static bool HasNewWindowFlag(string arg) => Csv.NameComparer.AreEqual(arg, "-new-window");

		/// <summary>
		/// The tool window layout as layout text.
		/// </summary>
		private string CaptureToolWindowLayout()
		{
			// GetTempFileName creates an empty file. The finally block deletes it whether saving
			// and reading succeed or throw.
			string path = Path.GetTempFileName();
			try
			{
				dockManager.SaveLayoutToXml(path);
				return File.ReadAllText(path);
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Puts the tool windows back as the layout text says.
		/// </summary>
		private void RestoreToolWindowLayout(string layout)
		{
			string path = Path.GetTempFileName();
			try
			{
				// The layout text is written to a temporary file first, because the dock manager
				// reads from a path. The file is deleted afterward even when restoring throws.
				File.WriteAllText(path, layout);
				dockManager.RestoreLayoutFromXml(path);
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// The form lets every application message through.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			return false;
		}
	}
}
namespace App.ChartHosting
{
	/// <summary>
	/// Adapts a WinForms menu separator to a command: the separator shows while the command is
	/// visible.
	/// </summary>
	class SeparatorVisibilityHandler : ControlAdapter
	{
		/// <summary>
		/// The cast throws if the instance is not a ToolStripSeparator; this adapter is registered
		/// only for that type.
		/// </summary>
		public override void Visible(object instance, bool visible)
		{
			((ToolStripSeparator)instance).Visible = visible;
		}
	}
}
namespace Dorvetec
{
	/// <summary>
	/// The units the status bar shows values in, one choice per kind of quantity; each choice is
	/// its command's combo box, so the commands fill, show and apply the units.
	/// </summary>
	internal class StatusUnitsControl : XtraUserControl
	{
		/// <summary>
		/// Owns the command binder, and is disposed along with it when the control is disposed.
		/// </summary>
		private readonly IContainer components = new Container();

		/// <summary>
		/// Each quantity adds one label and one combo box, in this order, to a two-column table, so
		/// every quantity fills one row with its caption on the left.
		/// </summary>
		public StatusUnitsControl(CommandManager commandManager)
		{
			var binder = new CommandBinder(components);
			binder.CommandManager = commandManager;
			var layout = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, AutoSize = true };
			AddUnits(layout, binder, "Time", DorvetecCommand.StatusTimeUnits);
			AddUnits(layout, binder, "Length", DorvetecCommand.StatusLengthUnits);
			AddUnits(layout, binder, "Rate", DorvetecCommand.StatusRateUnits);
			AddUnits(layout, binder, "Area", DorvetecCommand.StatusAreaUnits);
			AddUnits(layout, binder, "Area Flow Rate", DorvetecCommand.StatusAreaFlowRateUnits);
			AddUnits(layout, binder, "Volume", DorvetecCommand.StatusVolumeUnits);
			AddUnits(layout, binder, "Volume Flow Rate", DorvetecCommand.StatusVolumeFlowRateUnits);
			AddUnits(layout, binder, "Mass", DorvetecCommand.StatusMassUnits);
			AddUnits(layout, binder, "Mass Flow Rate", DorvetecCommand.StatusMassFlowRateUnits);
			// AutoSize on both the table and the control lets the popup grow to fit all the rows.
			Controls.Add(layout);
			AutoSize = true;
		}

		private static void AddUnits(TableLayoutPanel layout, CommandBinder binder, string caption, DorvetecCommand command)
		{
			var units = new ComboBoxEdit { Width = 150 };
			// With the text editor disabled, a unit can only be chosen from the list the command
			// fills in, not typed.
			units.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			layout.Controls.Add(new LabelControl { Text = caption });
			layout.Controls.Add(units);
			// Binding the combo box to its command lets the command fill in the units, show the
			// current one and apply the choice.
			binder.SetCommand(units, command);
		}

		protected override void Dispose(bool disposing)
		{
			// The components container is disposed only on an explicit dispose, not from a
			// finalizer.
			if (disposing)
				components.Dispose();
			base.Dispose(disposing);
		}
	}
}
