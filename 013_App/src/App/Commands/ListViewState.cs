namespace App.Commands
{
    /// <summary>
    /// The view state of a list view: its groups, each with whether it is expanded.
    /// </summary>
    internal sealed class ListViewState
    {
        private ListViewGroupState[] groups;

        public ListViewGroupState[] A()
        {
            return groups;
        }

        public void A(ListViewGroupState[] value)
        {
            groups = value;
        }

        public ListViewGroupState[] GetItems() => A();

        public void SetItems(ListViewGroupState[] value) => A(value);
    }
}
