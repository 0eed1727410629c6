using Commands;

namespace App.ResourceLogs
{
    /// <summary>
    /// One window of the workbench that a view set can open, show, rename and close; HostView is
    /// the window once created, and null before that or after it closed.
    /// </summary>
    internal interface IViewDescriptor
    {
        object HostView { get; }

        int ViewType { get; }

        App.ListViews.ISelectionProvider ViewUI { get; }

        bool RemoveViewOnClose { get; }

        /// <summary>Returns the window only when this call created it.</summary>
        object CreateViewIfNeeded(IWorkbenchServices services);

        void ShowView(IWorkbenchServices services);

        void CloseView(IWorkbenchServices services);

        void UpdateName(IWorkbenchServices services, string name);

        /// <summary>True when the closed window was this descriptor's, which then forgets it.</summary>
        bool CheckCloseView(object view);
    }
}
