/*
 * Accumulates flags and changed items over successive MergeFlags calls. FirstFlag is replaced
 * while it is unset or by a true value, the result flag sticks once true, the default flag keeps
 * the first value merged, and the changed items become the union of every merged set.
 */
using System.Collections.Generic;
using DisplayObjectBase = AgentPopulations.ChangeKind;

namespace Display
{
    class FlagSet
    {
        private HashSet<DisplayObjectBase.gxo> changedItems;

        private bool? firstFlag;

        private bool? resultFlag;
        private bool? defaultFlag;

        private HashSet<DisplayObjectBase.gxo> ChangedItems
        {
            get => changedItems;
            set => changedItems = value;
        }

        public void AddChangedItem(DisplayObjectBase.gxo item) => ChangedItems.Add(item);

        public IEnumerable<DisplayObjectBase.gxo> ChangedItemsView => ChangedItems;

        public bool? FirstFlag
        {
            get => firstFlag;
            private set => firstFlag = value;
        }

        public bool ResultValue => resultFlag == true;

        public bool DefaultValue => defaultFlag ?? true;

        /// <summary>
        /// Example: merging (first false, result false) and then (first null, result true) leaves
        /// FirstFlag false and ResultValue true. Before any merge, ResultValue reads false and
        /// DefaultValue true. A null items argument leaves the set unchanged.
        /// </summary>
        public void MergeFlags(IEnumerable<DisplayObjectBase.gxo> items, bool? first, bool result, bool defaultValue)
        {
            if (FirstFlag == null || (first ?? false))
            {
                FirstFlag = first;
            }
            if (resultFlag == null || result)
            {
                resultFlag = result;
            }
            if (defaultFlag == null)
            {
                defaultFlag = defaultValue;
            }
            if (items != null)
            {
                if (ChangedItems == null)
                {
                    ChangedItems = new HashSet<DisplayObjectBase.gxo>(items);
                    return;
                }
                foreach (DisplayObjectBase.gxo item in items)
                {
                    ChangedItems.Add(item);
                }
            }
        }
    }
}
