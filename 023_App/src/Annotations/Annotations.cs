using System;
using System.Collections.Generic;
using System.ComponentModel;
using App.Tables.Columns;
using Helpers;
using GalteZa;
using GanttHost = App.Interop.IModelResults;

namespace Annotations
{
    /// <summary>
    /// Sliding time window index for TaskState lookups
    /// </summary>
    class TaskStateWindow
    {
        /// <summary>
        /// Backing store for the shared (read-only) task state records
        /// </summary>
        private readonly List<ITaskStateRecord> records = new List<ITaskStateRecord>(256);
        /// <summary>
        /// Optional filter to run against all records that can be filtered out to reduce index size
        /// </summary>
        private readonly Func<ITaskStateRecord, bool> filter;
        /// <summary>
        /// Avail list of indexes for re-use (place recently released items here)
        /// </summary>
        private readonly Stack<int> freeSlots = new Stack<int>(32);
        /// <summary>
        /// Task state index structure
        /// </summary>
        private readonly List<StartEntry> startEntries = new List<StartEntry>(256);
        /// <summary>
        /// The comparer implementation for the <see cref="startEntries"/> list
        /// </summary>
        private readonly EntryComparer startComparer;

        /// <summary>
        /// Task state records ordered by descending ending time (use expire threadholds for used entries based on this)
        /// </summary>
        private readonly List<EndEntry> endEntries = new List<EndEntry>(256);

        /// <summary>
        /// The comparer implementation for the <see cref="endEntries"/> list
        /// </summary>
        private readonly EndTimeComparer endComparer;

        /// <summary>
        /// Source enumerator to iterate through collection once
        /// </summary>
        private readonly IEnumerator<ITaskStateRecord> source;
        /// <summary>
        /// Flag indicating if the enumerator can move forward
        /// </summary>
        private bool hasMore;
        /// <summary>
        /// Count of times the index has been updated (to be used as a verison #)
        /// </summary>
        private int version;
        /// <summary>
        /// Count of time the task index has been re-sorted
        /// </summary>
        private int changeCount;
        /// <summary>
        /// Count of timers the task index has been expired
        /// </summary>
        private int pruneCount;
        /// <summary>
        /// Construct setting a sorted read-only list, as well as initializing the index structures
        /// </summary>
        /// <param name="source">The source task state records list to be wrapped by the index</param>
        /// <param name="filter">Static filter to apply to each record passed to the index.  By default, all records accepted.</param>
        public TaskStateWindow(IEnumerable<ITaskStateRecord> source, Func<ITaskStateRecord, bool> filter = null)
        {
            this.filter = filter;

            this.source = source.GetEnumerator();
            // Primes the enumerator so Current is valid. An empty source leaves hasMore false and
            // no record is ever loaded.
            hasMore = this.source.MoveNext();

            startComparer = new EntryComparer(records);
            endComparer = new EndTimeComparer(records);
        }
        #region Properties
        /// <summary>
        /// Count of times the index has been updated
        /// </summary>
        public int Version
        {
            get { return version; }
            set { version = value; }
        }
        /// <summary>
        /// Count of times the index has been re-sorted
        /// </summary>
        public int ChangeCount
        {
            get { return changeCount; }
            set { changeCount = value; }
        }
        /// <summary>
        /// Count of times entries have been expired from the index
        /// </summary>
        public int PruneCount
        {
            get { return pruneCount; }
            set { pruneCount = value; }
        }
        #endregion 

        #region Public Methods
        /// <summary>
        /// Logic to insert the collection
        /// </summary>
        /// <param name="usage">Resource usage whose owner and time frame are evaluated</param>
        /// <param name="action">Function to execute for task state entity to evaluate idle time</param>
        public void ForEachOverlapping(IResourceUsageRecord usage, Action<ITaskStateRecord> action)
        {
            // Processing will be in four phases:
            // FIRST PHASE - INSERT NEW ENTITIES
            //    Xfer new entities into the managed entity lists that begin before our time frame ends
            Version = Version + 1;

            bool added = false;

            // Records are pulled from the enumerator only while they start before this usage ends.
            // Those that start later stay as Current and are examined by a later call. This relies
            // on the source yielding records in start-time order, since the loop stops at the
            // first record that starts too late.
            while (hasMore && source.Current.StartTime < usage.EndTime)
            {
                // It's a trade-off between: pre-loading extra records (adding to the array and the full sort) versus doing a binary search on each record to test containment
                // We are opting to pre-load, this yields a smaller index which is faster to sort
                if (filter?.Invoke(source.Current) ?? true)
                {
                    int slot = 0;

                    // Re-use any stack allocated entries which were previously released
                    if (freeSlots.Count > 0)
                    {
                        slot = freeSlots.Pop();
                        records[slot] = source.Current;
                    }
                    else
                    { // Existing capacity not available, allow list implementation to extend its capacity, and grab the new index
                        records.Add(source.Current);
                        slot = records.Count - 1;   // Reference the last index from the task state records collection
                    }

                    ITaskStateRecord taskStateRecord = source.Current;
                    startEntries.Add(new StartEntry(slot, taskStateRecord.EntityId, taskStateRecord.StartTime));
                    endEntries.Add(new EndEntry(slot, taskStateRecord.EndTime));

                    added = true;
                }

                // Move state
                hasMore = source.MoveNext();
            }

            // Sort if new entries were moved in, this is expensive, while can reduce array size via stack and taking most advantage of keeping this array as small as possible
            if (added)
            {
                ChangeCount = ChangeCount + 1;

                // Both lists are re-sorted only when something was added. Phase two's binary
                // search needs startEntries ordered by owner then start, and phase three needs
                // endEntries ordered by descending end time, with the earliest end at the tail.
                startEntries.Sort(startComparer);
                endEntries.Sort(endComparer);
            }

            // SECOND PHASE - SEARCH FOR UTILIZATION
            int id = startEntries.BinarySearch(new StartEntry(-1, usage.OwnerId, DateTime.MinValue), startComparer);
            // Use the complement of the next index as the result 
            // See http://stackoverflow.com/questions/6679791/behaviour-of-c-sharp-list-binarysearch-when-item-is-missing
            id = ~id;
            // After complementing a negative result id is never below zero. It equals Count when
            // no entry for the owner or a later one exists, and then the loop is skipped.
            if (id >= 0 && id < startEntries.Count)
            {
                for (int i = id; i < startEntries.Count; ++i)
                {
                    var record = startEntries[i];

                    // Entries are sorted by owner then start time, so the first entry of another
                    // owner, or one starting at or after the usage end, ends the scan. No later
                    // entry can match.
                    if (!(record.EntityId == usage.OwnerId && record.StartTime < usage.EndTime))
                    {
                        break;
                    }
                    else
                    {
                        var rec_ = records[record.Index];

                        // Exclude if object was removed, or if the task ends before the new region starts
                        if (rec_ != null && rec_.EndTime > usage.StartTime)
                        {
                            action(rec_);
                        }
                    }
                }
            }

            // THIRD PHASE - RELEASE ENTITIES
            bool released = false;

            // endEntries is sorted by descending end time, so the records ending earliest sit at
            // the tail. Walking backwards stops at the first record that still ends after the
            // usage start. Removing at the tail keeps RemoveAt cheap and leaves the remaining
            // indexes valid.
            for (int i = endEntries.Count - 1; i >= 0; --i)
            {
                if (!(endEntries[i].EndTime <= usage.StartTime))
                {
                    break;
                }
                else
                {
                    var entity = endEntries[i];  // extract and release
                    int index_ = entity.Index;
                    endEntries.RemoveAt(i);
                    // Nulling the slot marks the record released. Phase four uses this mark to
                    // find and drop the matching start entries, and phase two treats a null slot
                    // as absent.
                    records[index_] = null;
                    freeSlots.Push(index_);

                    released = true;
                }
            }

            // Sort if entries were moved out
            if (released)
            {
                PruneCount = PruneCount + 1;

                // FOURTH PHASE - PURGE SORTED INDEXES
                for (int i = startEntries.Count - 1; i >= 0; i--)
                {
                    if (records[startEntries[i].Index] == null)
                    {
                        startEntries.RemoveAt(i);
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Key into the sorted collection
        /// </summary>
        private readonly struct StartEntry
        {
            private readonly int index;
            private readonly string entityId;
            private readonly DateTime startTime;
            /// <summary>
            /// Create a copy of the state record for index entry access
            /// </summary>
            /// <param name="index">Index to record</param>
            /// <param name="entityId">Entity Id to assign</param>
            /// <param name="startTime">Start time to assign</param>
            public StartEntry(int index, string entityId, DateTime startTime)
            {
                this.index = index;
                this.entityId = entityId;
                this.startTime = startTime;
            }
            /// <summary>
            /// Entity Index into full collection
            /// </summary>
            public int Index
            {
                get { return index; }
            }
            /// <summary>
            /// Entity Id into full collection
            /// </summary>
            public string EntityId
            {
                get { return entityId; }
            }
            /// <summary>
            /// Start Time into full collection
            /// </summary>
            public DateTime StartTime
            {
                get { return startTime; }
            }
        }
        /// <summary>
        /// Comparison strategy for sorting the sorted collection by EntityId then StartTime
        /// </summary>
        private class EntryComparer : IComparer<StartEntry>
        {
            private readonly List<ITaskStateRecord> records;
            /// <summary>
            /// Construct with from the list of task state records the index references and uses for comparison
            /// </summary>
            /// <param name="records">The backing list instance the index uses for comparing entities</param>
            public EntryComparer(List<ITaskStateRecord> records)
            {
                this.records = records;
            }
            /// <summary>
            /// Compare the records specified by the index pairs with respecto to entity Id/StartTime index into the backing list
            /// </summary>
            public int Compare(StartEntry x, StartEntry y)
            {
                // Put null record at EOL for pruning
                bool xIsNull = false;

                // Index -1 marks the search probe, which has no backing record. It must not be
                // used to index records.
                if (x.Index != -1)
                {
                    xIsNull = records[x.Index] == null;
                }

                bool yIsNull = false;

                if (y.Index != -1)
                {
                    yIsNull = records[y.Index] == null;
                }

                if (!xIsNull && !yIsNull)
                {
                    int byEntity = x.EntityId.CompareTo(y.EntityId);

                    if (byEntity == 0)
                    {
                        int byStart = x.StartTime.CompareTo(y.StartTime);
                        if (byStart == 0)
                        {
                            // The slot index breaks ties so the ordering is total and
                            // deterministic for entries with the same owner and start.
                            return x.Index.CompareTo(y.Index);
                        }
                        return byStart;
                    }
                    return byEntity;
                }
                // Released records sort after all live ones, so they gather at the end of the
                // list.
                if (xIsNull && !yIsNull)
                    return 1;  // A is null

                if (!xIsNull & yIsNull)
                    return -1; // B is null

                // Both are null, don't try to compare, needed to define a deterministic total ordering
                return x.Index.CompareTo(y.Index);
            }
        }
        /// <summary>
        /// Key into the expiry collection
        /// </summary>
        private readonly struct EndEntry
        {
            private readonly int index;
            private readonly DateTime endTime;
            /// <summary>
            /// Create a copy of the state record for index entry access
            /// </summary>
            /// <param name="index">Index to record</param>
            /// <param name="endTime">End time to assign</param>
            public EndEntry(int index, DateTime endTime)
            {
                this.index = index;
                this.endTime = endTime;
            }
            public int Index
            {
                get { return index; }
            }
            public DateTime EndTime
            {
                get { return endTime; }
            }
        }
        /// <summary>
        /// Comparison strategy for sorting the expiry collection by descending EndTime
        /// </summary>
        private class EndTimeComparer : IComparer<EndEntry>
        {
            private readonly List<ITaskStateRecord> records;
            /// <summary>
            /// Construct with from the list of task state records the index references and uses for comparison
            /// </summary>
            /// <param name="records">The backing list instance the index uses for comparing entities</param>
            public EndTimeComparer(List<ITaskStateRecord> records)
            {
                this.records = records;
            }
            /// <summary>
            /// Compare the records specified by the index pairs with respect to descending end time
            /// </summary>
            public int Compare(EndEntry x, EndEntry y)
            {
                // Put null record at EOL for pruning
                bool xIsNull = false;

                if (x.Index != -1)
                {
                    xIsNull = records[x.Index] == null;
                }

                bool yIsNull = false;

                if (y.Index != -1)
                {
                    yIsNull = records[y.Index] == null;
                }

                if (!xIsNull && !yIsNull)
                {
                    int byEnd = x.EndTime.CompareTo(y.EndTime);

                    if (byEnd == 0)
                    {
                        return x.Index.CompareTo(y.Index);
                    }
                    // The comparison is negated so later end times come first and the earliest end
                    // lands at the tail, where phase three removes it.
                    return -byEnd;
                }
                if (xIsNull && !yIsNull)
                    return 1;  // A is null

                if (!xIsNull & yIsNull)
                    return -1; // B is null

                // Both are null, don't try to compare, needed to define a deterministic total ordering
                return x.Index.CompareTo(y.Index);
            }
        }
    }

}
namespace Annotations
{
    /// <summary>
    /// Mirrors one column of the table as TimeSlot items, one per row, at the same position as its
    /// row. It follows row additions, deletions and changes until it is disposed.
    /// </summary>
    internal class TableColumnBindingList : BindingList<TimeSlot>, IDisposable
    {
        private readonly GanttHost host;
        internal readonly ITable table;
        internal readonly ITableColumn column;
        private bool disposed;

        internal TableColumnBindingList(ITable table, ITableColumn column, GanttHost host)
        {
            this.column = column;
            this.host = host;
            this.table = table;

            // The column is located by name, not by reference. Its position is then used to index
            // each row's Properties.
            int columnIndex = EnumerableIndexer.IndexOf(this.table.Columns, c => c.Name == column.Name);

            int rowIndex = 0;

            foreach (IRow row in this.table.Rows)
            {
                object newEl = host.CreateActualTimeIndexTableCellThing(table, column, row.Properties[columnIndex]);

                this.InsertItem(rowIndex, new TimeSlot(this, row.Properties[columnIndex], rowIndex, newEl));

                ++rowIndex;
            }

            IBindingList ibaseList = this.table.Rows as IBindingList;
            // The list tracks the rows only when the row collection raises ListChanged. Otherwise
            // it is a snapshot taken at construction.
            if (ibaseList != null)
                ibaseList.ListChanged += new ListChangedEventHandler(this.OnRowsListChanged);
        }

        private void OnRowsListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    {
                        IRow row = this.table.Rows[e.NewIndex];
                        int columnIndex = EnumerableIndexer.IndexOf(this.table.Columns, MatchesColumn);
                        object obj = this.host.CreateActualTimeIndexTableCellThing(this.table, this.column, row.Properties[columnIndex]);
                        this.InsertItem(e.NewIndex, new TimeSlot(this, row.Properties[columnIndex], e.NewIndex, obj));
                    }

                    // An insert shifts every later row down by one, so each following TimeSlot
                    // gets its new position.
                    int index1 = e.NewIndex + 1;

                    while (index1 < this.Items.Count)
                    {
                        this.Items[index1].SetIndex(index1);
                        ++index1;
                    }
                    break;
                case ListChangedType.ItemDeleted:
                    // For a deletion NewIndex is the position the row held. The slots after it
                    // move up by one and are renumbered.
                    this.RemoveItem(e.NewIndex);
                    for (int index3 = e.NewIndex; index3 < this.Items.Count; ++index3)
                    {
                        this.Items[index3].SetIndex(index3);
                    }
                    break;
                case ListChangedType.ItemChanged:
                    // A cell change does not alter positions, so the event is only forwarded to
                    // this list's listeners.
                    this.OnListChanged(e);
                    break;
                case ListChangedType.Reset:
                    {
                        // The row collection was replaced or cleared, so every slot is rebuilt
                        // from the current rows.
                        this.ClearItems();
                        int columnIndex = EnumerableIndexer.IndexOf(this.table.Columns, MatchesColumn);
                        int rowIndex = 0;
                        foreach (IRow row in this.table.Rows)
                        {
                            object obj = this.host.CreateActualTimeIndexTableCellThing(this.table, this.column, row.Properties[columnIndex]);
                            this.InsertItem(rowIndex, new TimeSlot(this, row.Properties[columnIndex], rowIndex, obj));
                            ++rowIndex;
                        }
                    }
                    break;
            }
        }

        ~TableColumnBindingList()
        {
            // The finalizer path skips unsubscribing, because the table may already be finalized
            // and must not be touched here.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (this.disposed)
                return;
            if (disposing)
            {
                // Unsubscribing matters because, while the handler is attached, the row list keeps
                // this object reachable and keeps calling into it.
                IBindingList ibaseList = this.table.Rows as IBindingList;
                if (ibaseList != null)
                    ibaseList.ListChanged -= new ListChangedEventHandler(this.OnRowsListChanged);
            }
            this.disposed = true;
        }

        private bool MatchesColumn(ITableColumn candidate)
        {
            return candidate.Name == this.column.Name;
        }
    }

}
