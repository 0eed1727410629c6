/*
 * Finds the value that every item in a sequence shares, as chosen by a selector delegate, and
 * returns a fallback when the items differ or there are none. Every overload funnels into the one
 * that takes items, selector, fallback and an out flag. The producer overloads first collect their
 * items through a callback that appends to a list.
 */
using System;
using System.Collections.Generic;

namespace App.Memory
{
    internal class CommonValueFinder
    {
        public static T GetCommonValue<T, T2>(System.Collections.Generic.IEnumerable<T2> items, CommonValueFinder.ValueSelector<T, T2> selector)
        {
            return GetCommonValue<T, T2>(items, selector, default(T));
        }

        public static T GetCommonValue<T, T2>(System.Collections.Generic.IEnumerable<T2> items, CommonValueFinder.ValueSelector<T, T2> selector, T defaultValue)
        {
            bool isCommon = false;
            return GetCommonValue<T, T2>(items, selector, defaultValue, out isCommon);
        }

        public static T GetCommonValue<T, T2>(System.Collections.Generic.IEnumerable<T2> items, CommonValueFinder.ValueSelector<T, T2> selector, T defaultValue, out bool isCommon)
        {
            isCommon = false;
            // Copying into a list enumerates the source only once. A null source makes the List
            // constructor throw ArgumentNullException.
            var list = new System.Collections.Generic.List<T2>(items);
            if (list.Count == 0)
            {
                return defaultValue;
            }
            T val = selector.Invoke(list[0]);

            {
                // Stops at the first mismatch under EqualityComparer<T>.Default. For example,
                // selected values 5, 5, 7 return the fallback at the third item and leave isCommon
                // false. A single item counts as common by itself.
                for (int i = 1; i < list.Count; i++)
                {
                    T val2 = selector.Invoke(list[i]);
                    if (!EqualityComparer<T>.Default.Equals(val2, val))
                    {
                        return defaultValue;
                    }
                }
            }
            isCommon = true;
            return val;
        }

        public static T GetCommonValue<T, T2>(CommonValueFinder.ItemProducer<T2> producer, CommonValueFinder.ValueSelector<T, T2> selector)
        {
            bool isCommon = false;
            return GetCommonValue<T, T2>(producer, selector, out isCommon);
        }

        public static T GetCommonValue<T, T2>(CommonValueFinder.ItemProducer<T2> producer, CommonValueFinder.ValueSelector<T, T2> selector, out bool isCommon)
        {
            System.Collections.Generic.List<T2> list = new System.Collections.Generic.List<T2>();
            // The producer receives list.Add and may call it any number of times; the comparison
            // then runs with default(T) as the fallback.
            producer.Invoke(new System.Action<T2>(list.Add));
            return GetCommonValue<T, T2>(list, selector, default(T), out isCommon);
        }

        public delegate TResult ValueSelector<TResult, TItem>(TItem item);

        public delegate void ItemProducer<TItem>(System.Action<TItem> add);
    }
}
