namespace App.ResourceLogs
{
    /// <summary>
    /// A project tree item that opens what it stands for when it is activated.
    /// </summary>
    internal interface INavigable
    {
        void NavigateTo();
    }
}
