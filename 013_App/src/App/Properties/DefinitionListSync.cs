namespace App.Properties {
    /// <summary>
    /// Keeps a list of property definitions in step with the rows of a repeat group.
    /// </summary>
    internal abstract class DefinitionListSync : global::App.Model.PropertyGridContext {
        private readonly RepeatGroup repeatGroup;
        private global::App.ResourceLocations.UpdateLock addLock;
        private global::App.ResourceLocations.UpdateLock removeLock;
        private object pendingSnapshot;
        private global::App.ResourceLocations.UpdateLock changeLock;

        /// <summary>
        /// Overridable method that creates a new child definition for a row of the repeat group.
        /// </summary>
        protected abstract global::App.Model.PropertyDefinition CreateDefinition(global::App.Model.TableRow property);

        /// <summary>
        /// Overridable method that updates an existing definition.
        /// </summary>
        protected abstract void UpdateDefinition(global::App.Model.PropertyDefinition definition, global::App.Model.TableRow property);

        /// <summary>
        /// Overridable method that determines if a change made to the source item collection 
        /// requires re-creating a definition of a different type.
        /// </summary>
        /// <param name="source">The row of the source collection that was updated.</param>
        /// <param name="target">The current definition corresponding to the source row.</param>
        protected abstract bool NeedsDifferentType(global::App.Model.TableRow source, global::App.Model.PropertyDefinition target);

        /// <summary>
        /// Creates an new instance.
        /// </summary>
        public DefinitionListSync(string name, RepeatGroup property, global::AgentStatistics.ModelContext parent) : base(name, parent) {
            // Each kind of change has its own lock, so suppressing one kind of event never hides
            // the other two. A lock with no owner is passed null.
            addLock = new global::App.ResourceLocations.UpdateLock(null);
            removeLock = new global::App.ResourceLocations.UpdateLock(null);
            changeLock = new global::App.ResourceLocations.UpdateLock(null);
            repeatGroup = property;
            // The definition list follows the rows only through this handler. A row added, changed
            // or removed while its matching lock is held leaves the definition list untouched.
            repeatGroup.HXN.ListChanged += this.OnSourceListChanged;
        }

        /// <summary>
        /// Mirrors additions, changes and removals of the repeat group's rows in the definition list.
        /// </summary>
        private void OnSourceListChanged(object sender, System.ComponentModel.ListChangedEventArgs e) {
            switch (e.ListChangedType) {
            case System.ComponentModel.ListChangedType.ItemAdded:
                // While addLock is held, the caller inserts the definition itself. A second insert
                // from this event would duplicate it and shift every later index by one.
                if (!addLock.A()) {
                    global::App.Model.PropertyDefinition definition = this.CreateDefinition(repeatGroup.HXN[e.NewIndex]);
                    // Definitions are kept at the same index as their rows, so the new definition
                    // goes at the event's NewIndex rather than at the end.
                    Bw().Insert(e.NewIndex, definition);
                }
                break;
            case System.ComponentModel.ListChangedType.ItemChanged:
                if (!changeLock.A()) {
                    // ItemChanged is keyed by NewIndex on both lists. This works only while the
                    // two lists have the same length and order.
                    this.UpdateDefinition(Bw()[e.NewIndex], repeatGroup.HXN[e.NewIndex]);
                }
                break;
            case System.ComponentModel.ListChangedType.ItemDeleted:
                if (!removeLock.A()) {
                    // A removal by index expects the definition at that index to still be present.
                    // When removeLock is held, CaptureSnapshot has already taken it out.
                    Bw().RemoveAt(e.NewIndex);
                }
                break;
            }
        }

        /// <summary>
        /// Re-creates the definition at an index when its row needs a different type, or puts back a saved definition.
        /// Returns the snapshot of the definition that was replaced.
        /// </summary>
        internal object ResolveValue(int index, object state) {
            // A null state means a first run: the row is checked and the definition rebuilt if
            // needed. Any other state is a snapshot handed back by an earlier call, and it is put
            // back in place.
            if (state == null) {
                if (this.NeedsDifferentType(repeatGroup.HXN[index], Bw()[index])) {
                    DefinitionSnapshot snapshot;
                    // CaptureSnapshot takes the definition out of the list. removeLock keeps an
                    // ItemDeleted raised during that removal from removing a second definition.
                    using (removeLock.b()) {
                        snapshot = this.CaptureSnapshot(index);
                    }

                    // The replacement definition is inserted here. addLock stops the ItemAdded
                    // handler from inserting it again.
                    using (addLock.b()) {
                        var definition = this.CreateDefinition(repeatGroup.HXN[index]);
                        Bw().Insert(index, definition);
                        // Each saved row value is written back onto the new definition at the same
                        // index, so the values survive the change of type.
                        foreach (var entry in snapshot.Values) {
                            entry.Key[index].HXJ = entry.Value.PropertyStringValue;
                        }
                    }

                    // The removed definition is returned as the state for the reverse step.
                    // Passing it back into this method swaps the old definition in again.
                    return snapshot;
                }

                return null;
            }

            var restored = state as DefinitionSnapshot;
            if (restored == null) {
                return null;
            }

            // The definition in place now is captured before the saved one goes back. This keeps
            // each call reversible, so undo and redo can alternate without limit.
            object current;
            using (removeLock.b()) {
                current = this.CaptureSnapshot(index);
            }

            using (addLock.b()) {
                Bw().a(restored.Index, restored.Definition, restored.Values);
            }

            return current;
        }

        /// <summary>
        /// Puts a saved definition back into the definition list.
        /// </summary>
        internal void RestoreSnapshot(object state) {
            var snapshot = state as DefinitionSnapshot;
            if (snapshot != null) {
                // The lock taken here is not released in this method; CommitAdd releases it. Until
                // then, ItemAdded events for the restored row are ignored.
                addLock.Take();
                Bw().a(snapshot.Index, snapshot.Definition, snapshot.Values);
            }
        }

        /// <summary>
        /// Releases the lock taken while a saved definition was put back.
        /// </summary>
        internal object CommitAdd() {
            // CommitAdd may run without a matching RestoreSnapshot, for example when the state was
            // not a snapshot. The check means the lock is released only if it was taken.
            if (addLock.A()) {
                addLock.B();
            }

            return null;
        }

        /// <summary>
        /// Removes a definition from the list and packages it with the values of its rows.
        /// </summary>
        private DefinitionSnapshot CaptureSnapshot(int index) {
            var dictionary = new System.Collections.Generic.Dictionary<global::App.Model.TableRow, global::App.Expressions2.IPropertyStringSource>();
            // The definition is read before the removal call below, because after that call the
            // index no longer refers to it.
            global::App.Model.PropertyDefinition definition = Bw()[index];
            // The removal fills the dictionary with each row's value source for this definition.
            // The snapshot holds on to those values so they can be restored later.
            Bw().a(index, dictionary, false);
            return new DefinitionSnapshot(index, definition, dictionary);
        }

        /// <summary>
        /// Keeps the definition of a row that is about to be removed.
        /// </summary>
        internal void SavePendingSnapshot(object item, int index) {
            // The remove lock stays held until TakePendingSnapshot. The ItemDeleted raised for the
            // row in between must not remove a second definition.
            removeLock.Take();
            pendingSnapshot = this.CaptureSnapshot(index);
        }

        /// <summary>
        /// Returns the definition kept for a removed row and releases the remove lock.
        /// </summary>
        internal object TakePendingSnapshot() {
            // If no removal is pending, this returns null and leaves pendingSnapshot unchanged.
            if (removeLock.A()) {
                removeLock.B();
                var snapshot = pendingSnapshot;
                pendingSnapshot = null;
                return snapshot;
            }

            return null;
        }

        /// <summary>
        /// Swaps two definitions to follow a swap of rows.
        /// </summary>
        internal void SwapItems(int first, int second) {
            // The change lock stays held until CommitChange. ItemChanged events raised by the row
            // swap must not update definitions by index while the two lists are being reordered.
            changeLock.Take();
            Bw().A(first, second);
        }

        /// <summary>
        /// Releases the lock taken while definitions were swapped.
        /// </summary>
        internal void CommitChange() {
            if (changeLock.A()) {
                changeLock.B();
            }
        }

        /// <summary>
        /// Repackages data from a removed collection row.
        /// </summary>
        private class DefinitionSnapshot {
            /// <summary>
            /// The index of the removed row.
            /// </summary>
            public readonly int Index;

            /// <summary>
            /// The removed definition.
            /// </summary>
            public readonly global::App.Model.PropertyDefinition Definition;

            /// <summary>
            /// The removed row's property collection.
            /// </summary>
            public readonly System.Collections.Generic.Dictionary<global::App.Model.TableRow, global::App.Expressions2.IPropertyStringSource> Values;

            public DefinitionSnapshot(int index, global::App.Model.PropertyDefinition definition, System.Collections.Generic.Dictionary<global::App.Model.TableRow, global::App.Expressions2.IPropertyStringSource> values) {
                this.Index = index;
                this.Definition = definition;
                this.Values = values;
            }
        }
    }
}
