/*
 * Finds, for each usage record, the task-state records of the same owner whose time span overlaps
 * it, by sweeping forward through a stream of records. Each call pulls in records that start
 * before the usage ends. It keeps them in a slot list with two sorted key lists: one by owner then
 * start time, and one by end time. After running the callback, it drops every record that ended at
 * or before the usage's start. This only gives correct results when records arrive in ascending
 * StartTime and the calls come in non-decreasing usage StartTime. A dropped record is never seen
 * again, and a record left as Current waits for a later call.
 */
namespace App.Interop;

using System.Linq;

using GalteZa;

internal class TaskStateIndex
{
    /// <summary>
    /// The first MoveNext runs here so that hasMore tells whether enumerator.Current holds a record
    /// not yet taken. A null filter keeps every record.
    /// </summary>
    public TaskStateIndex(System.Collections.Generic.IEnumerable<ITaskStateRecord> records,
              System.Func<ITaskStateRecord, bool> filter = null)
    {
        this.filter = filter;
        enumerator = records.GetEnumerator();
        hasMore = enumerator.MoveNext();
        // Both comparers share the slots list so that they can tell freed slots apart from live
        // ones.
        keyComparer = new(slots);
        endTimeComparer = new(slots);
    }

    /// <summary>
    /// callCount, addCount and removeCount count calls, sort passes and purge passes. Callers can
    /// read them and reset them.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public int GetCallCount() => callCount;
    [System.Runtime.CompilerServices.SpecialName]
    public void SetCallCount(int value) => callCount = value;
    [System.Runtime.CompilerServices.SpecialName]
    public int GetAddCount() => addCount;
    [System.Runtime.CompilerServices.SpecialName]
    public void SetAddCount(int value) => addCount = value;

    [System.Runtime.CompilerServices.SpecialName]
    public int GetRemoveCount() => removeCount;
    [System.Runtime.CompilerServices.SpecialName]
    public void SetRemoveCount(int value) => removeCount = value;
    /// <summary>
    /// A record is passed to action when its EntityId equals usage.OwnerId, it starts before
    /// usage.EndTime, and it ends after usage.StartTime. For example, with A spanning 1–5 and B
    /// spanning 3–9, a usage over 4–6 passes both. A later usage over 7–8 first passes B, then
    /// evicts A because 5 &lt;= 7.
    /// </summary>
    public void ForEachOverlapping(IResourceUsageRecord usage, System.Action<ITaskStateRecord> action)
    {
        SetCallCount(GetCallCount() + 1);
        var added = false;
        // The loop stops at the first record that starts at or after the usage's end. That record
        // stays Current for the next call.
        while (hasMore && enumerator.Current.StartTime < usage.EndTime)
        {
            // With no filter every record is kept, because the null result falls back to true.
            if (filter?.Invoke(enumerator.Current) ?? true)
            {
                var slot = 0;
                // Freed slot indexes are reused so slots does not grow without bound. A slot
                // belongs to one record until that record is evicted.
                if (freeSlots.Count > 0)
                {
                    slot = freeSlots.Pop();
                    slots[slot] = enumerator.Current;
                }
                else
                {
                    slots.Add(enumerator.Current);
                    slot = slots.Count - 1;
                }
                var record = enumerator.Current;
                keys.Add(new(slot, record.EntityId, record.StartTime));
                endTimes.Add(new(slot, record.EndTime));
                added = true;
            }
            hasMore = enumerator.MoveNext();
        }
        if (added)
        {
            SetAddCount(GetAddCount() + 1);
            // Both lists are re-sorted only when something was added. Evicted keys are already
            // purged, so the sort only orders live keys.
            keys.Sort(keyComparer);
            endTimes.Sort(endTimeComparer);
        }
        // No stored key has index -1, so this probe never matches and BinarySearch returns the
        // complement of its insertion point. With MinValue as the start and -1 as the tie-break,
        // the probe sorts just before the owner's first key. The ~ then gives the position of that
        // first key.
        var first = keys.BinarySearch(new(-1, usage.OwnerId, System.DateTime.MinValue), keyComparer);
        first = ~first;
        // A position equal to keys.Count means no key sorts at or after the probe, so nothing is
        // visited.
        if (first >= 0 && first < keys.Count)
        {
            for (var position = first; position < keys.Count; position++)
            {
                var key = keys[position];
                // Keys of one owner are sorted by start time, so the first key that belongs to
                // another owner or starts at or after usage.EndTime ends the run.
                if (key.GetOwnerId() != usage.OwnerId || key.GetStartTime() >= usage.EndTime) break;
                var taskState = slots[key.GetIndex()];
                // The EndTime check drops records that started in time but finished before this
                // usage began.
                if (taskState != null && taskState.EndTime > usage.StartTime) action(taskState);
            }
        }
        var removed = false;
        // endTimes is sorted in descending order, so the earliest endings sit at the tail. Walking
        // backwards removes them with RemoveAt at the end, and the walk stops at the first record
        // still open after usage.StartTime.
        for (var position = endTimes.Count - 1; position >= 0; position--)
        {
            if (endTimes[position].GetEndTime() > usage.StartTime) break;
            var endKey = endTimes[position];
            endTimes.RemoveAt(position);
            // A record whose EndTime equals usage.StartTime is evicted as well, because it cannot
            // overlap this usage or any later one.
            slots[endKey.GetIndex()] = null;
            freeSlots.Push(endKey.GetIndex());
            removed = true;
        }
        if (removed)
        {
            SetRemoveCount(GetRemoveCount() + 1);
            // Keys whose slot was just nulled are purged in the same call, before a pushed slot
            // can be reused. This keeps any old key from reaching a new record.
            for (var position = keys.Count - 1; position >= 0; position--)
                if (slots[keys[position].GetIndex()] == null) keys.RemoveAt(position);
        }
    }
    private readonly System.Func<ITaskStateRecord, bool> filter;
    private readonly System.Collections.Generic.List<ITaskStateRecord>
        slots = new(256);
    private readonly RecordKeyComparer keyComparer;
    private readonly EndTimeComparer endTimeComparer;
    private readonly System.Collections.Generic.IEnumerator<ITaskStateRecord> enumerator;
    private readonly System.Collections.Generic.Stack<int> freeSlots = new(32);
    private readonly System.Collections.Generic.List<RecordKey> keys = new(256);
    private readonly System.Collections.Generic.List<EndTimeKey> endTimes = new(256);
    private bool hasMore;
    private int callCount;
    private int addCount;
    private int removeCount;
    /// <summary>
    /// A sort key for one record: its slot index, its owner (taken from the record's EntityId) and
    /// its start time.
    /// </summary>
    private struct RecordKey
    {
        public RecordKey(int index,
                   string ownerId,
                   System.DateTime startTime)
        {
            this.index = index;
            this.ownerId = ownerId;
            this.startTime = startTime;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public readonly int GetIndex() => index;
        [System.Runtime.CompilerServices.SpecialName]
        public readonly string GetOwnerId() => ownerId;

        [System.Runtime.CompilerServices.SpecialName]
        public readonly System.DateTime GetStartTime() => startTime;

        private readonly int index;
        private readonly string ownerId;
        private readonly System.DateTime startTime;
    }

    /// <summary>
    /// Orders keys by owner, then start time, then slot index. Keys whose slot is null sort after
    /// all live keys.
    /// </summary>
    private class RecordKeyComparer
        : System.Collections.Generic.IComparer<RecordKey>
    {
        public RecordKeyComparer(System.Collections.Generic.List<ITaskStateRecord> slots) => this.slots = slots;
        public int Compare(RecordKey x,
                           RecordKey y)
        {
            var xRemoved = false;
            // The search probe has index -1 and no slot, so it always counts as live.
            if (x.GetIndex() != -1) xRemoved = slots[x.GetIndex()] == null;
            var yRemoved = false;
            if (y.GetIndex() != -1) yRemoved = slots[y.GetIndex()] == null;

            if (!xRemoved && !yRemoved)
            {
                var byOwner = x.GetOwnerId().CompareTo(y.GetOwnerId());
                if (byOwner == 0)
                {
                    var byStart = x.GetStartTime().CompareTo(y.GetStartTime());
                    // The index tie-break gives a total order, so two records with the same owner
                    // and the same start keep a fixed order.
                    if (byStart == 0) return x.GetIndex().CompareTo(y.GetIndex());
                    return byStart;
                }
                return byOwner;
            }
            if (xRemoved && !yRemoved) return 1;
            if (!xRemoved && yRemoved) return -1;
            return x.GetIndex().CompareTo(y.GetIndex());
        }
        private readonly System.Collections.Generic.List<ITaskStateRecord> slots;
    }
    /// <summary>
    /// A sort key for one record's end time, holding the slot index so that an evicted record's
    /// slot can be freed.
    /// </summary>
    private struct EndTimeKey
    {
        public EndTimeKey(int index,
                   System.DateTime endTime)
        {
            this.index = index;
            this.endTime = endTime;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public readonly int GetIndex() => index;
        [System.Runtime.CompilerServices.SpecialName]
        public readonly System.DateTime GetEndTime() => endTime;

        private readonly int index;
        private readonly System.DateTime endTime;
    }

    private class EndTimeComparer
        : System.Collections.Generic.IComparer<EndTimeKey>
    {
        public EndTimeComparer(System.Collections.Generic.List<ITaskStateRecord> slots) => this.slots = slots;
        public int Compare(EndTimeKey x,
                           EndTimeKey y)
        {
            var xRemoved = false;
            if (x.GetIndex() != -1) xRemoved = slots[x.GetIndex()] == null;
            var yRemoved = false;
            if (y.GetIndex() != -1) yRemoved = slots[y.GetIndex()] == null;

            if (!xRemoved && !yRemoved)
            {
                var byEnd = x.GetEndTime().CompareTo(y.GetEndTime());
                if (byEnd == 0) return x.GetIndex().CompareTo(y.GetIndex());
                // The negation gives descending end times; for example, ends at 9 and 5 sort as
                // [9, 5], so 5 is evicted first.
                return -byEnd;
            }
            if (xRemoved && !yRemoved) return 1;
            if (!xRemoved && yRemoved) return -1;
            return x.GetIndex().CompareTo(y.GetIndex());
        }
        private readonly System.Collections.Generic.List<ITaskStateRecord> slots;
    }
}
