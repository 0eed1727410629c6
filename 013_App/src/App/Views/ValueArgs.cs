namespace App.Views
{
    /// <summary>
    /// What a value change notification (ValueChangedHandler) passes.
    /// </summary>
    internal class ValueArgs : System.EventArgs
    {
    }
}
