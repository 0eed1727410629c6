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

namespace App.ViewStates
{
	/// <summary>
	/// The trace of one model as the trace window shows it: ModelViewManager makes one per model
	/// (with no third argument) when the model's trace view is on, hands it to the trace window
	/// through IViewManager.SetCurrentTraceView when the model becomes active, and disposes it
	/// with the model's views. It subscribes to nothing, so Dispose has nothing to release.
	/// </summary>
	internal sealed class TraceSource : System.IDisposable
	{
		private readonly global::Commands.ProjectController controller;
		private readonly AddInRegistry.ExperimentRunner runner;
		private readonly object filter;

		public TraceSource(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner runner, object filter)
		{
			this.controller = controller;
			this.runner = runner;
			this.filter = filter;
		}

		/// <summary>
		/// The trace window's caption for this model: the disabled status while the model's trace
		/// is off, otherwise the trace status with the model's name (the no-name status when the
		/// model has none).
		/// </summary>
		public string GetStatusText()
		{
			if (runner == null || string.IsNullOrEmpty(runner.Name))
			{
				return global::App.Support2.LocalizedStrings.TraceStatusNoName();
			}
			if (!runner.IsTraceOn())
			{
				return string.Format(global::App.Support2.LocalizedStrings.TraceDisabledStatus(), runner.Name);
			}
			return string.Format(global::App.Support2.LocalizedStrings.TraceStatusName(), runner.Name);
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// The profile of one model as the profile window shows it: ModelViewManager makes one per
	/// model when the model's profile view is on and hands it to the profile window through
	/// IViewManager.SetCurrentProfileView when the model becomes active.
	/// </summary>
	internal sealed class IProfileModel
	{
		private readonly global::Commands.ProjectController controller;
		private readonly AddInRegistry.ExperimentRunner runner;

		public IProfileModel(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner runner)
		{
			this.controller = controller;
			this.runner = runner;
		}

		/// <summary>The profile window's caption: the name of the model profiled, or null for none.</summary>
		public string GetSelectionText()
		{
			return runner?.Name;
		}
	}
}
