namespace App.Commands
{
    /// <summary>
    /// One group of a list view, by name, and whether it is expanded.
    /// </summary>
    internal sealed class ListViewGroupState
    {
        private string name;

        private bool expanded;

        public string A()
        {
            return name;
        }

        public void A(string value)
        {
            name = value;
        }

        public bool a()
        {
            return expanded;
        }

        public void A(bool value)
        {
            expanded = value;
        }

        public string GetName() => A();

        public void SetName(string value) => A(value);

        public bool IsEnabled() => a();

        public void SetEnabled(bool value) => A(value);
    }
}
