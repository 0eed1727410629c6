/*
 * Builds the watch-tree row for an expression item in a given run-time context. Its text is the
 * item count, and it always has three children: FirstItem, LastItem and an Items list. The
 * constructor maps the item's result-type hint to a ColumnKind that is used for this row and
 * passed to each child. UpdateValue swaps in fresh first and last rows, refreshes all three
 * children and raises a change for Value.
 */
using App.Support2;
using App.ViewStates;
using Editing;

namespace App.Commands.Tables
{
    internal class ExpressionViewModel : IValueNode, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Run-time context passed to every item query; the child lambdas read this field on each
        /// call.
        /// </summary>
        private readonly global::App.Elements.ElementRunSpace regiondData;
        private readonly global::Constraints.IExpressionItem variableData;
        private readonly ColumnKind type;

        public ExpressionViewModel(global::App.Elements.ElementRunSpace region, global::Constraints.IExpressionItem data)
        {
            regiondData = region;
            variableData = data;

            ColumnKind? iconIndex;
            // Example: an InventoryStockReservationReference hint gives ColumnKind.InventoryStock,
            // while an element reference takes its kind from the item's icon index, and a null
            // from the mapper becomes ColumnKind.Null.
            switch (data.ExpressionResultTypeHint)
            {
                case Dorvetec.ExpressionResultType.ElementReference:
                    iconIndex = ElementIconMapper.MapIconIndex(data.ElementIconIndex);
                    break;
                case Dorvetec.ExpressionResultType.ResourceReservationReference:
                case Dorvetec.ExpressionResultType.ResourceSeizureReference:
                    iconIndex = ColumnKind.Resource;
                    break;
                case Dorvetec.ExpressionResultType.StorageStockReservationReference:
                    iconIndex = ColumnKind.Storage;
                    break;
                case Dorvetec.ExpressionResultType.InventoryStockReservationReference:
                    iconIndex = ColumnKind.InventoryStock;
                    break;
                default:
                    iconIndex = ColumnKind.Null;
                    break;
            }
            this.type = iconIndex ?? ColumnKind.Null;

            // Child order is fixed as FirstItem, LastItem, Items; UpdateValue relies on the first
            // two sitting at indexes 0 and 1.
            this.values.Add(new ExpressionValueViewModel("FirstItem", () =>
            {
                return data.GetFirstItem(regiondData);
            }, variableData, type));
            this.values.Add(new ExpressionValueViewModel("LastItem", () =>
            {
                return data.GetLastItem(regiondData);
            }, variableData, type));
            this.values.Add(new ItemsViewModel(regiondData, variableData, type));
        }

        private readonly System.ComponentModel.BindingList<IValueNode> values = new System.ComponentModel.BindingList<IValueNode>();
        public string Name => variableData.Name;
        /// <summary>
        /// Recounts through the item on each read, so the shown count tracks the current context.
        /// </summary>
        public string ItemCount => this.variableData.GetItemCount(regiondData).ToString();
        public System.Collections.Generic.IList<IValueNode> Children7
        {
            get
            {
                return this.values;
            }
        }

        string IValueNode.DisplayValue => ItemCount;
        System.Collections.Generic.IList<IValueNode> IValueNode.Children => Children7;
        string IValueNode.Value => ItemCount;
        System.Collections.Generic.IList<IValueNode> IValueNode.Items => Children7;

        public ColumnKind Type
        {
            get
            {
                return this.type;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        public bool ValueChanged => false;

        /// <summary>
        /// Removes index 0 twice to drop FirstItem and LastItem, which leaves the Items row at 0,
        /// then inserts new rows back at 0 and 1; on the BindingList each removal and insertion
        /// raises its own list change.
        /// </summary>
        public void UpdateValue(bool forceUpdate)
        {
            values.RemoveAt(0);
            values.RemoveAt(0); 
            values.Insert(0, new ExpressionValueViewModel("FirstItem", () =>
            {
                return this.variableData.GetFirstItem(regiondData);
            }, variableData, type));

            values.Insert(1, new ExpressionValueViewModel("LastItem", () =>
            {
                return this.variableData.GetLastItem(regiondData);
            }, variableData, type));

            // The loop also reaches the new rows, whose resync reruns the first and last item
            // queries, and the Items row, which rebuilds when the generation has changed.
            foreach (var item in this.values)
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
