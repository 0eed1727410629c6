/*
 * Hosts schedule data in two tabs: one with a work-schedule grid above a day-pattern grid, and one
 * with a list view of table-based schedules. The Model setter supplies the data for all three
 * views. Selection methods route an item to the view that shows it. Row removal works only on the
 * first tab and targets whichever of its two grids holds focus.
 */
using System.ComponentModel;
using System.Windows.Forms;
using App.Experimentation;
using App.Commands;
using Dorvetec;
using App.ViewStates;
using App.Editors;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab;
using App.ListViews;
using App.Dashboards;
using Timeline;
using App.Resources;
using App.Caching;

namespace App.Grid.TimeEditors;

internal class ScheduleDataView : XtraUserControl, ITableEditor
{
	/// <summary>
	/// Kept from the last Model assignment; the property has no getter.
	/// </summary>
	private ScheduleSelectionProvider model;

	/// <summary>
	/// Built in the constructor rather than by the designer, and docked to fill the table-based
	/// tab.
	/// </summary>
	private InterfaceView tableSchedulesView;

	private IContainer components;

	private XtraTabControl scheduleDataTabControl;

	private XtraTabPage workSchedulesTabPage;

	private BandedGridHost workSchedulesGrid;

	private SplitContainerControl splitContainerControl;

	private BandedGridHost dayPatternsGrid;

	private XtraTabPage tableBasedWorkSchedulesTabPage;

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public ScheduleSelectionProvider Model
	{
		set
		{
			model = value;
			// The two grids and the list view are rebound from the new provider every time Model
			// is set.
			workSchedulesGrid.BoundDataSource = model.WorkScheduleList;
			dayPatternsGrid.BoundDataSource = model.DayPatternList;
			tableSchedulesView.CurrentItems = (ListViewBase<IItemDescriptor>)model.TableSchedules;
			// Passes the view to the provider's table list as an IItemSelector.
			model.TableSchedules.A((IItemSelector<IItemDescriptor>)tableSchedulesView);
			// After rebinding, scrolls each grid so that its focused row is on screen.
			workSchedulesGrid.MakeFocusedRowVisible();
			dayPatternsGrid.MakeFocusedRowVisible();
		}
	}

	public ScheduleDataView()
	{
		InitializeComponent();
		tableSchedulesView = new InterfaceView
		{
			Dock = DockStyle.Fill
		};
		tableBasedWorkSchedulesTabPage.Controls.Add(tableSchedulesView);
		workSchedulesGrid.Hvb = true;
		workSchedulesTabPage.Image = ImageResources.ScheduleViewCycleTab;
		tableBasedWorkSchedulesTabPage.Image = ImageResources.ScheduleViewTableBasedTab;
	}

	private void ScheduleDataTabControl_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
	{
		if (e.Page == workSchedulesTabPage)
		{
			// Moves keyboard focus into the work-schedule grid whenever its tab is shown.
			workSchedulesGrid.Focus();
		}
	}

	public void SelectWorkSchedule(WorkSchedule workSchedule)
	{
		// Selects the schedule's row, then scrolls so that the row is visible.
		workSchedulesGrid.SelectItem(workSchedule, null, false, null);
		workSchedulesGrid.MakeFocusedRowVisible();
	}

	public void SelectTableWorkSchedule(TableSchedule schedule)
	{
		tableSchedulesView.SelectItem(schedule);
	}

	public void SelectDayPattern(AutoCompleteProviders.DayPattern2 dayPattern)
	{
		dayPatternsGrid.SelectItem(dayPattern, null, false, null);
		dayPatternsGrid.MakeFocusedRowVisible();
	}

	public void SelectWorkDayException(WorkSchedule workSchedule, AutoCompleteProviders.WorkDayException exception)
	{
		SelectWorkSchedule(workSchedule);
	}

	public void SelectWorkPeriodException(WorkSchedule workSchedule, AutoCompleteProviders.WorkPeriodException exception)
	{
		SelectWorkSchedule(workSchedule);
	}

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public PageKind VisiblePage
	{
		get
		{
			// Any page other than the two known ones maps to PageKind.DayPatterns.
			if (scheduleDataTabControl.SelectedTabPage == workSchedulesTabPage)
			{
				return PageKind.WorkSchedules;
			}
			if (scheduleDataTabControl.SelectedTabPage == tableBasedWorkSchedulesTabPage)
			{
				return PageKind.TableSchedules;
			}
			return PageKind.DayPatterns;
		}
		set
		{
			// Values other than WorkSchedules and TableSchedules are ignored, leaving the selected tab unchanged.
			switch (value)
			{
			case PageKind.WorkSchedules:
				scheduleDataTabControl.SelectedTabPage = workSchedulesTabPage;
				workSchedulesGrid.Focus();
				break;
			case PageKind.TableSchedules:
				scheduleDataTabControl.SelectedTabPage = tableBasedWorkSchedulesTabPage;
				dayPatternsGrid.Focus();
				break;
			}
		}
	}

	public bool CanRemoveRows()
	{
		// On the first tab this is true if either grid can remove its selection, even if that grid
		// lacks focus. On any other tab it is false.
		if (VisiblePage == PageKind.WorkSchedules)
		{
			if (!workSchedulesGrid.CanRemoveSelectedRows())
			{
				return dayPatternsGrid.CanRemoveSelectedRows();
			}
			return true;
		}
		return false;
	}

	public void RemoveSelectedRows()
	{
		if (VisiblePage == PageKind.WorkSchedules)
		{
			// ActiveControl is checked too, so focus held by a child control inside the host still
			// counts. If neither grid has focus, nothing is removed.
			if (workSchedulesGrid.Focused || workSchedulesGrid.ActiveControl?.Focused == true)
			{
				workSchedulesGrid.RemoveSelectedRows();
			}
			else if (dayPatternsGrid.Focused || dayPatternsGrid.ActiveControl?.Focused == true)
			{
				dayPatternsGrid.RemoveSelectedRows();
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		ComponentResourceManager resources = new ComponentResourceManager(typeof(ScheduleDataView));
		splitContainerControl = new SplitContainerControl();
		workSchedulesGrid = new BandedGridHost();
		dayPatternsGrid = new BandedGridHost();
		scheduleDataTabControl = new XtraTabControl();
		workSchedulesTabPage = new XtraTabPage();
		tableBasedWorkSchedulesTabPage = new XtraTabPage();
		((ISupportInitialize)splitContainerControl).BeginInit();
		((ISupportInitialize)splitContainerControl.Panel1).BeginInit();
		splitContainerControl.Panel1.SuspendLayout();
		((ISupportInitialize)splitContainerControl.Panel2).BeginInit();
		splitContainerControl.Panel2.SuspendLayout();
		splitContainerControl.SuspendLayout();
		((ISupportInitialize)scheduleDataTabControl).BeginInit();
		scheduleDataTabControl.SuspendLayout();
		workSchedulesTabPage.SuspendLayout();
		SuspendLayout();
		resources.ApplyResources(splitContainerControl, "splitContainerControl1");
		splitContainerControl.Horizontal = false;
		splitContainerControl.Name = "splitContainerControl1";
		splitContainerControl.Panel1.BorderStyle = BorderStyles.Simple;
		splitContainerControl.Panel1.Controls.Add(workSchedulesGrid);
		splitContainerControl.Panel1.ShowCaption = true;
		resources.ApplyResources(splitContainerControl.Panel1, "splitContainerControl1.Panel1");
		splitContainerControl.Panel2.BorderStyle = BorderStyles.Simple;
		splitContainerControl.Panel2.Controls.Add(dayPatternsGrid);
		splitContainerControl.Panel2.ShowCaption = true;
		resources.ApplyResources(splitContainerControl.Panel2, "splitContainerControl1.Panel2");
		splitContainerControl.SplitterPosition = 190;
		workSchedulesGrid.BoundDataSource = null;
		resources.ApplyResources(workSchedulesGrid, "workSchedulesDataGridView");
		workSchedulesGrid.Name = "workSchedulesDataGridView";
		dayPatternsGrid.BoundDataSource = null;
		resources.ApplyResources(dayPatternsGrid, "dayPatternsDataGridView");
		dayPatternsGrid.Name = "dayPatternsDataGridView";
		resources.ApplyResources(scheduleDataTabControl, "scheduleDataTabControl");
		scheduleDataTabControl.Name = "scheduleDataTabControl";
		scheduleDataTabControl.SelectedTabPage = workSchedulesTabPage;
		scheduleDataTabControl.TabPages.AddRange(new XtraTabPage[2] { workSchedulesTabPage, tableBasedWorkSchedulesTabPage });
		scheduleDataTabControl.SelectedPageChanged += ScheduleDataTabControl_SelectedPageChanged;
		workSchedulesTabPage.Controls.Add(splitContainerControl);
		resources.ApplyResources(workSchedulesTabPage, "workSchedulesTabPage");
		workSchedulesTabPage.Name = "workSchedulesTabPage";
		resources.ApplyResources(tableBasedWorkSchedulesTabPage, "tableBasedWorkSchedulesTabPage");
		tableBasedWorkSchedulesTabPage.Name = "tableBasedWorkSchedulesTabPage";
		resources.ApplyResources(this, "$this");
		AutoScaleMode = AutoScaleMode.Font;
		Controls.Add(scheduleDataTabControl);
		Name = "ScheduleDataView";
		((ISupportInitialize)splitContainerControl.Panel1).EndInit();
		splitContainerControl.Panel1.ResumeLayout(false);
		((ISupportInitialize)splitContainerControl.Panel2).EndInit();
		splitContainerControl.Panel2.ResumeLayout(false);
		((ISupportInitialize)splitContainerControl).EndInit();
		splitContainerControl.ResumeLayout(false);
		((ISupportInitialize)scheduleDataTabControl).EndInit();
		scheduleDataTabControl.ResumeLayout(false);
		workSchedulesTabPage.ResumeLayout(false);
		ResumeLayout(false);
	}
}
