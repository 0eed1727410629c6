using App.ListViews;
using App.ResourceLogs;
using App.ViewStates;
using Editing;

namespace Commands
{
	/// <summary>
	/// Manages tool views. Each view has SetCurrent and Activate, and most have Deactivate. Profile
	/// has only SetCurrent, and the object list has no Deactivate.
	/// </summary>
	internal interface IViewManager
	{
		void SetCurrentTraceView(App.ViewStates.TraceSource traceView);
		void ActivateTraceView();
		void DeactivateTraceView();
		void SetCurrentWatchView(ElementListModel watchView);
		/// <summary>
		/// createNew defaults to false.
		/// </summary>
		void ActivateWatchView(bool createNew = false);
		void DeactivateWatchView();
		void SetCurrentErrorView(PropertyListPresenter errorListView);
		void ActivateErrorView();
		void DeactivateErrorView();
		void SetCurrentSearchView(ProjectScriptBinder searchView);
		void ActivateSearchView();
		void DeactivateSearchView();
		void SetCurrentBreakpointView(NodeListBinder browse);
		void ActivateBreakpointView();
		void DeactivateBreakpointView();
		void SetCurrentProfileView(IProfileModel profileView);
		void SetCurrentOutputView(OutputLogger outputView);
		void ActivateOutputView();
		void DeactivateOutputView();
		void SetCurrentObjectListView(ContainerItemsSynchronizer objectListView);
		void ActivateObjectListView();
		void SetCurrentEntityStatesView(SelectionSynchronizer entityStatesView);
		void ActivateEntityStatesView();
		void DeactivateEntityStatesView();
		/// <summary>
		/// Only sender, message and prompt are required. The other parameters have defaults.
		/// </summary>
		void DoPassiveNotification(object sender, string message, bool prompt, NotificationKind icon = NotificationKind.Option0, System.Action<object> onWasShown = null, bool wasEverRaised = true);
	}
}
