/*
 * Adapts a repeating definition's default tuple rows to the property grid's object collection
 * contract, so the grid can list, add, insert, remove and swap them. Each edit goes straight to
 * the DefaultTupleCollection passed in and then raises the matching grid event with the affected
 * row or indices. Subscribing to the name-changed or deleted event also hooks the owning
 * definition's PropertyChanged or property-removed notification, which is then relayed to this
 * collection's own subscribers.
 */
namespace App.Model {
    /// <summary>
    /// Represents a collection of related repeating tuples in a repeating group property definition.
    /// </summary>
    internal class RepeatGroupRowCollection : global::PropertyGrid.IObjectCollection, System.Collections.Generic.IEnumerable<global::PropertyGrid.IGridObject>, System.Collections.IEnumerable {
        private readonly global::App.Properties.RepeatingPropertyDefinition owner;
        /// <summary>
        /// The same collection object the owner hands out, so edits made here are seen by every
        /// holder of it.
        /// </summary>
        private readonly global::App.Bindings.DefaultTupleCollection rows;
        private event System.EventHandler nameChanged;
        private event System.EventHandler deleted;

        public event System.EventHandler<global::PropertyGrid.RowInsertedArgs> RowInserted;

        public event System.EventHandler<global::PropertyGrid.RowRemovedArgs> RowRemoved;

        public event System.EventHandler<global::PropertyGrid.RowsSwappedArgs> RowsSwapped;

        public RepeatGroupRowCollection(global::App.Properties.RepeatingPropertyDefinition owner, global::App.Bindings.DefaultTupleCollection rows) {
            this.owner = owner;
            this.rows = rows;
        }

        public global::PropertyGrid.IGridObject this[int index] {
            get {
                return this.rows[index];
            }
        }

        public int Count {
            get {
                return this.rows.Count;
            }
        }

        public string CollectionNameFormat {
            get {
                // The owner's current name goes into the resource format, and a literal " {0}" is
                // appended so the grid can later substitute a row number.
                return string.Format(global::AddInContexts.ResourceStrings.gA(), this.owner.Name) + " {0}";
            }
        }

        public event System.EventHandler CollectionNameChanged {
            add {
                // The owner is hooked only while a subscriber is added, so owner renames reach
                // nameChanged through OnOwnerPropertyChanged.
                this.owner.PropertyChanged += this.OnOwnerPropertyChanged;
                this.nameChanged += value;
            }

            remove {
                this.owner.PropertyChanged -= this.OnOwnerPropertyChanged;
                this.nameChanged -= value;
            }
        }

        private void OnOwnerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Other owner property changes are ignored.
            if (e.PropertyName == "Name") {
                this.nameChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public bool CanAdd {
            get {
                return true;
            }
        }

        public bool CanRemove {
            get {
                return true;
            }
        }

        public global::PropertyGrid.IGridObject AddNew() {
            var row = new DefaultTupleRow(this.owner);
            this.rows.Add(row);
            // The new row was appended, so its index is Count - 1; with two rows already present
            // it is reported at index 2.
            this.RowInserted?.Invoke(this, new global::PropertyGrid.RowInsertedArgs(row, this.rows.Count - 1));
            return row;
        }

        public void FinishEdits() {
        }

        public System.Collections.Generic.IEnumerator<global::PropertyGrid.IGridObject> GetEnumerator() {
            return this.rows.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.rows.GetEnumerator();
        }

        public object Insert(int index, global::PropertyGrid.IGridObject item, object state) {
            // Items that are not DefaultTupleRow instances are ignored and no event is raised;
            // null is returned in both cases.
            if (item is DefaultTupleRow row) {
                this.rows.Insert(index, row);
                this.RowInserted?.Invoke(this, new global::PropertyGrid.RowInsertedArgs(item, index));
            }

            return null;
        }

        public object Remove(global::PropertyGrid.IGridObject item, object state) {
            if (item is DefaultTupleRow row) {
                this.rows.Remove(row);
                this.RowRemoved?.Invoke(this, new global::PropertyGrid.RowRemovedArgs(item));
            }

            return null;
        }

        public void Swap(int first, int second) {
            // Both rows are read before either slot is written, so neither is lost during the
            // exchange.
            var firstRow = this.rows[first];
            var secondRow = this.rows[second];
            this.rows[first] = secondRow;
            this.rows[second] = firstRow;
            this.RowsSwapped?.Invoke(this, new global::PropertyGrid.RowsSwappedArgs(first, second));
        }

        public object KeyObject {
            get {
                // The underlying tuple collection serves as the identity key, so two wrappers over
                // the same rows share a key.
                return this.rows;
            }
        }

        public event System.EventHandler Deleted {
            add {
                // Deletion is detected through the owner's removal handler, which
                // NotifyPropertyRemoved on the owner raises.
                this.owner.AddPropertyRemovedHandler(this.OnOwnerRemoved);
                this.deleted += value;
            }

            remove {
                this.owner.RemovePropertyRemovedHandler(this.OnOwnerRemoved);
                this.deleted -= value;
            }
        }

        private void OnOwnerRemoved(object sender, System.EventArgs e) {
            this.deleted?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
