namespace App.ResourceLogs
{
    using System;

    /// <summary>
    /// A list of browsable objects under one name (a library, the project's symbols, the gauge looks),
    /// and what the browser does with its items.
    /// </summary>
    internal interface IObjectListView
    {
        string ListName { get; }

        void SelectObject(IBrowsableObject item);

        void EditObject(IBrowsableObject item);

        void RemoveObject(IBrowsableObject item);
    }
}
