using System;
using System.Collections.Generic;

namespace AgentPopulations
{
    /// <summary>
    /// The objects selected in a drawing container's views, in the order they were selected.
    /// </summary>
    internal class SelectionSet
    {
        private readonly List<IPositionedObject> items = new List<IPositionedObject>();

        public bool HasItems() => items.Count > 0;

        /// <summary>True when nothing is selected.</summary>
        public bool IsEmpty() => items.Count == 0;

        /// <summary>True when exactly one object is selected.</summary>
        public bool IsSingle() => items.Count == 1;

        /// <summary>The first selected object, or null when nothing is selected.</summary>
        public IPositionedObject GetFirst() => items.Count > 0 ? items[0] : null;

        public int GetCount() => items.Count;

        public IEnumerable<IPositionedObject> GetItems() => items;

        public bool A(IPositionedObject item) => items.Contains(item);

        public bool Contains(IPositionedObject item) => A(item);

        public bool Exists(Predicate<IPositionedObject> match) => items.Exists(match);

        public bool AnySelected(Predicate<IPositionedObject> match) => Exists(match);

        /// <summary>True when every selected object matches (so also when nothing is selected).</summary>
        public bool A(Predicate<IPositionedObject> match) => items.TrueForAll(match);

        /// <summary>
        /// Runs the action on each selected object. It goes over a copy, so an action that changes
        /// the selection still visits the objects selected when it began.
        /// </summary>
        public void ForEach(Action<IPositionedObject> action) => Array.ForEach(items.ToArray(), action);

        /// <summary>Adds an object at the end; false when it is already selected.</summary>
        internal bool Add(IPositionedObject item)
        {
            if (items.Contains(item))
                return false;
            items.Add(item);
            return true;
        }

        /// <summary>Takes an object out; false when it was not selected.</summary>
        internal bool Remove(IPositionedObject item) => items.Remove(item);

        internal void Clear() => items.Clear();
    }
}
