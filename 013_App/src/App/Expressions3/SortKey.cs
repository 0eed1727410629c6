/*
 * Orders Table2 entries by the hash of their Name and then by Index. Keys with equal names
 * therefore sit together in index order, and the overall order is not alphabetical.
 */
using System;
namespace App.Expressions3
{
    internal struct SortKey : IComparable<SortKey>
    {
        public readonly App.Tables.Table2 Element;
        public readonly int Index;
        private readonly int nameHash;
        public SortKey(App.Tables.Table2 value, int array_index)
        {
            Element = value;
            Index = array_index;
            // The hash is computed once here, and value must not be null because its Name is read.
            nameHash = value.Name.GetHashCode();
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public bool IsValid()
        {
            return this.Element != null && !(Index < 0);
        }
        public int CompareTo(SortKey p_item)
        {
            if (this.nameHash == p_item.nameHash)
            {
                return Index.CompareTo(p_item.Index);
            }
            return this.nameHash.CompareTo(p_item.nameHash);
        }
        /// <summary>
        /// The default value has a null Element, so IsValid returns false for it.
        /// </summary>
        public static readonly SortKey Empty;
    }
}
