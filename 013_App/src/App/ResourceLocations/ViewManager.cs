/*
 * Connects the host window's docked tool views and its notification bar to the presenters of the
 * active project. For each kind of view, a SetCurrent method stores the presenter and passes it to
 * the view control if one was given, and the Activate and Deactivate methods forward that control
 * to the host's callbacks, ignoring null controls. On every application idle, and after controller
 * view refreshes once RegisterIdleHandler is called, OnIdle sends each stored presenter's status
 * text through its matching callback and posts or clears a personal-info notice.
 * DoPassiveNotification keeps one message per sender, newest first, and shows one of them at a
 * time in the bar. While two or more messages exist, a one-minute timer rotates through them.
 * Dispose releases the timer and unhooks the idle handler.
 */
namespace App.ResourceLocations
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using App.ChartHosting;
	using App.Dashboards;
	using App.Editors;
	using App.Grid.TimeEditors;
	using App.ListViews;
	using App.ResourceLogs;
	using App.Resources;
	using App.Support2;
	using App.ViewStates;
	using App.Views;
	using global::Commands;
	using Engine;
	using Dorvetec.Controls;
	using Timeline;
	using ElementListModel = Editing.ElementListModel;

	internal class ViewManager : IViewManager, IDisposable
	{
		/// <summary>
		/// On each idle, these callbacks receive the status text of the matching presenter, or null
		/// if none has been set.
		/// </summary>
		private Action<string> ActiveTraceChanged;
		private Action<string> ActiveErrorChanged;
		private Action<string> ActiveSearchChanged;
		private Action<string> ActiveObjectListChanged;
		private Action<string> ActiveOutputChanged;
		private Action<string> ActiveEntityStatesChanged;
		private Action<string> ActiveProfileChanged;
		/// <summary>
		/// Host callbacks that show or hide a view's control. The bool passes on the zoomed flag
		/// from ActivateWatchView.
		/// </summary>
		private Action<Control, bool> ActivateView;
		private Action<Control> DeactivateView;
		private readonly ExportSettings personalInfoHelper;

		/// <summary>
		/// True while the personal-info notice is posted. It lets OnIdle post or clear the notice
		/// only when PersonalInfo changes between null and non-null, not on every idle.
		/// </summary>
		private bool flaggedPersonal;

		private TraceView traceView;
		private WatchView watchView;
		private ErrorView errorView;
		private SearchView searchView;
		private BreakpointView breakpointView;
		private ProfileView profileView;
		private OutputView outputView;
		private ObjectListHost objectListView;
		private EntityStatesPanel entityStatesView;
		private NotificationBar outputWindow;
		/// <summary>
		/// Presenters are kept here as well as in the views, so OnIdle can read their status even
		/// when the matching view control is null.
		/// </summary>
		private TraceSource traceUI;
		private SelectionSynchronizer entityStatesViewUI;
		private PropertyListPresenter errorViewUI;
		private ProjectScriptBinder searchViewUI;
		private NodeListBinder breakpoints;
		private IProfileModel profileUIChoices;
		private OutputLogger outputViewUI;
		private ContainerItemsSynchronizer listViewUI;
		/// <summary>
		/// One entry per Sender, with the newest at index 0. currentMessageIndex selects the entry
		/// shown in the bar.
		/// </summary>
		private readonly List<NotificationItem> messageList = new List<NotificationItem>();
		/// <summary>
		/// Sender key for the personal-info notice. A clear with a null receiver removes every
		/// entry except this one.
		/// </summary>
		private readonly object personalInfoObject = new object();
		/// <summary>
		/// A WinForms timer, so Timer_Tick runs on the UI thread alongside DoPassiveNotification.
		/// </summary>
		private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		private int currentMessageIndex;

		public ViewManager(
			Action<string> aCB,
			Action<string> bCB,
			Action<string> cCB,
			Action<string> dCB,
			Action<string> eCB,
			Action<string> fCB,
			Action<Control, bool> gCB,
			Action<Control> hCB,
			TraceView tv,
			WatchView wv,
			SearchView sv,
			ErrorView ev,
			BreakpointView bv,
			ProfileView pv,
			OutputView ov,
			ObjectListHost olv,
			EntityStatesPanel esv,
			NotificationBar nb,
			Action<string> iCB,
			ExportSettings pih)
		{
			ActiveTraceChanged = aCB;
			ActiveErrorChanged = bCB;
			ActiveSearchChanged = cCB;
			ActiveObjectListChanged = dCB;
			// eCB becomes the profile callback and fCB the output callback, the reverse of the
			// field order. iCB, which comes late in the parameter list, becomes the entity-states
			// callback.
			ActiveProfileChanged = eCB;
			ActiveOutputChanged = fCB;
			ActiveEntityStatesChanged = iCB;
			ActivateView = gCB;
			DeactivateView = hCB;
			personalInfoHelper = pih;

			traceView = tv;
			errorView = ev;
			watchView = wv;
			searchView = sv;
			breakpointView = bv;
			profileView = pv;
			outputView = ov;
			objectListView = olv;
			entityStatesView = esv;
			outputWindow = nb;

			// The bar is optional. Without it, DoPassiveNotification returns at once, so no
			// message is kept or rotated.
			if (outputWindow != null)
			{
				// Selecting an object in the bar clears that receiver's messages through
				// OutputView_ObjectSelectedChanged.
				outputWindow.ObjectSelectedChanged(OutputView_ObjectSelectedChanged);
			}

			// Application.Idle is a static event, so this instance stays referenced until Dispose
			// removes the handler.
			Application.Idle += OnIdle;

			// Each message stays on screen for 60000 ms (one minute) while rotating. The timer is
			// started only by DoPassiveNotification.
			timer.Interval = 60000;
			timer.Tick += Timer_Tick;
		}

		public class NotificationItem
		{
			public object Sender;
			public string Text;
			public bool KeepVisible;
			public NotificationKind Priority;
			public Action<object> Callback;
			public NotificationItem()
			{
			}
		}

		/// <summary>
		/// Matches DoPassiveNotification's signature so BeginInvoke can marshal all six arguments
		/// to the bar's UI thread.
		/// </summary>
		private delegate void NotificationInvoker(object receiver, string message, bool isErrorMessage, NotificationKind type = NotificationKind.Normal, Action<object> action = null, bool flagVisible = true);

		/// <summary>
		/// Adds OnIdle to the controller's view-refreshed notifications, so status texts also
		/// update after a refresh and not only on application idle.
		/// </summary>
		public void RegisterIdleHandler(ProjectController e)
		{
			e.AddViewRefreshed(new EventHandler(OnIdle));
		}

		private void OnIdle(object sender, EventArgs e)
		{
			if (ActiveTraceChanged != null)
			{
				ActiveTraceChanged?.Invoke(traceUI?.GetStatusText());
			}

			if (ActiveErrorChanged != null)
			{
				ActiveErrorChanged?.Invoke(errorViewUI?.Caption());
			}

			if (ActiveSearchChanged != null)
			{
				ActiveSearchChanged?.Invoke(searchViewUI?.GetCountLabel());
			}

			if (ActiveOutputChanged != null)
			{
				ActiveOutputChanged?.Invoke(outputViewUI?.Title);
			}

			if (ActiveObjectListChanged != null)
			{
				ActiveObjectListChanged?.Invoke(listViewUI?.GetSummaryText());
			}

			if (ActiveEntityStatesChanged != null)
			{
				ActiveEntityStatesChanged?.Invoke(entityStatesViewUI?.SelectedItemLabel);
			}

			if (ActiveProfileChanged != null)
			{
				ActiveProfileChanged?.Invoke(profileUIChoices?.GetSelectionText());
			}

			// Posts the notice once when PersonalInfo appears. Its error flag and kind come from
			// AuthTypeConverter, and flagVisible is false.
			if (flaggedPersonal == false && personalInfoHelper.PersonalInfo != null)
			{
				flaggedPersonal = true;
				DoPassiveNotification(
					personalInfoObject,
					personalInfoHelper.PersonalInfo,
					AuthTypeConverter.IsDisabled(),
					AuthTypeConverter.ToAuthenticationKind(personalInfoHelper.GetAuthenticationType()),
					null,
					false);
			}
			else if (flaggedPersonal == true && personalInfoHelper.PersonalInfo == null)
			{
				// When PersonalInfo goes back to null, a blank message sent for personalInfoObject
				// removes just that entry.
				flaggedPersonal = false;
				DoPassiveNotification(personalInfoObject, null, false, NotificationKind.Normal, null, true);
			}
		}

		public void SetCurrentTraceView(TraceSource tui)
		{
			traceUI = tui;
			if (traceView != null)
			{
				traceView.TraceUI = tui;
			}
		}

		public void ActivateTraceView()
		{
			Activate(traceView);
		}

		public void DeactivateTraceView()
		{
			Deactivate(traceView);
		}
		/// <summary>
		/// The watch model is not stored here. The watch view holds it, and the entity-states view
		/// gets the same model as its state provider.
		/// </summary>
		public void SetCurrentWatchView(ElementListModel wui)
		{
			if (this.watchView != null)
			{
				this.watchView.WatchSource = wui;
			}

			if (this.entityStatesView != null)
			{
				entityStatesView.SetStateProvider(wui);
			}
		}

		public void ActivateWatchView(bool viewZoomed = false)
		{
			Activate(watchView, viewZoomed);
		}

		public void DeactivateWatchView()
		{
			Deactivate(watchView);
		}

		/// <summary>
		/// The entity-states view also takes the watch view's current source, so whichever of the
		/// two setters runs last, the states view ends up with the latest watch model.
		/// </summary>
		public void SetCurrentEntityStatesView(SelectionSynchronizer esui)
		{
			entityStatesViewUI = esui;
			if (entityStatesView != null)
			{
				entityStatesView.StatesSource = esui;
				if (watchView != null)
				{
					entityStatesView.SetStateProvider(watchView.WatchSource);
				}
			}
		}

		public void ActivateEntityStatesView()
		{
			Activate(entityStatesView);
		}

		public void DeactivateEntityStatesView()
		{
			Deactivate(entityStatesView);
		}

		public void SetCurrentErrorView(PropertyListPresenter eui)
		{
			errorViewUI = eui;
			if (errorView != null)
			{
				errorView.CurrentErrorUI = eui;
			}
		}

		public void ActivateErrorView()
		{
			Activate(errorView);
		}

		public void DeactivateErrorView()
		{
			Deactivate(errorView);
		}

		public void SetCurrentSearchView(ProjectScriptBinder vui)
		{
			searchViewUI = vui;
			if (searchView != null)
			{
				searchView.CurrentSearchUI = vui;
			}
		}

		public void ActivateSearchView()
		{
			Activate(searchView);
		}

		public void DeactivateSearchView()
		{
			Deactivate(searchView);
		}

		public void SetCurrentBreakpointView(NodeListBinder bpui)
		{
			breakpoints = bpui;
			if (breakpointView != null)
			{
				breakpointView.Presenter = bpui;
			}
		}

		public void ActivateBreakpointView()
		{
			Activate(breakpointView);
		}

		public void DeactivateBreakpointView()
		{
			Deactivate(breakpointView);
		}

		public void SetCurrentProfileView(IProfileModel pvui)
		{
			profileUIChoices = pvui;
			if (profileView != null)
			{
				profileView.Model = pvui;
			}
		}

		public void ActivateProfileView()
		{
			Activate(profileView);
		}

		public void DeactivateProfileView()
		{
			Deactivate(profileView);
		}

		public void SetCurrentOutputView(OutputLogger oui)
		{
			outputViewUI = oui;
			if (outputView != null)
			{
				outputView.ItemSource = oui;
			}
		}

		public void ActivateOutputView()
		{
			Activate(outputView);
		}

		public void DeactivateOutputView()
		{
			Deactivate(outputView);
		}

		public void SetCurrentObjectListView(ContainerItemsSynchronizer lvui)
		{
			listViewUI = lvui;
			if (objectListView != null)
			{
				objectListView.RowSource = lvui;
			}
		}

		public void ActivateObjectListView()
		{
			Activate(objectListView);
		}

		public void DeactivateObjectListView()
		{
			Deactivate(objectListView);
		}
		/// <summary>
		/// Null controls are ignored, so a host that lacks a given window can still call every
		/// Activate and Deactivate method.
		/// </summary>
		private void Activate(Control vt, bool viewZoomed = false)
		{
			if (vt == null)
			{
				return;
			}

			ActivateView?.Invoke(vt, viewZoomed);
		}

		private void Deactivate(Control vt)
		{
			if (vt == null)
			{
				return;
			}

			DeactivateView?.Invoke(vt);
		}
		/// <summary>
		/// With a blank message, a null receiver clears every entry except the personal-info
		/// notice, and any other receiver clears only its own entries. With a non-blank message,
		/// the receiver's old entry is replaced and the new one goes to the front and becomes the
		/// shown entry. Text equal to the receiver's current text, ignoring case, returns with
		/// nothing changed.
		/// </summary>
		public void DoPassiveNotification(object receiver, string message, bool isErrorMessage, NotificationKind type = NotificationKind.Normal, Action<object> action = null, bool flagVisible = true)
		{
			ViewManager This = this;
			if (outputWindow == null)
			{
				return;
			}

			// A call from another thread is queued onto the bar's UI thread with the same
			// arguments and returns. The rest of the method runs only on that thread, which is why
			// messageList is used without a lock.
			if (outputWindow.InvokeRequired)
			{
				outputWindow.BeginInvoke(new NotificationInvoker(this.DoPassiveNotification), receiver, message, isErrorMessage, type, action, flagVisible);
				return;
			}

			var change = false;

			if (string.IsNullOrWhiteSpace(message))
			{
				if (receiver == null)
				{
					This.messageList.RemoveAll(m => m.Sender != personalInfoObject);
				}
				else
				{
					This.messageList.RemoveAll(m => m.Sender == receiver);
				}
			}
			else
			{
				var index = This.messageList.FindIndex(m => m.Sender == receiver);

				if (index >= 0)
				{
					// Returning here skips the rotation, bar update and SendNotification, so
					// repeating the same message has no visible effect.
					if (string.Equals(message, messageList[index].Text, StringComparison.CurrentCultureIgnoreCase))
					{
						return;
					}
					else
					{
						This.messageList.RemoveAll(m => m.Sender == receiver);
					}
				}

				// isErrorMessage is stored as KeepVisible and later shown through the bar's
				// IsErrorMessage.
				This.messageList.Insert(0, new NotificationItem { Sender = receiver, Text = message, KeepVisible = isErrorMessage, Priority = type, Callback = action });
				This.currentMessageIndex = 0;
				change = true;
			}

			// Rotation is only needed with two or more messages. Removals that leave fewer stop
			// the timer.
			if (This.messageList.Count < 2 && This.timer.Enabled)
			{
				This.timer.Stop();
			}

			// An empty list hides the bar and sets its text to a single space.
			if (This.messageList.Count == 0)
			{
				outputWindow.Text = " ";
				outputWindow.Visible = false;
			}
			else
			{
				// Removals can leave the index past the end, so it is moved to the last entry. For
				// example, showing index 2 of three entries and then removing one leaves two
				// entries, so the index becomes 1.
				if (This.currentMessageIndex >= This.messageList.Count)
				{
					This.currentMessageIndex = This.messageList.Count - 1;
				}

				// The bar's fields are rewritten only when the shown text differs, compared
				// ignoring case. A new entry whose text matches the shown one therefore keeps the
				// bar's current kind, callback and receiver.
				if (!string.Equals(outputWindow.Text, messageList[This.currentMessageIndex].Text, StringComparison.CurrentCultureIgnoreCase))
				{
					outputWindow.Text = messageList[This.currentMessageIndex].Text;
					outputWindow.IsErrorMessage = messageList[This.currentMessageIndex].KeepVisible;
					outputWindow.StatusType = messageList[This.currentMessageIndex].Priority;
					outputWindow.Action = messageList[This.currentMessageIndex].Callback;
					outputWindow.Receiver = messageList[This.currentMessageIndex].Sender;
				}

				if (This.messageList.Count > 1 && This.timer.Enabled == false)
				{
					This.timer.Start();
				}
			}

			// Only an added message makes the bar visible and calls SendNotification. Removals
			// just update or hide the bar. flagVisible applies only when the bar was hidden.
			if (change == true)
			{
				if (!outputWindow.Visible)
				{
					outputWindow.FlagVisible = flagVisible;
					outputWindow.Visible = true;
				}

				outputWindow.SendNotification(500, 2);
			}
		}

		/// <summary>
		/// Moves to the next entry and wraps to the start; with three messages the index goes 0, 1,
		/// 2, 0. The timer runs only while at least two messages exist, because
		/// DoPassiveNotification stops it below two.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e)
		{
			ViewManager This = this;
			var i = ++This.currentMessageIndex;
			if (i >= This.messageList.Count)
			{
				This.currentMessageIndex = 0;
			}

			if (!string.Equals(outputWindow.Text, messageList[currentMessageIndex].Text, StringComparison.CurrentCultureIgnoreCase))
			{
				outputWindow.Text = messageList[currentMessageIndex].Text;
				outputWindow.IsErrorMessage = messageList[currentMessageIndex].KeepVisible;
				outputWindow.StatusType = messageList[currentMessageIndex].Priority;
				outputWindow.Action = messageList[currentMessageIndex].Callback;
				outputWindow.Receiver = messageList[currentMessageIndex].Sender;
			}
		}

		/// <summary>
		/// Selecting an object in the bar removes every message that receiver posted.
		/// </summary>
		private void OutputView_ObjectSelectedChanged(object receiver)
		{
			DoPassiveNotification(receiver, null, false, NotificationKind.Normal, null, true);
		}

		/// <summary>
		/// Stops and frees the timer and removes the static Idle handler, so the application no
		/// longer keeps this instance alive.
		/// </summary>
		public void Dispose()
		{
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}

			Application.Idle -= OnIdle;
		}
	}
}

namespace Dorvetec.Controls
{
	using System.ComponentModel;
	using App.ViewStates;
	using DevExpress.XtraEditors;

	/// <summary>
	/// The docked trace window: shows the trace of the active model, which ViewManager hands it
	/// through SetCurrentTraceView.
	/// </summary>
	internal class TraceView : XtraUserControl
	{
		private TraceSource traceUI;

		private readonly IContainer components = new Container();

		/// <summary>Binds the view's controls to commands; the main window sets its command manager.</summary>
		internal readonly App.Editors.CommandBinder dorvetecCommandExtender;

		public TraceView()
		{
			this.dorvetecCommandExtender = new App.Editors.CommandBinder(this.components);
			this.Name = "TraceView";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TraceSource TraceUI
		{
			get
			{
				return this.traceUI;
			}

			set
			{
				this.traceUI = value;
				this.Invalidate();
			}
		}
	}
}

namespace App.Grid.TimeEditors
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using App.ListViews;
	using DevExpress.XtraEditors;
	using DevExpress.XtraGrid;
	using DevExpress.XtraGrid.Views.Grid;

	/// <summary>
	/// The read-only list grid the docked views show: the view fills the control, its rows can't
	/// be edited, it has no group panel, and a double click goes to the given handler.
	/// </summary>
	internal static class ReadOnlyGrid
	{
		internal static void Join(GridControl control, GridView view, EventHandler doubleClick)
		{
			control.Dock = DockStyle.Fill;
			control.MainView = view;
			view.GridControl = control;
			view.OptionsBehavior.Editable = false;
			view.OptionsView.ShowGroupPanel = false;
			view.DoubleClick += doubleClick;
		}
	}

	/// <summary>
	/// The docked error window: lists the active project's validation errors from its
	/// PropertyListPresenter; a double click opens the object of the error, and the presenter
	/// moves the selection through IListSelectionNotifier.
	/// </summary>
	internal class ErrorView : XtraUserControl, IListSelectionNotifier
	{
		private readonly GridControl errorGridControl = new GridControl();
		private readonly GridView errorGridView = new GridView();
		private PropertyListPresenter currentErrorUI;

		public ErrorView()
		{
			global::App.Grid.TimeEditors.ReadOnlyGrid.Join(this.errorGridControl, this.errorGridView, this.OnRowDoubleClick);
			this.Controls.Add(this.errorGridControl);
			this.Name = "ErrorView";
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PropertyListPresenter CurrentErrorUI
		{
			get
			{
				return this.currentErrorUI;
			}

			set
			{
				this.currentErrorUI?.SetListener(null);
				this.currentErrorUI = value;
				this.errorGridControl.DataSource = value?.Properties();
				value?.SetListener(this);
			}
		}

		public void NotifyListItemSelected(int index)
		{
			this.errorGridView.FocusedRowHandle = index;
		}

		private void OnRowDoubleClick(object sender, EventArgs e)
		{
			int index = this.errorGridView.FocusedRowHandle;
			if (this.currentErrorUI != null && index >= 0)
			{
				this.currentErrorUI.SelectProperty(index);
			}
		}
	}
}

namespace Timeline
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using App.ViewStates;
	using DevExpress.XtraEditors;
	using DevExpress.XtraGrid;
	using DevExpress.XtraGrid.Views.Grid;
	using Parsing;

	/// <summary>
	/// The docked search window: a search box whose text goes to the project's search and a list
	/// of its results from ProjectScriptBinder; a double click opens the found item.
	/// </summary>
	internal class SearchView : XtraUserControl, IProjectListener
	{
		private readonly TextEdit searchTextEdit = new TextEdit();
		private readonly GridControl resultsGridControl = new GridControl();
		private readonly GridView resultsGridView = new GridView();
		private ProjectScriptBinder currentSearchUI;

		public SearchView()
		{
			this.searchTextEdit.Dock = DockStyle.Top;
			this.searchTextEdit.TextChanged += this.OnSearchTextChanged;
			global::App.Grid.TimeEditors.ReadOnlyGrid.Join(this.resultsGridControl, this.resultsGridView, this.OnRowDoubleClick);
			this.Controls.Add(this.resultsGridControl);
			this.Controls.Add(this.searchTextEdit);
			this.Name = "SearchView";
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ProjectScriptBinder CurrentSearchUI
		{
			get
			{
				return this.currentSearchUI;
			}

			set
			{
				this.currentSearchUI = value;
				if (value != null)
				{
					value.SetProject(this);
				}
				else
				{
					this.ProjectChanged();
				}
			}
		}

		public void ProjectChanged()
		{
			this.searchTextEdit.TextChanged -= this.OnSearchTextChanged;
			this.searchTextEdit.Text = this.currentSearchUI?.GetProjectPath() ?? string.Empty;
			this.searchTextEdit.TextChanged += this.OnSearchTextChanged;
			this.resultsGridControl.DataSource = this.currentSearchUI?.GetItems();
		}

		private void OnSearchTextChanged(object sender, EventArgs e)
		{
			if (this.currentSearchUI != null)
			{
				this.currentSearchUI.SetProjectPath(this.searchTextEdit.Text);
				this.resultsGridControl.DataSource = this.currentSearchUI.GetItems();
			}
		}

		private void OnRowDoubleClick(object sender, EventArgs e)
		{
			if (this.currentSearchUI != null && this.resultsGridView.GetFocusedRow() is ISearchItem item)
			{
				this.currentSearchUI.SelectEntry(item);
			}
		}
	}
}

namespace App.ChartHosting
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using global::Commands;
	using DevExpress.XtraEditors;
	using DevExpress.XtraGrid;
	using DevExpress.XtraGrid.Views.Grid;

	/// <summary>
	/// The docked breakpoint window: lists the breakpoints of NodeListBinder.NodeList; a double
	/// click opens the breakpoint's node and Delete removes it, and the binder moves the selection
	/// through IListSelectionListener.
	/// </summary>
	internal class BreakpointView : XtraUserControl, IListSelectionListener
	{
		private readonly GridControl breakpointGridControl = new GridControl();
		private readonly GridView breakpointGridView = new GridView();
		private NodeListBinder presenter;

		public BreakpointView()
		{
			global::App.Grid.TimeEditors.ReadOnlyGrid.Join(this.breakpointGridControl, this.breakpointGridView, this.OnRowDoubleClick);
			this.breakpointGridView.KeyDown += this.OnRowKeyDown;
			this.Controls.Add(this.breakpointGridControl);
			this.Name = "BreakpointView";
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public NodeListBinder Presenter
		{
			get
			{
				return this.presenter;
			}

			set
			{
				this.presenter?.SetSelectionNotifier(null);
				this.presenter = value;
				this.breakpointGridControl.DataSource = value?.NodeList;
				value?.SetSelectionNotifier(this);
			}
		}

		public void NotifyListItemSelected(int i)
		{
			this.breakpointGridView.FocusedRowHandle = i;
		}

		private void OnRowDoubleClick(object sender, EventArgs e)
		{
			object item = this.breakpointGridView.GetFocusedRow();
			if (this.presenter != null && item != null)
			{
				this.presenter.OpenNode(item);
			}
		}

		private void OnRowKeyDown(object sender, KeyEventArgs e)
		{
			object item = this.breakpointGridView.GetFocusedRow();
			if (e.KeyCode == Keys.Delete && this.presenter != null && item != null)
			{
				this.presenter.RemoveNode(item);
			}
		}
	}
}

namespace App.Views
{
	using System.ComponentModel;
	using System.Windows.Forms;
	using App.ResourceLogs;
	using App.ViewStates;
	using DevExpress.XtraEditors;
	using DevExpress.XtraGrid;
	using DevExpress.XtraGrid.Views.Grid;

	/// <summary>
	/// The docked profile window: shows the profile model ViewManager hands it through
	/// SetCurrentProfileView.
	/// </summary>
	internal class ProfileView : XtraUserControl
	{
		private IProfileModel model;

		public ProfileView()
		{
			this.Name = "ProfileView";
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IProfileModel Model
		{
			get
			{
				return this.model;
			}

			set
			{
				this.model = value;
				this.Invalidate();
			}
		}
	}

	/// <summary>
	/// The docked object list window: a grid of the objects ContainerItemsSynchronizer keeps for
	/// the selected definition.
	/// </summary>
	internal class ObjectListHost : XtraUserControl
	{
		private readonly GridControl objectGridControl = new GridControl();
		private readonly GridView objectGridView = new GridView();
		private ContainerItemsSynchronizer rowSource;

		public ObjectListHost()
		{
			this.objectGridControl.Dock = DockStyle.Fill;
			this.objectGridControl.MainView = this.objectGridView;
			this.objectGridView.GridControl = this.objectGridControl;
			this.objectGridView.OptionsView.ShowGroupPanel = false;
			this.Controls.Add(this.objectGridControl);
			this.Name = "ObjectListHost";
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ContainerItemsSynchronizer RowSource
		{
			get
			{
				return this.rowSource;
			}

			set
			{
				this.rowSource = value;
				this.objectGridControl.DataSource = value?.GetBindingSource();
			}
		}
	}
}
