namespace Csv
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Searches over sequences.
    /// </summary>
    internal static class SequenceHelper
    {
        /// <summary>
        /// Returns the position of the first item that matches, or -1 when none does.
        /// </summary>
        public static int A<T>(IEnumerable<T> items, Func<T, bool> match)
        {
            int index = 0;
            foreach (T item in items)
            {
                if (match(item))
                    return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Returns the position of the first item that matches, or -1 when none does.
        /// </summary>
        public static int FindIndex<T>(IEnumerable<T> items, Func<T, bool> match)
        {
            return A(items, match);
        }

        /// <summary>
        /// Returns the items from the given position on; a position past the end gives none.
        /// </summary>
        public static IEnumerable<T> FromIndex<T>(IEnumerable<T> items, int start)
        {
            int index = 0;
            foreach (T item in items)
            {
                if (index >= start)
                    yield return item;
                index++;
            }
        }
        /// <summary>
        /// Returns the position of the first item that matches, or -1 when none does.
        /// </summary>
        public static int IndexOf<T>(IEnumerable<T> items, Func<T, bool> match)
        {
            return A(items, match);
        }

        /// <summary>
        /// Returns the position of the first item that matches, or -1 when none does.
        /// </summary>
        public static int FirstIndexOf<T>(IEnumerable<T> items, Func<T, bool> match)
        {
            return A(items, match);
        }

        /// <summary>
        /// Returns the position of the first item that matches, or -1 when none does.
        /// </summary>
        public static int FindFirstIndex<T>(IEnumerable<T> items, Func<T, bool> match)
        {
            return A(items, match);
        }

        /// <summary>
        /// Returns the position of the last item that matches, or -1 when none does.
        /// </summary>
        public static int FindLastIndex<T>(IEnumerable<T> items, Func<T, bool> match)
        {
            int found = -1;
            int index = 0;
            foreach (T item in items)
            {
                if (match(item))
                    found = index;
                index++;
            }

            return found;
        }

        /// <summary>
        /// Tells whether any item matches.
        /// </summary>
        public static bool Exists<T>(IEnumerable<T> items, Func<T, bool> match)
        {
            return A(items, match) != -1;
        }

        /// <summary>
        /// Removes the item from the list; false when the list does not hold it.
        /// </summary>
        public static bool Remove<T>(IList<T> list, T item)
        {
            int index = list.IndexOf(item);
            if (index == -1)
                return false;
            list.RemoveAt(index);
            return true;
        }

        public static bool A<T>(IList<T> list, T item) => Remove(list, item);

        /// <summary>
        /// Returns the items one by one.
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(IEnumerable<T> items)
        {
            foreach (T item in items)
                yield return item;
        }

        /// <summary>
        /// Returns the items that are not null.
        /// </summary>
        public static IEnumerable<T> a<T>(IEnumerable<T> items) where T : class
        {
            foreach (T item in items)
            {
                if (item != null)
                    yield return item;
            }
        }

        /// <summary>
        /// Returns the items of the array from the given position down to the first one, as a
        /// stack is read from its top.
        /// </summary>
        public static IEnumerable<T> a<T>(T[] items, int top)
        {
            for (int index = top; index >= 0; index--)
                yield return items[index];
        }

        /// <summary>
        /// Orders the items so each comes after the items the selector gives as its parents; items
        /// otherwise keep their order. A parent met again while its own parents are being placed
        /// (a cycle) is not waited for.
        /// </summary>
        public static IEnumerable<T> a<T>(IEnumerable<T> items, Func<T, IEnumerable<T>> parents)
        {
            List<T> ordered = new List<T>();
            HashSet<T> visited = new HashSet<T>();
            foreach (T item in items)
                Place(item, parents, visited, ordered);
            return ordered;
        }

        private static void Place<T>(T item, Func<T, IEnumerable<T>> parents, HashSet<T> visited, List<T> ordered)
        {
            if (!visited.Add(item))
                return;
            foreach (T parent in parents(item))
                Place(parent, parents, visited, ordered);
            ordered.Add(item);
        }

        /// <summary>
        /// Returns the seed and each value the step gives from the one before, for as long as the
        /// condition holds.
        /// </summary>
        public static IEnumerable<T> Unfold<T>(T seed, Func<T, T> next, Func<T, bool> condition)
        {
            for (T item = seed; condition(item); item = next(item))
                yield return item;
        }

        public static IEnumerable<T> A<T>(T seed, Func<T, T> next, Func<T, bool> condition) => Unfold(seed, next, condition);

        /// <summary>
        /// Returns each item followed by, depth first, all the items the selector gives below it.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(IEnumerable<T> items, Func<T, IEnumerable<T>> children)
        {
            foreach (T item in items)
            {
                yield return item;
                foreach (T child in Flatten(children(item), children))
                    yield return child;
            }
        }

        /// <summary>
        /// Returns each item followed by, depth first, all the items the selector gives below it.
        /// </summary>
        public static IEnumerable<T> SelectRecursive<T>(IEnumerable<T> items, Func<T, IEnumerable<T>> children)
        {
            return Flatten(items, children);
        }

        public static IEnumerable<T> A<T>(IEnumerable<T> items, Func<T, IEnumerable<T>> children) => Flatten(items, children);

        /// <summary>
        /// Returns each item followed by the items the selector gives for it.
        /// </summary>
        public static IEnumerable<T> SelectM<T>(IEnumerable<T> items, Func<T, IEnumerable<T>> selector)
        {
            foreach (T item in items)
            {
                yield return item;
                foreach (T selected in selector(item))
                    yield return selected;
            }
        }

        /// <summary>
        /// Calls the function the given number of times and returns its results in call order.
        /// </summary>
        public static IEnumerable<T> Repeat<T>(Func<T> function, int count)
        {
            T[] results = new T[count];
            for (int index = 0; index < count; index++)
                results[index] = function();
            return results;
        }
        /// <summary>
        /// Calls the function the given number of times and returns its results in call order.
        /// </summary>
        public static IEnumerable<T> A<T>(Func<T> function, int count)
        {
            return Repeat(function, count);
        }

        /// <summary>
        /// Returns the items as they are walked, calling the action on each before it is passed on.
        /// </summary>
        public static IEnumerable<T> A<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
                yield return item;
            }
        }

        /// <summary>
        /// Wraps the items so they can be walked one by one.
        /// </summary>
        public static SequenceWrapper<T> A<T>(IEnumerable<T> items)
        {
            return new SequenceWrapper<T>(items);
        }

        /// <summary>
        /// Items to be walked one by one; A() gives the walk.
        /// </summary>
        public struct SequenceWrapper<T> : IEnumerable<T>
        {
            private readonly IEnumerable<T> items;

            public SequenceWrapper(IEnumerable<T> items)
            {
                this.items = items;
            }

            public SequenceEnumerator A()
            {
                return new SequenceEnumerator(items.GetEnumerator());
            }

            public IEnumerator<T> GetEnumerator()
            {
                return A();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return A();
            }

            /// <summary>
            /// Walks the wrapped items in their order.
            /// </summary>
            public struct SequenceEnumerator : IEnumerator<T>
            {
                private readonly IEnumerator<T> inner;

                public SequenceEnumerator(IEnumerator<T> inner)
                {
                    this.inner = inner;
                }

                public T Current
                {
                    get { return inner.Current; }
                }

                object IEnumerator.Current
                {
                    get { return inner.Current; }
                }

                public bool MoveNext()
                {
                    return inner.MoveNext();
                }

                public void Reset()
                {
                    inner.Reset();
                }

                public void Dispose()
                {
                    inner.Dispose();
                }
            }
        }
    }
}
