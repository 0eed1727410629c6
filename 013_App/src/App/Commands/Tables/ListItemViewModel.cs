/*
 * Shows one object of a list as a watch-tree row by wrapping the object from getObject in a
 * ConnectorItem and passing through the wrapper's text, children and kind. With no object it shows
 * "Nothing", has no children and reports ColumnKind.Button. UpdateValue wraps the current object
 * again, refreshes the wrapper and raises a change for Value.
 */
using App.Elements2;
using App.Support2;
using App.ViewStates;

namespace App.Commands.Tables
{
    internal sealed class ListItemViewModel : IValueNode, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly string name;
        /// <summary>
        /// Called once at construction and again on every resync; the numbered constructor's lambda
        /// always returns the same captured object.
        /// </summary>
        private readonly System.Func<global::App.Facility.ObjectRunSpace> getObject;
        private IValueNode currentValue;

        /// <summary>
        /// A member of a list: named by its 1-based number, showing the object the list held when
        /// the rows were built.
        /// </summary>
        public ListItemViewModel(int index, global::App.Facility.ObjectRunSpace item)
            : this(index.ToString(), () => item)
        {
        }

        /// <summary>
        /// intelligentObject is the getter stored in getObject; a null result leaves the row empty.
        /// </summary>
        public ListItemViewModel(string name, System.Func<global::App.Facility.ObjectRunSpace> intelligentObject)
        {
            this.name = name;
            this.getObject = intelligentObject;

            var iOBject = getObject();
            if (iOBject != null)
            {
                this.currentValue = new ConnectorItem(iOBject);
            }
            else
            {
                this.currentValue = null;
            }
        }

        public string Name => name;
        public string DisplayValue7
        {
            get
            {
                return this.currentValue?.DisplayValue ?? "Nothing";
            }
        }
        public System.Collections.Generic.IList<IValueNode> Children9 => this.currentValue?.Children;

        string IValueNode.DisplayValue => DisplayValue7;
        System.Collections.Generic.IList<IValueNode> IValueNode.Children => Children9;
        string IValueNode.Value => DisplayValue7;
        System.Collections.Generic.IList<IValueNode> IValueNode.Items => Children9;

        /// <summary>
        /// With no object the row falls back to ColumnKind.Button instead of taking a kind from a
        /// wrapper.
        /// </summary>
        public ColumnKind Type => this.currentValue?.Type ?? ColumnKind.Button;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public bool ValueChanged => false;

        /// <summary>
        /// A new ConnectorItem is made on each call before it is refreshed, so state held by the
        /// previous wrapper does not carry over.
        /// </summary>
        public void UpdateValue(bool forceUpdate)
        {
            resync();
            this.currentValue?.UpdateValue(forceUpdate);
            NotifyPropertyChanged("Value");
        }

        //reset the underlying object in case the variable has been swapped to an object in models
        //that has different type for this to react properly
        private void resync()
        {
            var iOBject = getObject();
            if (iOBject != null)
            {
                this.currentValue = new ConnectorItem(iOBject);
            }
            else
            {
                this.currentValue = null;
            }
        }
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
