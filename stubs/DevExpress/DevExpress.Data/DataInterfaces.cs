// Stand-in for DevExpress Data: IDisplayNameProvider (the captions a data source gives its fields) and the
// selection-changed arguments of data-aware views.
using System.ComponentModel;

namespace DevExpress.Data
{
    public interface IDisplayNameProvider
    {
        string GetDataSourceDisplayName();

        string GetFieldDisplayName(string[] fieldAccessors);
    }

    public class SelectionChangedEventArgs : System.EventArgs
    {
        public SelectionChangedEventArgs() : this(CollectionChangeAction.Refresh, int.MinValue) { }

        public SelectionChangedEventArgs(CollectionChangeAction action, int controllerRow)
        {
            Action = action;
            ControllerRow = controllerRow;
        }

        public CollectionChangeAction Action { get; }
        public int ControllerRow { get; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
