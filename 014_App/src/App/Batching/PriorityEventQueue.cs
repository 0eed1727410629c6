using System.Collections.Generic;
using ScheduledItem = AgentStatistics.ScheduledItem;

namespace App.Batching
{
    /// <summary>
    /// Holds events in six lists, one per priority index. Dequeue always drains the highest index
    /// that has any event before it looks at lower ones.
    /// </summary>
    internal class PriorityEventQueue
    {
        /// <summary>
        /// Each list starts with room for this many records, so small queues grow without
        /// reallocating.
        /// </summary>
        private const int InitialCapacity = 16; // Records.  Used for initial capacity of the queues.

        // Number of events currently held in all of the queues.
        private int eventCount;

        // PriorityQueue is implemented as an array of object lists, with an index for each
        // event priority.
        private readonly List<ScheduledItem>[] queues = new List<ScheduledItem>[6];

        // determines if the queue needs to be sorted prior to finding the earliest raising edge
        private readonly bool[] needsSort = new bool[6]; // Sorted flag for event queue index.

        public PriorityEventQueue()
        {
            queues[0] = new List<ScheduledItem>(InitialCapacity);
            queues[1] = new List<ScheduledItem>(InitialCapacity);
            queues[2] = new List<ScheduledItem>(InitialCapacity);
            queues[3] = new List<ScheduledItem>(InitialCapacity);
            queues[4] = new List<ScheduledItem>(InitialCapacity);
            queues[5] = new List<ScheduledItem>(InitialCapacity);
        }

        #region Public methods

        /// <summary>
        /// Inserts an event in the priority queue.
        /// </summary>
        /// <param name="eventRecord">The event to be inserted.</param>
        /// <param name="insert">Insert before previously inserted records, or after.</param>
        public void Enqueue(ScheduledItem eventRecord, bool insert)
        {
            // The record's priority index selects its list; it must be 0 through 5, or the array
            // lookup throws.
            int index = eventRecord.Phase();

            List<ScheduledItem> queue = queues[index];

            // Dequeue takes from the end of a list. An appended record is therefore placed by the
            // next sort, while a record inserted at the front comes out after all records already
            // in the list.
            if (insert)
            {
                queue.Add(eventRecord);
                // A list of one is already in order, so the sort is skipped until a second record
                // is appended.
                if (queue.Count > 1)
                {
                    // Mark this event priority as needing to be sorted.
                    needsSort[index] = true;
                }
            }
            else
            {
                // Front inserts leave the sort flag alone, since index 0 is the last position
                // Dequeue reaches.
                queue.Insert(0, eventRecord);
            }

            // This count covers all six lists and is what Count reports, so every add and remove
            // must adjust it.
            eventCount++;
        }

        /// <summary>
        /// Removes the next event from the priority queue.
        /// </summary>
        /// <returns>The next event.</returns>
        public ScheduledItem Dequeue()
        {
            // We start by looking at the last array, and work our way down.
            for (int i = queues.Length - 1; i >= 0; i--)
            {
                // Get the PriorityQueue for this index to compare.
                List<ScheduledItem> queue = queues[i];

                // Empty lists are skipped, so a high priority never blocks lower ones once it runs
                // dry.
                if (queue.Count > 0)
                {
                    // The sort runs lazily, only when this priority is about to be read. Bursts of
                    // appends then cost one sort instead of one per append.
                    if (needsSort[i])
                    {
                        // The default comparer of ScheduledItem decides the order. The record that sorts last
                        // is the one released.
                        queue.Sort();
                        needsSort[i] = false;
                    }

                    // Take the first record out of the collection.
                    ScheduledItem eventRecord = queue[queue.Count - 1];
                    // Removing from the end of a List costs nothing to shift, unlike removing from
                    // the front.
                    queue.RemoveAt(queue.Count - 1);
                    eventCount--;

                    // When every list is empty the loop falls through and null is returned;
                    // callers must handle null.
                    return eventRecord;
                }
            }

            // Found nothing to execute.
            return null;
        }

        /// <summary>
        /// Removes the specified event from the queue.
        /// </summary>
        /// <param name="eventRecord">The event to be removed.</param>
        public void Remove2(ScheduledItem eventRecord)
        {
            // The search uses the record's current priority index, so that index must not change
            // while the record is queued.
            queues[eventRecord.Phase()].Remove(eventRecord);
            eventCount--;
        }

        /// <summary>
        /// Gets the number of events in the queue.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int Count() { return eventCount; }

        /// <summary>
        /// Removes all events.
        /// </summary>
        public void Clear()
        {
            // The lists are emptied but kept, so their grown capacity is reused.
            foreach (List<ScheduledItem> queue in queues)
            {
                queue.Clear();
            }
            eventCount = 0;
        }

        #endregion

        #region Helper (debug) methods

        /// <summary>
        /// Numbers are handed out from the highest index in each list down to 0, which is Dequeue's
        /// order within a priority. The caller's counter is advanced past the last number used.
        /// </summary>
        internal void AssignSequenceNumbers(ref ulong count)
        {
            foreach (List<ScheduledItem> queue in queues)
            {
                for (int i = queue.Count - 1; i >= 0; i--)
                {
                    // The post-increment gives each record the current value and then moves the
                    // shared counter on.
                    queue[i].Sequence(count++);
                }
            }
        }
        #endregion
    }
}
