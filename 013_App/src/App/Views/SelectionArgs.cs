namespace App.Views
{
    /// <summary>
    /// What a selection change notification (SelectionChangedHandler) passes.
    /// </summary>
    internal class SelectionArgs : System.EventArgs
    {
    }
}
