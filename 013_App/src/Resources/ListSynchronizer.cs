using System;

namespace Resources
{
    /// <summary>
    /// Brings a list that mirrors <c>current</c> in line with <c>source</c> through the caller's
    /// edit callbacks: the two lists are only read, every change goes through the callbacks, so
    /// the list that is edited can be another one that holds the same items in the same order
    /// (a derived model's copy of its base's list, for example).
    /// </summary>
    internal static class ListSynchronizer
    {
        /// <summary>
        /// Items are paired with compare: a source item at the same position as an equal current
        /// item keeps it, otherwise the first unclaimed equal current item is taken. The edits
        /// then run front to back: for each source position an unpaired source item is inserted
        /// there, a paired current item that sits elsewhere is moved there, and a paired item is
        /// then replaced by its source item in place. The current items left unpaired end up after
        /// the source items and are removed from the end. The last call gets the current list once
        /// all edits are made.
        /// </summary>
        public static void Synchronize<T, TL>(TL current, TL source, Func<TL, int> count, Func<TL, int, T> item, Action<int, T> insert, Action<int, int> move, Comparison<T> compare, Action<int> remove, Action<T, int> replace, Action<TL> finish)
        {
            int currentCount = count(current);
            int sourceCount = count(source);
            // pairs[s] is the position in the edited list of the current item paired with source
            // item s, or -1 when it has none.
            int[] pairs = new int[sourceCount];
            bool[] claimed = new bool[currentCount];
            for (int s = 0; s < sourceCount; ++s)
            {
                pairs[s] = -1;
                T wanted = item(source, s);
                if (s < currentCount && compare(item(current, s), wanted) == 0)
                {
                    pairs[s] = s;
                    claimed[s] = true;
                    continue;
                }
                for (int c = 0; c < currentCount; ++c)
                {
                    if (!claimed[c] && compare(item(current, c), wanted) == 0)
                    {
                        pairs[s] = c;
                        claimed[c] = true;
                        break;
                    }
                }
            }
            int length = currentCount;
            for (int s = 0; s < sourceCount; ++s)
            {
                int at = pairs[s];
                if (at == -1)
                {
                    insert(s, item(source, s));
                    ++length;
                    // Every item at or after s moves one place back.
                    for (int p = 0; p < sourceCount; ++p)
                    {
                        if (pairs[p] >= s)
                            ++pairs[p];
                    }
                    pairs[s] = s;
                    continue;
                }
                if (at != s)
                {
                    move(at, s);
                    // Taking the item out at 'at' closes the gap; putting it in at s opens one.
                    for (int p = 0; p < sourceCount; ++p)
                    {
                        if (pairs[p] > at)
                            --pairs[p];
                    }
                    for (int p = 0; p < sourceCount; ++p)
                    {
                        if (pairs[p] >= s)
                            ++pairs[p];
                    }
                    pairs[s] = s;
                }
                replace(item(source, s), s);
            }
            while (length > sourceCount)
            {
                --length;
                remove(length);
            }
            finish(current);
        }
    }
}
