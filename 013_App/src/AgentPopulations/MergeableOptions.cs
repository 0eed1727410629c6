/*
 * Accumulates entries and three flags over repeated Merge calls. The first call sets each flag,
 * and later calls may only raise some of them. Entries collect into a set, so an entry merged
 * twice is kept once.
 */
using System.Collections.Generic;
using System.Linq;
#pragma warning disable IDE1006
#pragma warning disable IDE0028

namespace AgentPopulations
{
    /// <summary>
    /// Options that are merged from several sources.
    /// </summary>
    internal class MergeableOptions
    {
        private HashSet<ChangeKind.Entry>? entries;
        private bool? mergeFlag;
        private bool? replaceFlag;
        private bool? defaultFlag;

        private HashSet<ChangeKind.Entry> EntrySet() => entries;
        private void SetEntrySet(HashSet<ChangeKind.Entry> aa) => entries = aa;

        public void AddEntry(ChangeKind.Entry aa)
        {
            EntrySet().Add(aa);
        }

        public IEnumerable<ChangeKind.Entry> AllEntries() => EntrySet();
        public bool? MergeFlag() => mergeFlag;
        private void SetMergeFlag(bool? aa) => mergeFlag = aa;
        /// <summary>
        /// If never set, replace reads as false and default reads as true.
        /// </summary>
        public bool ReplaceFlag() => replaceFlag.GetValueOrDefault();
        public bool DefaultFlag() => defaultFlag.GetValueOrDefault(true);

        public void Merge(IEnumerable<ChangeKind.Entry> aa, bool? ab, bool ac, bool ad)
        {
            // A value is taken when none is stored or when ab is true, so a stored true is never
            // undone. For example, after false a later null keeps false and a later true replaces
            // it. Replace works the same way, while default keeps the first call's value.
            if (!MergeFlag().HasValue || ab == true)
            {
                SetMergeFlag(ab);
            }
            if (!replaceFlag.HasValue || ac)
            {
                replaceFlag = ac;
            }
            if (!defaultFlag.HasValue)
            {
                defaultFlag = ad;
            }

            // A null sequence changes only the flags; the set is created from the first non-null
            // sequence.
            if (aa != null)
            {
                if (EntrySet() == null)
                {
                    SetEntrySet(new HashSet<ChangeKind.Entry>(aa));
                }
                else
                {
                    foreach (var ae in aa)
                    {
                        EntrySet().Add(ae);
                    }
                }
            }
        }
    }
}
