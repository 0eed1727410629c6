using System;
using System.ComponentModel;

namespace App.Tables.Columns {

    /// <summary>
    /// Shows the items of several source lists, one after another, as one binding list. Changes the
    /// sources raise are replayed here; while a replay runs IsSyncingFromSources is true.
    /// </summary>
    internal abstract class AggregateBindingList<T0> :
        BindingList<T0>
        , IDisposable
        where T0 : class {
        #region Fields

        private IBindingList[] sources;
        private Int32 syncDepth;

        #endregion

        #region Constructors

        protected AggregateBindingList(IBindingList[] sources) {
            this.sources = sources;

            syncDepth++;
            try {
                foreach (IBindingList source in sources) {
                    foreach (Object item in source) {
                        InsertItem(Count, item as T0);
                    }

                    source.ListChanged += OnSourceListChanged;
                }
            }
            finally {
                syncDepth--;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// True while a change raised by a source is being applied to this list.
        /// </summary>
        protected Boolean IsSyncingFromSources() {
            return syncDepth > 0;
        }

        /// <summary>
        /// The index in this list of the first item of the given source.
        /// </summary>
        private Int32 OffsetOf(IBindingList source) {
            Int32 offset = 0;
            foreach (IBindingList s in sources) {
                if (s == source) {
                    break;
                }

                offset += s.Count;
            }

            return offset;
        }

        private void OnSourceListChanged(Object sender, ListChangedEventArgs e) {
            IBindingList source = (IBindingList) sender;
            Int32 offset = OffsetOf(source);

            syncDepth++;
            try {
                switch (e.ListChangedType) {
                case ListChangedType.ItemAdded:
                    InsertItem(offset + e.NewIndex, source[e.NewIndex] as T0);
                    break;

                case ListChangedType.ItemDeleted:
                    RemoveItem(offset + e.NewIndex);
                    break;

                case ListChangedType.ItemMoved:
                    T0 moved = this[offset + e.OldIndex];
                    RemoveItem(offset + e.OldIndex);
                    InsertItem(offset + e.NewIndex, moved);
                    break;

                case ListChangedType.ItemChanged:
                    T0 changed = source[e.NewIndex] as T0;
                    if (!Object.ReferenceEquals(this[offset + e.NewIndex], changed)) {
                        SetItem(offset + e.NewIndex, changed);
                    }
                    else {
                        OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, offset + e.NewIndex, e.PropertyDescriptor));
                    }

                    break;

                case ListChangedType.Reset:
                    Rebuild();
                    break;

                default:
                    OnListChanged(new ListChangedEventArgs(e.ListChangedType, e.PropertyDescriptor));
                    break;
                }
            }
            finally {
                syncDepth--;
            }
        }

        /// <summary>
        /// Refills this list from all sources and raises one Reset.
        /// </summary>
        private void Rebuild() {
            Boolean raise = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            try {
                ClearItems();
                foreach (IBindingList source in sources) {
                    foreach (Object item in source) {
                        InsertItem(Count, item as T0);
                    }
                }
            }
            finally {
                RaiseListChangedEvents = raise;
            }

            ResetBindings();
        }

        #endregion

        #region Disposable

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops listening to the sources; the sources themselves are left as they are.
        /// </summary>
        protected virtual void Dispose(Boolean disposing) {
            if (disposing && sources != null) {
                foreach (IBindingList source in sources) {
                    source.ListChanged -= OnSourceListChanged;
                }

                sources = null;
            }
        }

        #endregion
    }
}
