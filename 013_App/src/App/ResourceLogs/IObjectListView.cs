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

        /// <summary>Attaches the view that shows the list's items; the list adds its items to it.</summary>
        void SetView(IObjectHost view);

        void SelectObject(IBrowsableObject item);

        void EditObject(IBrowsableObject item);

        void RemoveObject(IBrowsableObject item);
    }
}
