/*
 * Turns a list of run-time objects, read through a getter, into numbered ListItemViewModel rows
 * under an "Items" label whose text is the list's count. Rows are rebuilt only when the context's
 * time source reports a new generation or a refresh is forced. They are first built lazily on the
 * first read of Children14.
 */
using App.Support2;
using App.ViewStates;
using App.Model;

namespace App.Commands.Tables
{
    internal class ListItemsViewModel : IValueNode, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Called on every Value read and every rebuild; it may return null, which gives a null
        /// Value and no rows.
        /// </summary>
        private readonly System.Func<System.Collections.Generic.List<global::App.Facility.ObjectRunSpace>> listcheck;
        /// <summary>
        /// Without a context, or when its run space has no time source, checkAndUpdate never builds
        /// rows and Children14 stays empty.
        /// </summary>
        private readonly StateRunSpace context;
        private readonly System.ComponentModel.BindingList<IValueNode> items;
        private int lastGeneration = -1;

        public ListItemsViewModel(System.Func<System.Collections.Generic.List<global::App.Facility.ObjectRunSpace>> runSpace, StateRunSpace context)
        {
            this.listcheck = runSpace;
            this.context = context;
            this.items = new System.ComponentModel.BindingList<IValueNode>();
        }

        public string ItemsLabel => "Items";

        /// <summary>
        /// Example: a list of two objects reads "2". This public property also serves as the
        /// interface's Value.
        /// </summary>
        public string Value
        {
            get
            {
                var currentList = this.listcheck();
                if (currentList != null)
                {
                    return currentList.Count.ToString();
                }
                return null;
            }
        }


        private void checkAndUpdate(bool forceUpdate)
        {
            if (context != null && context.GetRunSpace().GetTimeSource() != null)
            {
                // Example: with a stored generation of 4 and the time source now at 5, the rows
                // are cleared and rebuilt as "1", "2" and so on from the current list.
                if (forceUpdate || lastGeneration != context.GetRunSpace().GetTimeSource().GetGeneration())
                {
                    lastGeneration = context.GetRunSpace().GetTimeSource().GetGeneration();

                    this.items.Clear();
                    int index = 1;
                    var currentList = this.listcheck();
                    if (currentList != null)
                    {
                        foreach (var item in currentList)
                        {
                            // Each row is named by its number and shows the object held now.
                            items.Add(new ListItemViewModel(index, item));
                            index++;
                        }
                    }
                }
            }
        }

        public System.Collections.Generic.IList<IValueNode> Children14
        {
            get
            {
                checkAndUpdate(false);
                return this.items;
            }
        }

        string IValueNode.Name => ItemsLabel;
        string IValueNode.DisplayValue => Value;
        System.Collections.Generic.IList<IValueNode> IValueNode.Children => Children14;
        System.Collections.Generic.IList<IValueNode> IValueNode.Items => Children14;

        public ColumnKind Type => ColumnKind.Property;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public bool ValueChanged => false;

        /// <summary>
        /// Rebuilds first, then refreshes each row so that it wraps its object again; nameof gives
        /// the same "Value" name that the other rows raise.
        /// </summary>
        public void UpdateValue(bool forceUpdate)
        {
            checkAndUpdate(forceUpdate);
            foreach (var item in this.items)
            {
                item.UpdateValue(forceUpdate);
            }
            NotifyPropertyChanged(nameof(this.Value));
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
