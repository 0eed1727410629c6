using Commands;

namespace App.ResourceLogs
{
	/// <summary>
	/// Makes the editor of a tracked object: the editor control for the object, its editing setup
	/// with the controller, and the host view that shows the editor in the workbench.
	/// </summary>
	internal interface IUiFactory<TObject, TUI>
	{
		TUI CreateUIFor(TObject obj);

		void SetupEditingFor(TObject obj, ProjectController controller);

		object CreateHostView(IWorkbenchServices services, TUI ui);
	}
}
