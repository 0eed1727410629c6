using System.Collections.Generic;
using App.ListViews;
using App.Model;
using Commands;

namespace App.Caching
{
    /// <summary>
    /// The start view's model: the page shown in the start view, kept for the controller it was
    /// made for. Like the other pages it has no selection of its own.
    /// </summary>
    internal class ModelEditorView : ISelectionProvider
    {
        private readonly ProjectController controller;

        public ModelEditorView(ProjectController controller)
        {
            this.controller = controller;
        }

        public IEnumerable<object> SelectedObjects => null;

        public PropertyGridContext SelectionContext => null;

        public string Description => null;

        public bool OwnsObject(object item) => false;

        public bool SelectObject(object item, string name)
        {
            return false;
        }
    }
}
