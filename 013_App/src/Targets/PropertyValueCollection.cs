/*
 * Adapts a list of add-in key/value pairs to a property grid's object collection. It parses the
 * serialized pairs at construction, turns each into a PropertyValue row, and rebuilds the
 * serialized text after each add, insert, remove or row edit. The new text goes back through the
 * change callback. Row events tell the grid which rows changed. The Deleted event is raised
 * whenever the backing store reports a change. Handlers are registered only while a store exists.
 */
using PropertyGrid;
using GalteZa.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Targets
{
    [global::System.Reflection.DefaultMember("Item")]
    internal class PropertyValueCollection : IObjectCollection, IEnumerable<IGridObject>
    {
        // Fields

        private readonly App.Definitions.PropertyValueStore store;

        /// <summary>
        /// Supplies the collection name and the key names offered as choices on each row.
        /// </summary>
        private readonly CollectionSchemaProperty schemaProperty;

        /// <summary>
        /// Receives the re-serialized pair string after each commit; may be null, in which case
        /// commits have no effect beyond building the string.
        /// </summary>
        private readonly Action<string> changeCallback;

        /// <summary>
        /// Raised from OnStoreChanged; all handler lists below are updated with compare-and-swap
        /// loops rather than locks.
        /// </summary>
        private EventHandler deleted;

        private EventHandler<RowInsertedArgs> rowInserted;

        private EventHandler<RowRemovedArgs> rowRemoved;

        private EventHandler<RowsSwappedArgs> rowsSwapped;

        /// <summary>
        /// Row order follows the order of pairs in the serialized string, then later inserts and
        /// swaps.
        /// </summary>
        private readonly List<PropertyValue> items = new List<PropertyValue>();

        // Constructors

        public PropertyValueCollection(App.Definitions.PropertyValueStore parent, CollectionSchemaProperty schemaProperty, string serializedPairs, Action<string> changeCallback)
        {
            this.store = parent;
            this.schemaProperty = schemaProperty;
            this.changeCallback = changeCallback;
            // Each parsed pair becomes one row in parse order; rows are built before any callback
            // is set up to fire, so construction commits nothing.
            foreach (KeyValuePair<string, string> pair in AddInPropertyValueHelper.NameValuePairsFromString(serializedPairs))
            {
                PropertyValue propertyValue = new PropertyValue(this);
                propertyValue.SetKey(pair.Key);
                propertyValue.SetValue(pair.Value);
                this.GetItems().Add(propertyValue);
            }
        }

        // Property accessors

        private App.Definitions.PropertyValueStore Store => this.store;

        // Instance methods

        [SpecialName]
        public CollectionSchemaProperty GetDescriptor()
        {
            return this.schemaProperty;
        }

        [SpecialName]
        private Action<string> GetChangeCallback()
        {
            return this.changeCallback;
        }

        [SpecialName]
        private List<PropertyValue> GetItems()
        {
            return this.items;
        }

        public void CommitChanges()
        {
            // Rows whose key is null or empty are skipped, and ToDictionary throws
            // ArgumentException if two rows share a key. For rows ("a","1"), (null,"2") and
            // ("b","3"), the dictionary passed on is {a:1, b:3}.
            string toCopy = AddInPropertyValueHelper.NameValuePairsToString(Enumerable.ToDictionary(this.GetItems().Where(item => !string.IsNullOrEmpty(item.GetKey())), item => item.GetKey(), item => item.GetValue()));
            Action<string> action = this.GetChangeCallback();
            if (action != null)
            {
                action(toCopy);
            }
        }

        [SpecialName]
        public IGridObject get_Item(int index)
        {
            // Index outside 0..Count-1 throws ArgumentOutOfRangeException from List.
            return this.GetItems()[index];
        }

        // Instance properties

        public int Count => this.GetItems().Count;

        /// <summary>
        /// The resource format is filled with the descriptor name, then " {0}" is appended, leaving
        /// a placeholder for the caller to fill.
        /// </summary>
        public string CollectionNameFormat => string.Concat(string.Format(AddInContexts.ResourceStrings.GetCollectionNameFormat(), this.GetDescriptor().Name), " {0}");

        /// <summary>
        /// Handlers for CollectionNameChanged are not stored, so the event is never raised.
        /// </summary>
        [SpecialName]
        public void add_CollectionNameChanged(EventHandler value)
        {
        }

        [SpecialName]
        public void remove_CollectionNameChanged(EventHandler value)
        {
        }

        public bool CanAdd => true;

        public bool CanRemove => true;

        /// <summary>
        /// The new row has no key, so the commit here leaves it out of the serialized text until a
        /// key is set. The event reports index Count-1 because the row was appended.
        /// </summary>
        public IGridObject AddNew()
        {
            PropertyValue newItem = new PropertyValue(this);
            this.GetItems().Add(newItem);
            this.CommitChanges();
            this.rowInserted?.Invoke(this, new RowInsertedArgs(newItem, this.GetItems().Count - 1));
            return newItem;
        }

        /// <summary>
        /// Nothing is pending here, since each change is committed as it happens.
        /// </summary>
        public void FinishEdits()
        {
        }

        public IEnumerator<IGridObject> GetEnumerator()
        {
            return this.GetItems().Cast<IGridObject>().GetEnumerator();
        }

        public object Insert(int index, IGridObject item, object state)
        {
            // Items that are not PropertyValue instances cause an InvalidCastException before the
            // list changes.
            this.GetItems().Insert(index, (PropertyValue)item);
            this.CommitChanges();
            this.rowInserted?.Invoke(this, new RowInsertedArgs(item, index));
            return null;
        }

        public object Remove(IGridObject item, object state)
        {
            // If the item is absent, List.Remove changes nothing, yet the commit and the
            // RowRemoved event still run.
            this.GetItems().Remove((PropertyValue)item);
            this.CommitChanges();
            this.rowRemoved?.Invoke(this, new RowRemovedArgs(item));
            return null;
        }

        /// <summary>
        /// Raises RowsSwapped only; the new order reaches the change callback at the next
        /// CommitChanges. Indices out of range throw before any element moves.
        /// </summary>
        public void Swap(int first, int second)
        {
            PropertyValue temp = this.GetItems()[first];
            this.GetItems()[first] = this.GetItems()[second];
            this.GetItems()[second] = temp;
            this.rowsSwapped?.Invoke(this, new RowsSwappedArgs(first, second));
        }

        public object KeyObject => this.GetDescriptor();

        [SpecialName]
        private void AddDeletedHandler(EventHandler value)
        {
            EventHandler eventHandler = this.deleted;
            EventHandler eventHandler2, eventHandler3;
            // Retries when another thread replaced the handler field between the read and the
            // exchange, so no concurrent subscription is lost.
            do
            {
                eventHandler2 = eventHandler;
                eventHandler3 = (EventHandler)Delegate.Combine(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.deleted, eventHandler3, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        [SpecialName]
        private void RemoveDeletedHandler(EventHandler value)
        {
            EventHandler eventHandler = this.deleted;
            EventHandler eventHandler2, eventHandler3;
            do
            {
                eventHandler2 = eventHandler;
                eventHandler3 = (EventHandler)Delegate.Remove(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.deleted, eventHandler3, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        [SpecialName]
        public void add_Deleted(EventHandler value)
        {
            // With no store, the handler is dropped silently and Deleted will never reach it.
            if (this.Store == null)
            {
                return;
            }
            // Each added handler also adds one OnStoreChanged subscription on the store.
            this.Store.Changed += new EventHandler(this.OnStoreChanged);
            this.AddDeletedHandler(value);
        }

        [SpecialName]
        public void remove_Deleted(EventHandler value)
        {
            if (this.Store == null)
            {
                return;
            }
            // Delegate equality matches on target and method, so this detaches one of the
            // OnStoreChanged subscriptions added earlier.
            this.Store.Changed -= new EventHandler(this.OnStoreChanged);
            this.RemoveDeletedHandler(value);
        }

        private void OnStoreChanged(object sender, EventArgs e)
        {
            // Any store change, not just a deletion, raises Deleted to the grid.
            this.deleted?.Invoke(this, EventArgs.Empty);
        }

        [SpecialName]
        public void add_RowInserted(EventHandler<RowInsertedArgs> value)
        {
            EventHandler<RowInsertedArgs> eventHandler = this.rowInserted;
            EventHandler<RowInsertedArgs> eventHandler2, eventHandler3;
            // The same compare-and-swap pattern as AddDeletedHandler, applied to the RowInserted
            // handlers.
            do
            {
                eventHandler2 = eventHandler;
                eventHandler3 = (EventHandler<RowInsertedArgs>)Delegate.Combine(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler<RowInsertedArgs>>(ref this.rowInserted, eventHandler3, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        [SpecialName]
        public void remove_RowInserted(EventHandler<RowInsertedArgs> value)
        {
            EventHandler<RowInsertedArgs> eventHandler = this.rowInserted;
            EventHandler<RowInsertedArgs> eventHandler2, eventHandler3;
            // Removing a handler that was never added leaves the list unchanged, and the loop
            // still ends after one successful exchange.
            do
            {
                eventHandler2 = eventHandler;
                eventHandler3 = (EventHandler<RowInsertedArgs>)Delegate.Remove(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler<RowInsertedArgs>>(ref this.rowInserted, eventHandler3, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        [SpecialName]
        public void add_RowRemoved(EventHandler<RowRemovedArgs> value)
        {
            EventHandler<RowRemovedArgs> eventHandler = this.rowRemoved;
            EventHandler<RowRemovedArgs> eventHandler2, eventHandler3;
            do
            {
                eventHandler2 = eventHandler;
                eventHandler3 = (EventHandler<RowRemovedArgs>)Delegate.Combine(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler<RowRemovedArgs>>(ref this.rowRemoved, eventHandler3, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        [SpecialName]
        public void remove_RowRemoved(EventHandler<RowRemovedArgs> value)
        {
            EventHandler<RowRemovedArgs> eventHandler = this.rowRemoved;
            EventHandler<RowRemovedArgs> eventHandler2, eventHandler3;
            do
            {
                eventHandler2 = eventHandler;
                eventHandler3 = (EventHandler<RowRemovedArgs>)Delegate.Remove(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler<RowRemovedArgs>>(ref this.rowRemoved, eventHandler3, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        [SpecialName]
        public void add_RowsSwapped(EventHandler<RowsSwappedArgs> value)
        {
            EventHandler<RowsSwappedArgs> eventHandler = this.rowsSwapped;
            EventHandler<RowsSwappedArgs> eventHandler2, eventHandler3;
            do
            {
                eventHandler2 = eventHandler;
                eventHandler3 = (EventHandler<RowsSwappedArgs>)Delegate.Combine(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler<RowsSwappedArgs>>(ref this.rowsSwapped, eventHandler3, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        [SpecialName]
        public void remove_RowsSwapped(EventHandler<RowsSwappedArgs> value)
        {
            EventHandler<RowsSwappedArgs> eventHandler = this.rowsSwapped;
            EventHandler<RowsSwappedArgs> eventHandler2, eventHandler3;
            do
            {
                eventHandler2 = eventHandler;
                eventHandler3 = (EventHandler<RowsSwappedArgs>)Delegate.Remove(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange<EventHandler<RowsSwappedArgs>>(ref this.rowsSwapped, eventHandler3, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// The explicit interface members forward to the named accessors above, so grid code and
        /// direct callers share one behaviour.
        /// </summary>
        IGridObject IObjectCollection.this[int index] => this.get_Item(index);

        event EventHandler IObjectCollection.CollectionNameChanged { add { this.add_CollectionNameChanged(value); } remove { this.remove_CollectionNameChanged(value); } }

        event EventHandler IObjectCollection.Deleted { add { this.add_Deleted(value); } remove { this.remove_Deleted(value); } }

        event EventHandler<RowInsertedArgs> IObjectCollection.RowInserted { add { this.add_RowInserted(value); } remove { this.remove_RowInserted(value); } }

        event EventHandler<RowRemovedArgs> IObjectCollection.RowRemoved { add { this.add_RowRemoved(value); } remove { this.remove_RowRemoved(value); } }

        event EventHandler<RowsSwappedArgs> IObjectCollection.RowsSwapped { add { this.add_RowsSwapped(value); } remove { this.remove_RowsSwapped(value); } }

        /// <summary>
        /// The non-generic enumerator forwards to the generic one, which casts each row to
        /// IGridObject.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
