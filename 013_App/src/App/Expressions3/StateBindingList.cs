namespace App.Expressions3
{
    using App.Model;
    using namespace2  = System.ComponentModel;

    // A binding list of state definitions that reports its changes to the owning collection
    internal class StateBindingList
    : namespace2.BindingList<StateVariable2>
    {
        private readonly global::App.Model.StateCollection collection;

        public StateBindingList(
            global::App.Model.StateCollection owner
            )
        {
            collection = owner;
        }

        protected override void RemoveItem(int index)
        {
            global::App.Model.StateVariable2 item = this[index];
            // Raises the notification while the item is still present, so listeners see the item
            // and its index before removal. The base removal raises its own notification
            // afterward.
            OnListChanged(new global::App.Support2.ListItemChangedArgs(item, index));
            base.RemoveItem(index);
        }

        /// <summary>
        /// Every list change goes to the owner first, so the name index never outlives a structural
        /// change.
        /// </summary>
        protected override void OnListChanged(namespace2.ListChangedEventArgs e)
        {
            // Delay indexing until someone actually uses it.
            collection.InvalidateNameIndex(e);

            base.OnListChanged(e);
        }

    }
}
