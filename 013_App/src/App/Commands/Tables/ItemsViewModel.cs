/*
 * Lists every item of an expression as numbered child rows. The rows are rebuilt lazily from the
 * run-time context when its time source reports a new generation or when a refresh is forced. This
 * row's own text is the item count, and each child is an ExpressionValueViewModel holding a fixed
 * snapshot of one item.
 */
using App.Support2;
using App.ViewStates;

namespace App.Commands.Tables
{
    internal class ItemsViewModel : IValueNode, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly global::App.Elements.ElementRunSpace regiondData;
        private readonly global::Constraints.IExpressionItem variableData;
        /// <summary>
        /// Kind handed to each child row; this row's own Type is always ColumnKind.Property.
        /// </summary>
        private readonly ColumnKind type;
        private readonly System.ComponentModel.BindingList<IValueNode> items = new System.ComponentModel.BindingList<IValueNode>();
        /// <summary>
        /// Starts at -1 so that the first check rebuilds, unless the time source itself reports -1.
        /// </summary>
        private int lastGeneration = -1;

        public ItemsViewModel(global::App.Elements.ElementRunSpace regiondData, global::Constraints.IExpressionItem variableData, ColumnKind type)
        {
            this.regiondData = regiondData;
            this.variableData = variableData;
            this.type = type;
        }


        public string Name => "Items";
        public string ItemCount
        {
            get
            {
                return this.variableData.GetItemCount(regiondData).ToString();
            }
        }


        private void checkAndUpdate(bool forceUpdate)
        {
            // Rebuilds on a force or a generation change; otherwise reads within one generation
            // reuse the same row objects.
            if (forceUpdate || lastGeneration != regiondData.GetTimeSource().GetGeneration())
            {
                lastGeneration = regiondData.GetTimeSource().GetGeneration();

                // Example: with three items the rows are named "1", "2" and "3"; if there are no
                // items the list stays cleared.
                items.Clear();
                int index = 1;
                foreach (var item in variableData.GetItems(regiondData))
                {
                    items.Add(new ExpressionValueViewModel(index, variableData, item, type));
                    index++;
                }
            }
        }

        public System.Collections.Generic.IList<IValueNode> Children13
        {
            get
            {
                checkAndUpdate(false);
                return this.items;
            }
        }

        string IValueNode.DisplayValue => ItemCount;
        System.Collections.Generic.IList<IValueNode> IValueNode.Children => Children13;
        string IValueNode.Value => ItemCount;
        System.Collections.Generic.IList<IValueNode> IValueNode.Items => Children13;

        public ColumnKind Type => ColumnKind.Property;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public bool ValueChanged => false;

        /// <summary>
        /// Rows are rebuilt before they are refreshed, so new rows are also updated in this call.
        /// </summary>
        public void UpdateValue(bool forceUpdate)
        {
            checkAndUpdate(forceUpdate);
            foreach (var item in this.items)
            {
                item.UpdateValue(forceUpdate);
            }
            NotifyPropertyChanged("Value");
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
