namespace App.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml;
    using AddInContexts;
    using App.Facility;
    using Parsing;
    using PropertyGrid;
    using GalteZa;

    class DefaultIndexCollection : List<DefaultIndex>, IObjectCollection, IEnumerable<IGridObject>, System.Collections.IEnumerable, GalteZa.IStatePropertyDefaultIndices, GalteZa.IDorvetecCollection<IStatePropertyDefaultIndex>, IEnumerable<IStatePropertyDefaultIndex>, GalteZa.IMutableDorvetecCollection<IStatePropertyDefaultIndex>
    {
        public DefaultIndexCollection(StateReferenceProperty owner)
        {
            this.owner = owner;
        }

        #region IStatePropertyDefaultIndices Implementation

        /// <summary>
        /// Grid row access, implemented explicitly on top of the indexer of the base list.
        /// </summary>
        IGridObject IObjectCollection.this[int index]
        {
            get { return base[index]; }
        }

        public string CollectionNameFormat
        {
            get
            {
                // Owner may be null, in which case the name is formatted with an empty owner name.
                var prefix = string.Format(ResourceStrings.Gy(), this.Owner?.Name);
                // The trailing {0} is left for the caller to fill in, so the result is itself a
                // format string.
                return prefix + " {0}";
            }
        }

        /// <summary>
        /// Fires when the name of the owning property changes.
        /// </summary>
        public event EventHandler CollectionNameChanged
        {
            add
            {
                // Every subscription adds another handler to the owner, so with two subscribers
                // one Name change raises collectionNameChanged twice; the remove accessor takes
                // one off, keeping the counts matched.
                if (owner != null)
                {
                    this.owner.PropertyChanged += this.OnOwnerPropertyChanged;
                }
                this.collectionNameChanged += value;
            }
            remove
            {
                if (owner != null)
                {
                    this.owner.PropertyChanged -= this.OnOwnerPropertyChanged;
                }
                this.collectionNameChanged -= value;
            }
        }

        /// <summary>
        /// Only a change to the owner's Name raises the event; changes to other properties are
        /// ignored.
        /// </summary>
        private void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                collectionNameChanged?.Invoke(this, EventArgs.Empty);
            }

        }

        public bool CanAdd
        {
            get
            {
                return true;
            }
        }

        public bool CanRemove
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Adds a new default index at the end of the collection and raises RowInserted.
        /// </summary>
        /// <returns></returns>
        public IGridObject AddNew()
        {
            DefaultIndex defaultIndex = new DefaultIndex(this);
            this.Add(defaultIndex);
            // Add appends, so the new row's position is Count - 1 once it has been added.
            rowInserted?.Invoke(this, new RowInsertedArgs(defaultIndex, base.Count - 1));
            return defaultIndex;
        }

        /// <summary>
        /// Insert a row at the given position
        /// </summary>
        /// <param name="index"></param>
        /// <param name="row"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public object Insert(int index, IGridObject row, object obj)
        {
            // A row that is not a DefaultIndex is inserted as null, yet the event still carries
            // the original row.
            this.Insert(index, row as DefaultIndex);
            rowInserted?.Invoke(this, new RowInsertedArgs(row, index));
            return null;
        }

        public object Remove(IGridObject row, object obj)
        {
            // RowRemoved is raised whether or not the row was found in the list.
            this.Remove(row as DefaultIndex);
            this.rowRemoved?.Invoke(this, new RowRemovedArgs(row));
            return null;
        }

        bool GalteZa.IMutableDorvetecCollection<GalteZa.IStatePropertyDefaultIndex>.Remove(GalteZa.IStatePropertyDefaultIndex item)
        {
            // Returns false when the item is not a DefaultIndex or is not in the collection.
            return this.Remove(item as DefaultIndex);
        }

        public void Swap(int index1, int index2)
        {
            // Both indices must be in range, or the indexer throws before any change is made and
            // no event is raised.
            var defaultIndex = this[index1];
            this[index1] = this[index2];
            this[index2] = defaultIndex;
            rowsSwapped?.Invoke(this, new RowsSwappedArgs(index1, index2));
        }

        public object KeyObject
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Fires when the owning property is removed.
        /// </summary>
        public event EventHandler Deleted
        {
            add
            {
                // With no owner the handler is not stored at all, so subscribers never receive
                // Deleted.
                if (this.Owner != null)
                {
                    this.Owner.AddPropertyRemovedHandler(new System.EventHandler(this.OnOwnerRemoved));
                    this.deleted += value;
                }
            }

            remove
            {
                if (this.Owner != null)
                {
                    // A new delegate over the same target and method compares equal, so the
                    // handler added earlier is the one removed.
                    this.Owner.RemovePropertyRemovedHandler(new System.EventHandler(this.OnOwnerRemoved));
                    this.deleted -= value;
                }
            }
        }

        /// <summary>
        /// Passes the removal of the owning property on as the Deleted event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOwnerRemoved(object sender, System.EventArgs e)
        {
            this.deleted?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Fires when a row is added or inserted.
        /// </summary>
        public event EventHandler<RowInsertedArgs> RowInserted
        {
            add
            {
                this.rowInserted += value;
            }
            remove
            {
                this.rowInserted -= value;
            }
        }

        /// <summary>
        /// Fires when a row is removed.
        /// </summary>
        public event EventHandler<RowRemovedArgs> RowRemoved
        {
            add
            {
                this.rowRemoved += value;
            }
            remove
            {
                this.rowRemoved -= value;
            }
        }
        /// <summary>
        /// Fires when two rows are swapped.
        /// </summary>
        public event EventHandler<RowsSwappedArgs> RowsSwapped
        {
            add
            {
                this.rowsSwapped += value;
            }
            remove
            {
                this.rowsSwapped -= value;
            }
        }

        IEnumerator<IGridObject> IEnumerable<IGridObject>.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        IEnumerator<IStatePropertyDefaultIndex> IEnumerable<IStatePropertyDefaultIndex>.GetEnumerator()
        {
            return this.GetEnumerator();
        }


        #endregion

        #region API Methods

        #region Save/Restore from XML
        /// <summary>
        /// Writes the default indices to the model XML; nothing is written when the collection is empty.
        /// </summary>
        /// <param name="xmlWriter"></param>
        /// <param name="context"></param>
        public void WriteXml(XmlWriter xmlWriter, XmlWriteContext context)
        {
            // An empty collection writes no DefaultIndices element at all, so reading a model that
            // lacks it leaves the collection empty.
            if (this.Count > 0)
            {
                xmlWriter.WriteStartElement(ElementName);
                // Positions are written in list order starting at 0, so a row's saved Index
                // matches its position at save time.
                int num = 0;
                foreach (DefaultIndex defaultIndex in this)
                {
                    defaultIndex.WriteXml(xmlWriter, context, num);
                    num++;
                }
                xmlWriter.WriteEndElement();
            }
        }
        /// <summary>
        /// Reads the default indices from the model XML.
        /// </summary>
        /// <param name="xmlReader"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool ReadXml(XmlReader xmlReader, LoadContext context)
        {
            // Read rows are appended to whatever the collection already holds; the collection is
            // not cleared first.
            return XmlHelper.A(xmlReader, ElementName, null, (XmlReader elementReader) =>
            {
                DefaultIndex defaultIndex = DefaultIndex.ReadIndex(elementReader, context, this);
                if (defaultIndex != null)
                {
                    // Reading uses the base Add, so no RowInserted event is raised during load.
                    this.Add(defaultIndex);
                    return true;
                }
                return false;
            });
        }

        #endregion

        #region IMutable Implementation

        void GalteZa.IMutableDorvetecCollection<IStatePropertyDefaultIndex>.RemoveRange(int index, int count)
        {
            // Like the base RemoveRange, this raises no RowRemoved events for the rows taken out.
            this.RemoveRange(index, count);
        }

        #endregion

        #endregion

        #region Support for grid calling back at drag and drop

        GalteZa.IStatePropertyDefaultIndex GalteZa.IDorvetecCollection<IStatePropertyDefaultIndex>.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        /// <summary>
        /// Creates a new default index for this collection.
        /// </summary>
        public IStatePropertyDefaultIndex Create()
        {
            // The new row belongs to this collection but is not added to it; its Dimension stays 0
            // until it is inserted.
            return new DefaultIndex(this);
        }

        public void FinishEdits()
        {
        }
        #endregion

        #region CollectionContainer Implementation

        private StateReferenceProperty Owner
        {
            get
            {
                return this.owner;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The state property that owns this collection.
        /// </summary>
        private readonly StateReferenceProperty owner;

        /// <summary>
        /// Handlers for the name-changed event.
        /// </summary>
        private EventHandler collectionNameChanged;

        /// <summary>
        /// Handlers for the deleted event.
        /// </summary>
        private EventHandler deleted;
        /// <summary>
        /// Handlers for the row inserted event.
        /// </summary>
        private EventHandler<RowInsertedArgs> rowInserted;

        /// <summary>
        /// Handlers for the row removed event.
        /// </summary>
        private EventHandler<RowRemovedArgs> rowRemoved;

        /// <summary>
        /// Handlers for the rows swapped event.
        /// </summary>
        private EventHandler<RowsSwappedArgs> rowsSwapped;

        private const string ElementName = "DefaultIndices";

        #endregion
    }
}
