/*
 * Holds the changeover matrices of one facility model as a binding list and exposes them through
 * the named, mutable collection interfaces used elsewhere. Adding, inserting, replacing and
 * removing a matrix first change the list and then report the change to the owning facility, so
 * the facility stays in step with the list order. XML output wraps the matrices in one element and
 * writes only those the facility owns. Reading hands XmlHelper.A a callback on a small ReadState
 * object that carries the reader, the load context and this collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using AddInContexts;
using App.Facility;
using App.Support2;
using Csv;
using Parsing;
using GalteZa;
using ValueProviders;

namespace Constraints
{
    internal class ChangeoverMatrixCollection : BindingList<ValueProviders.ChangeoverMatrix2>, IChangeoverMatrices, INamedDorvetecCollection<IChangeoverMatrix>, IDorvetecCollection<IChangeoverMatrix>, IEnumerable<IChangeoverMatrix>, IEnumerable, INamedMutableDorvetecCollection<IChangeoverMatrix>, IMutableDorvetecCollection<IChangeoverMatrix>
    {
        private readonly FacilityModel facility;
        private const string ElementName = "ChangeoverMatrices";

        public ChangeoverMatrixCollection(FacilityModel owner)
        {
            facility = owner;
        }

        /// <summary>
        /// Linear scan that returns the first match in list order, or null. On an empty list the
        /// predicate is never called.
        /// </summary>
        public ValueProviders.ChangeoverMatrix2 Find(Predicate<ValueProviders.ChangeoverMatrix2> match)
        {
            foreach (ValueProviders.ChangeoverMatrix2 item in this)
            {
                if (match(item))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// An index out of range throws from the getter before anything changes. Putting back the
        /// same instance does nothing and raises no facility call. The setter goes through
        /// BindingList's SetItem, not InsertItem, so the facility is told about the swap here with
        /// both the old and the new matrix.
        /// </summary>
        public void ReplaceAt(int index, ValueProviders.ChangeoverMatrix2 matrix)
        {
            ValueProviders.ChangeoverMatrix2 previous = this[index];
            if (!ReferenceEquals(previous, matrix))
            {
                this[index] = matrix;
                facility.InsertElement(index, previous, matrix);
            }
        }

        /// <summary>
        /// BindingList.AddNew calls this. Add goes through InsertItem, so the facility also gets a
        /// link entry for the new matrix at the end index.
        /// </summary>
        protected override object AddNewCore()
        {
            ValueProviders.ChangeoverMatrix2 matrix = new ValueProviders.ChangeoverMatrix2(facility);
            Add(matrix);
            return matrix;
        }

        protected override void InsertItem(int index, ValueProviders.ChangeoverMatrix2 item)
        {
            // The base insert runs first so the item already sits at the index that is passed to
            // the facility.
            base.InsertItem(index, item);
            facility.InsertLinkEntry(item, index);
        }

        protected override void RemoveItem(int index)
        {
            ValueProviders.ChangeoverMatrix2 item = this[index];
            // The item is read and announced while it is still in the list. The base removal then
            // raises its own ListChanged, and the facility is told last.
            OnListChanged(new ListItemChangedArgs(item, index));
            base.RemoveItem(index);
            facility.AddElement(item);
        }

        internal void WriteXml(XmlWriter writer)
        {
            // An empty collection writes no element at all. A non-empty one whose items are all
            // owned elsewhere still writes an empty wrapper element.
            if (Count > 0)
            {
                writer.WriteStartElement(ElementName);
                foreach (ValueProviders.ChangeoverMatrix2 item in this)
                {
                    if (item.IsOwnedBy(facility))
                    {
                        item.WriteXml(writer);
                    }
                }
                writer.WriteEndElement();
            }
        }

        public bool ReadXml(XmlReader reader, LoadContext context)
        {
            ReadState readState = new ReadState();
            readState.reader = reader;
            readState.context = context;
            readState.collection = this;
            // The result is whatever XmlHelper.A returns for the element named by ElementName.
            return XmlHelper.A(readState.reader, ElementName, null, readState.ReadMatrix);
        }

        #region IChangeoverMatrices Members

        /// <summary>
        /// Null and empty names throw. Otherwise it returns the first matrix whose name
        /// NameComparer.a accepts, or null. It walks Items directly, so the lookup raises no list
        /// events.
        /// </summary>
        public IChangeoverMatrix this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }
                foreach (ValueProviders.ChangeoverMatrix2 matrix in Items)
                {
                    if (NameComparer.a(name, matrix.Name))
                    {
                        return matrix;
                    }
                }
                return null;
            }
        }

        IChangeoverMatrix IDorvetecCollection<IChangeoverMatrix>.this[int index] => Items[index];

        IEnumerator<IChangeoverMatrix> IEnumerable<IChangeoverMatrix>.GetEnumerator() => Items.GetEnumerator();

        public IChangeoverMatrix Create(string name)
        {
            // Validation and the duplicate-name check come before AddNew, so a rejected name
            // leaves the list unchanged. A null or empty name skips both checks and creates a
            // matrix whose name is left as it was built.
            if (!string.IsNullOrEmpty(name))
            {
                string s = null;
                if (!NameValidator.TryValidateName(name, ref s))
                {
                    throw new ArgumentException(s);
                }
                if (((INamedDorvetecCollection<IChangeoverMatrix>)this)[name] != null)
                {
                    throw new ArgumentException(string.Format(ResourceStrings.nR(), name));
                }
            }
            ValueProviders.ChangeoverMatrix2 matrix = AddNew();
            if (!string.IsNullOrEmpty(name))
            {
                matrix.Name = name;
            }
            return matrix;
        }

        public IChangeoverMatrix Create()
        {
            return AddNew();
        }

        public bool Remove(IChangeoverMatrix item)
        {
            if (item == null)
            {
                throw new ArgumentNullException();
            }
            // Only ValueProviders.ChangeoverMatrix2 instances can belong to this list, so any other
            // implementation is rejected.
            var matrix = item as ValueProviders.ChangeoverMatrix2;
            if (matrix == null)
            {
                throw new InvalidOperationException();
            }
            // Returns false when the matrix is not in this list. A removed matrix still passes
            // through RemoveItem.
            return base.Remove(matrix);
        }

        void IMutableDorvetecCollection<IChangeoverMatrix>.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        void IMutableDorvetecCollection<IChangeoverMatrix>.RemoveRange(int index, int count)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            if (index + count > Count)
            {
                throw new ArgumentException("index and count do not denote a valid range within the collection");
            }
            // Every argument is checked before the first removal, so a bad range removes nothing.
            // Each RemoveAt shifts later items down, so the same index is removed count times. For
            // example, index 2 and count 3 on six items remove the items first at 2, 3 and 4. A
            // count of 0 removes nothing.
            for (int i = 0; i < count; i++)
            {
                RemoveAt(index);
            }
        }
		#endregion

        /// <summary>
        /// Bundles the reader, context and collection so that ReadMatrix can be handed on as a
        /// callback.
        /// </summary>
        private sealed class ReadState
        {
            public XmlReader reader;
            public LoadContext context;
            public ChangeoverMatrixCollection collection;

            public ReadState()
            {
            }

            internal bool ReadMatrix(XmlReader elementReader)
            {
                // Succeeds when ReadFrom returns a matrix. Nothing in this method adds that matrix
                // to the list.
                return ValueProviders.ChangeoverMatrix2.ReadFrom(reader, context, collection.facility) != null;
            }
        }
    }
}
