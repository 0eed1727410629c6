namespace App.ResourceLogs
{
    /// <summary>
    /// What feeds a property grid its rows and takes the edits made in it (the property grid
    /// controller); the grid and its drop-downs hold it, the editor dialogs are made for it.
    /// </summary>
    internal interface IPropertySource
    {
    }
}
