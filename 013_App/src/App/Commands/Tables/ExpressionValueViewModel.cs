/*
 * Shows one value of an expression as a watch-tree row. The constructor and resync use the
 * expression item's result-type hint to turn the current value into a child node. Token elements
 * get a TokenNode, other element and resource references get a ConnectorItem, and stock
 * reservations get a reservation node. DisplayValue6 and Children8 read from that node, and
 * DisplayValue6 falls back to the raw value's text when the node is not a ConnectorItem,
 * StockReservationNode or ReservationNode, or when there is no node. UpdateValue rebuilds the node
 * from getObject, refreshes it and raises a change for Value, while TokenNode feeds a token's
 * name, definition and run-time object to the shared tree-row base class.
 */
using App.Elements2;
using App.Support2;
using App.ViewStates;

namespace App.Commands.Tables
{
    internal sealed class ExpressionValueViewModel : IValueNode, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Row label: the numbered constructor passes the 1-based index as text, and other callers
        /// pass a fixed name such as "FirstItem" from ExpressionViewModel.
        /// </summary>
        private readonly string name;
        /// <summary>
        /// Called again on every resync and on the DisplayValue6 fallback; a null result leaves no
        /// node and makes DisplayValue6 return null.
        /// </summary>
        private readonly System.Func<global::Engine.ExpressionValue?> getObject;
        /// <summary>
        /// Node built from the current value; it is null when the value is null, yields no element
        /// or reservation, or the hint is a kind with no node.
        /// </summary>
        private IValueNode currentValue;
        /// <summary>
        /// Kind given by the parent row and returned unchanged by Type.
        /// </summary>
        private readonly ColumnKind type;
        /// <summary>
        /// Taken once from the item's hint in the constructor; resync switches on it again, so a
        /// rebuilt node always matches the kind chosen at construction.
        /// </summary>
        private Dorvetec.ExpressionResultType resultType;

        /// <summary>
        /// A row of a list: named by its 1-based number, showing the value the list held when the
        /// rows were built.
        /// </summary>
        public ExpressionValueViewModel(int index, global::Constraints.IExpressionItem data, global::Engine.ExpressionValue value, ColumnKind type)
            : this(index.ToString(), () => value, data, type)
        {
        }

        /// <summary>
        /// Builds the first node at once by calling getObject; unlike resync, a missing value here
        /// just leaves currentValue at its default null. Example: a
        /// StorageStockReservationReference hint whose value yields a storage reservation gives a
        /// StockReservationNode, and DisplayValue6 then shows its ItemText.
        /// </summary>
        public ExpressionValueViewModel(string name, System.Func<global::Engine.ExpressionValue?> getObject, global::Constraints.IExpressionItem data, ColumnKind type)
        {
            this.name = name;
            this.getObject = getObject;
            this.type = type;

            resultType = data.ExpressionResultTypeHint;
            switch (resultType)
            {
                case Dorvetec.ExpressionResultType.ElementReference:
                    var element = getObject()?.GetElement();
                    if (element != null)
                    {
                        switch (element)
                        {
                            // Token run-time elements get the TokenNode defined below; any other
                            // element falls to ConnectorItem.
                            case global::App.Tokens.TokenRunSpace machine:
                                this.currentValue = new global::AgentModel.TokenNode(machine);
                                break;
                            default:
                                this.currentValue = new ConnectorItem(element);
                                break;
                        }
                    }
                    break;
                // Both resource reference kinds resolve through GetElement, like element
                // references, but never become a TokenNode.
                case Dorvetec.ExpressionResultType.ResourceReservationReference:
                case Dorvetec.ExpressionResultType.ResourceSeizureReference:
                    var resReservation = getObject()?.GetElement();
                    if (resReservation != null)
                    {
                        this.currentValue = new ConnectorItem(resReservation);
                    }
                    break;
                case Dorvetec.ExpressionResultType.StorageStockReservationReference:
                    var storageReservation = getObject()?.GetStorageReservation();
                    if (storageReservation != null)
                    {
                        this.currentValue = new StockReservationNode(storageReservation);
                    }
                    break;
                case Dorvetec.ExpressionResultType.InventoryStockReservationReference:
                    var inventoryReservation = getObject()?.GetInventoryReservation();
                    if (inventoryReservation != null)
                    {
                        this.currentValue = new ReservationNode(inventoryReservation);
                    }
                    break;
                // Other hints build no node, so the row shows the value's ToString and has no
                // children.
                default:
                    break;
            }
        }

        public string Name => name;
        /// <summary>
        /// Checks the node against three types in a fixed order and returns that type's text; with
        /// no matching node it formats the current value from getObject, or returns null if there
        /// is none.
        /// </summary>
        public string DisplayValue6
        {
            get
            {
                var result = currentValue as ConnectorItem;
                if (result != null)
                {
                    return result.Value;
                }

                var s = currentValue as StockReservationNode;
                if (s != null)
                {
                    return s.ItemText;
                }

                var i = currentValue as ReservationNode;
                if (i != null)
                {
                    return i.ItemText;
                }

                // Reached for hints without a node, for a missing value, and for any node that is
                // not one of the three types checked above.
                var resultObject = getObject();
                if (resultObject == null)
                    return null;
                return resultObject.ToString();
            }
        }
        /// <summary>
        /// Null when there is no node; otherwise the node's own children.
        /// </summary>
        public System.Collections.Generic.IList<IValueNode> Children8
        {
            get
            {
                return this.currentValue?.Children;
            }
        }

        /// <summary>
        /// The interface's DisplayValue and Value both map to DisplayValue6, and Children and Items
        /// both map to Children8.
        /// </summary>
        string IValueNode.DisplayValue => DisplayValue6;
        System.Collections.Generic.IList<IValueNode> IValueNode.Children => Children8;
        string IValueNode.Value => DisplayValue6;
        System.Collections.Generic.IList<IValueNode> IValueNode.Items => Children8;

        public ColumnKind Type => type;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Always false; this class reports changes only through PropertyChanged in UpdateValue.
        /// </summary>
        public bool ValueChanged => false;

        /// <summary>
        /// resync must run first so that the refresh and the Value notification act on a node built
        /// from the current value, not the one made at construction.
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
            global::App.Elements.ElementRunSpace element;
            Dorvetec.ExpressionResultType expressionType = resultType;
            // There is no default case: for hints outside these four, currentValue keeps what it
            // held, which is null because the constructor builds nothing for them.
            switch (expressionType)
            {
                // Each case builds a new node even when the object is unchanged, so any state held
                // in the old node is dropped.
                case Dorvetec.ExpressionResultType.ElementReference:
                    element = getObject()?.GetElement();
                    if (element != null)
                    {
                        switch (element)
                        {
                            case global::App.Tokens.TokenRunSpace machine:
                                this.currentValue = new global::AgentModel.TokenNode(machine);
                                break;
                            default:
                                this.currentValue = new ConnectorItem(element);
                                break;
                        }
                    }
                    else
                        this.currentValue = null;
                    break;
                case Dorvetec.ExpressionResultType.ResourceReservationReference:
                case Dorvetec.ExpressionResultType.ResourceSeizureReference:
                    element = getObject()?.GetElement();
                    if (element != null)
                    {
                        this.currentValue = new ConnectorItem(element);
                    }
                    else
                        this.currentValue = null;
                    break;
                case Dorvetec.ExpressionResultType.StorageStockReservationReference:
                    var storageReservation = getObject()?.GetStorageReservation();
                    if (storageReservation != null)
                    {
                        this.currentValue = new StockReservationNode(storageReservation);
                    }
                    else
                        this.currentValue = null;
                    break;
                case Dorvetec.ExpressionResultType.InventoryStockReservationReference:
                    var inventoryReservation = getObject()?.GetInventoryReservation();
                    if (inventoryReservation != null)
                    {
                        this.currentValue = new ReservationNode(inventoryReservation);
                    }
                    else
                        this.currentValue = null;
                    break;

            }
        }
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace AgentModel
{
    /// <summary>
    /// Watch-tree row for a token an expression refers to: titled with the token's name, it
    /// expands as the tree's other run-time objects do, and after those rows into the token's
    /// associated object.
    /// </summary>
    internal sealed class TokenNode : global::App.Commands.Tables.TreeItemBase
    {
        /// <summary>
        /// The token this row describes; it is also the run-time object handed to the base class.
        /// </summary>
        private readonly global::App.Tokens.TokenRunSpace token;

        /// <summary>
        /// The base receives the model object from the token's run-time context, and token is
        /// dereferenced before the body runs, so it must not be null.
        /// </summary>
        public TokenNode(global::App.Tokens.TokenRunSpace token)
            : base(token.GetRunSpaceContext().GetModelObject())
        {
            this.token = token;
        }

        public override string Title => token.Name;

        /// <summary>
        /// Hands the base class the token's Definition as the element instance.
        /// </summary>
        protected override global::App.Elements.Element GetInstance()
        {
            return token.Definition;
        }

        protected override global::App.Elements.ElementRunSpace GetRunSpace()
        {
            return token;
        }

        /// <summary>
        /// Adds one extra ResourceNode row built from the token; runSpace is not used here.
        /// </summary>
        protected override void AddAdditionalSubItems(System.ComponentModel.BindingList<global::App.Commands.Tables.IValueNode> items, global::App.Elements.ElementRunSpace runSpace)
        {
            items.Add(new global::App.Commands.Tables.ResourceNode(token));
        }
    }
}
