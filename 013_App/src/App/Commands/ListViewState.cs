namespace App.Commands
{
    /// <summary>
    /// The view state of a list view: its groups, each with whether it is expanded.
    /// </summary>
    internal sealed class ListViewState
    {
        private RN[] groups;

        public RN[] A()
        {
            return groups;
        }

        public void A(RN[] value)
        {
            groups = value;
        }

        public RN[] GetItems() => A();

        public void SetItems(RN[] value) => A(value);
    }
}
