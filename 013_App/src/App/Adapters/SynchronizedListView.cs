/*
 * Lets one object list feed any number of hosts. The wrapped list gets a single synchronizer as
 * its host, and the synchronizer fans each add, remove and refresh out to every attached host. For
 * each item it gives the list one key of its own and stores, under that key, the per-host keys in
 * the order the hosts were attached. A host attached later is first filled with every item already
 * added. Select, edit and remove requests go straight to the wrapped list.
 */
using System;
using System.Collections.Generic;
using App.ResourceLogs;

namespace App.Adapters
{
    /// <summary>
    /// Wraps an object list so that several views can be attached to it.
    /// </summary>
    internal class SynchronizedListView : IObjectListView
    {
        private IObjectListView innerList;

        private ViewSynchronizer synchronizer;

        private List<IObjectHost> views = new List<IObjectHost>();

        public SynchronizedListView(IObjectListView list)
        {
            innerList = list;
            synchronizer = new ViewSynchronizer(this);
            // The wrapped list may add items during this call, before any host is attached; those
            // items are kept in entries and replayed by AttachView.
            innerList.SetView(synchronizer);
        }

        public String ListName
        {
            get
            {
                return innerList.ListName;
            }
        }

        public void SetView(IObjectHost view)
        {
            // Adding to views before the replay keeps each host's index in views equal to the
            // position of its key in every keyMap list.
            views.Add(view);
            synchronizer.AttachView(view);
        }

        public void SelectObject(IBrowsableObject item)
        {
            innerList.SelectObject(item);
        }

        public void EditObject(IBrowsableObject item)
        {
            innerList.EditObject(item);
        }

        public void RemoveObject(IBrowsableObject item)
        {
            innerList.RemoveObject(item);
        }

        /// <summary>
        /// Forwards the changes of the wrapped list to every attached view.
        /// </summary>
        private class ViewSynchronizer : IObjectHost
        {
            private SynchronizedListView owner;

            private System.Collections.Generic.Dictionary<Object, List<Object>> keyMap = new System.Collections.Generic.Dictionary<Object, List<Object>>();

            private List<SyncEntry> entries = new List<SyncEntry>();

            public ViewSynchronizer(SynchronizedListView owner)
            {
                this.owner = owner;
            }

            public void AttachView(IObjectHost view)
            {
                foreach (SyncEntry entry in entries)
                {
                    // Appends to the list of an item that already exists, so the new host's key
                    // lands at the same index the host holds in views.
                    keyMap[entry.itemKey].Add(view.AddObject(entry.item));
                }
            }

            public Object AddObject(IBrowsableObject item)
            {
                List<Object> list = new List<Object>();
                foreach (IObjectHost view in owner.views)
                {
                    list.Add(view.AddObject(item));
                }
                // A fresh object serves as the key, so keys compare by reference and can never
                // collide.
                Object key = new Object();
                keyMap[key] = list;
                entries.Add(new SyncEntry
                {
                    itemKey = key,
                    item = item
                });
                return key;
            }

            public void RemoveObject(Object key)
            {
                Object removedKey = key;
                List<Object> list = keyMap[removedKey];
                for (Int32 index = 0; index < list.Count; index++)
                {
                    // Relies on list[i] belonging to views[i]: with hosts A then B, an item's list
                    // is [keyA, keyB]. An unknown key throws KeyNotFoundException on the lookup
                    // above.
                    owner.views[index].RemoveObject(list[index]);
                }
                keyMap.Remove(removedKey);
                // Matches by key reference to drop this item's replay entry, so it is not replayed
                // to hosts attached later.
                Int32 entryIndex = entries.FindIndex(entry => entry.itemKey == removedKey);
                entries.RemoveAt(entryIndex);
            }

            public void RefreshObject(Object key)
            {
                List<Object> list = keyMap[key];
                for (Int32 index = 0; index < list.Count; index++)
                {
                    owner.views[index].RefreshObject(list[index]);
                }
            }

            /// <summary>
            /// Keeps items in add order for AttachView to replay to new hosts.
            /// </summary>
            private struct SyncEntry
            {
                public IBrowsableObject item;

                public Object itemKey;
            }
        }
    }
}
