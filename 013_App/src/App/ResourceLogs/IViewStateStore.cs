namespace App.ResourceLogs
{
    using App.ViewStates;

    /// <summary>
    /// The view a step panel is bound to: it gives and takes the layout the panel saves with the
    /// project, and clears its filter so a named process shows again.
    /// </summary>
    internal interface IViewStateStore
    {
        void GetViewState(ViewState state);

        void RestoreViewState(ViewState state);

        void ClearFilter(string name);
    }
}
