/*
 * A binding list of named views that share one ObjectView: AddNew makes a view for that ObjectView
 * and adds it, and every insertion or removal is reported to the ObjectView.
 */
using System.ComponentModel;
using App.Tokens;
using Displays;

namespace App.Model2
{
    internal class NamedViewList : BindingList<NamedView>
    {
        private readonly ObjectView view;

        public NamedViewList(ObjectView view)
        {
            this.view = view;
        }

        protected override object AddNewCore()
        {
            var namedView = new NamedView(view);
            Add(namedView);
            return namedView;
        }

        protected override void InsertItem(int index, NamedView item)
        {
            base.InsertItem(index, item);
            // The view is told about each insertion after the base list has
            // changed.
            view.OnViewAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            // The item is taken before removal, since the index no longer refers to it afterwards.
            var removed = this[index];
            base.RemoveItem(index);
            view.OnViewDeleted(removed);
        }
    }
}
