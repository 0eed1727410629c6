/*
 * Mirrors a tracked collection of library items into an object view, giving each item one main row
 * and, when a subclass supplies them, extra info rows after it. Three dictionaries keyed by item
 * hold the view's row handles and the extra infos, so rows can later be refreshed or removed; they
 * are emptied whenever the list or the view is swapped. The collection's insert and remove events
 * and each item's Changed event drive the row updates. On a project switch OnProjectChanging must
 * run before OnProjectChanged, because the first swaps the list field that the second's
 * AddAllObjects reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Diagnostics.Tracing;
using System.Drawing;
using System.Linq;
using AgentPopulations;
using App.Drawing;
using App.Model2;
using App.ResourceLogs;
using Commands;

namespace App.Caching
{
    internal abstract class ObjectListBase<T> : IObjectListView
        where T : ILibraryItem
    {

        /// <summary>
        /// Subclasses pick which collection of the given project this list shows; called on every
        /// project switch.
        /// </summary>
        protected abstract ICollectionTracker<T> GetProjectObjectListFrom(FreeSpaceSteeringModel project);


        public abstract void EditObject(IBrowsableObject info);

        public abstract void SelectObject(IBrowsableObject info);

        private ProjectController host;

        private ICollectionTracker<T> list;

        /// <summary>
        /// Handle returned by the view for each item's main row; an entry exists only while a view
        /// is set and the item's rows were added.
        /// </summary>
        private Dictionary<T, object> rowObjects = new();

        public ObjectListBase(ProjectController hostApp, ICollectionTracker<T> objectList)
        {
            host = hostApp;
            list = objectList;

            // AddAllObjects inside reads the list field, not the argument, so the field is
            // assigned first.
            HookUpList(list);

            hostApp.AddModelChanging(OnProjectChanging);
            hostApp.AddModelChanged(OnProjectChanged);

            changedHandler = OnObjectChanged;
        }

        /// <summary>
        /// Row handles for the extra infos, index-aligned with the matching array in
        /// additionalInfos.
        /// </summary>
        private Dictionary<T, object[]> additionalRowObjects = new();

        /// <summary>
        /// Held as one delegate instance so that the -= in OnRemoved and SetView detaches the same
        /// handler that AddRows attached.
        /// </summary>
        private Action<ILibraryItem> changedHandler;

        protected ProjectController GetHost()
        {
            return host;
        }
        /// <summary>
        /// Hooks up the events of the given list and adds its objects.
        /// </summary>
        /// <param name="objectList"></param>
        private void HookUpList(ICollectionTracker<T> objectList)
        {
            if (objectList != null)
            {
                objectList.Inserted += OnInserted;

                objectList.Removed += OnRemoved;

                //Add the starting values
                AddAllObjects();
            }
        }

        /// <summary>
        /// Handle changes to the model
        /// </summary>
        /// <param name="project"></param>
        private void OnProjectChanging(FreeSpaceSteeringModel project)
        {
            // Rows exist only when a view is set; without one there is nothing to take out of it.
            if (list != null && currentView != null)
            {
                //Remove the objects
                for (int i = 0; i < list.Number; ++i)
                    RemoveRows(list.GetAt(i));
            }

            //Reset the values
            list = GetProjectObjectListFrom(project);
            rowObjects.Clear();
            additionalInfos.Clear();
            additionalRowObjects.Clear();
        }

        protected virtual bool ObjectsAreEditable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the tags for the given object.  Returns null if nothing.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        protected virtual NamedArguments[] GetTagsFor(T obj)
        {
            return null;
        }

        /// <summary>
        /// Override to add extra infos to list
        /// </summary>
        protected virtual IBrowsableObject[] GetAdditionalInfosFor(T obj)
        {
            return null;
        }

        /// <summary>
        /// Override to handle changes for additional rows
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="currentInfos"></param>
        /// <returns></returns>
        protected virtual ObjectListBase<T>.ChangeSet GetChangesForAdditionalInfosFor(T obj, IBrowsableObject[] currentInfos)
        {
            // The default ChangeSet has all three arrays null, which OnObjectChanged treats as no
            // change and skips.
            return default;
        }

        private Dictionary<T, IBrowsableObject[]> additionalInfos = new();

        /// <summary>
        /// Adds the rows for the given object to the view
        /// </summary>
        /// <param name="obj"></param>
        private void AddRows(T obj)
        {
            if (currentView != null)
            {
                // Overwrites any earlier handle for the same item, so only the latest row can
                // later be removed.
                rowObjects[obj] = currentView.AddObject(new ObjectItem(obj, this));
                // Each call subscribes again; SetView unsubscribes every item before re-adding
                // them so an item is not handled twice.
                obj.Changed += changedHandler;

                IBrowsableObject[] infos = GetAdditionalInfosFor(obj);
                if (infos != null)
                {
                    object[] rows = new object[infos.Length];
                    additionalInfos[obj] = infos;
                    additionalRowObjects[obj] = rows;

                    for (int i = 0; i < infos.Length; ++i)
                    {
                        rows[i] = currentView.AddObject(infos[i]);
                    }
                }
            }
        }

        private void OnInserted(object sender, IndexValueEventArgs<T> e)
        {
            AddRows(e.GetValue());
        }

        private void RemoveRows(T obj)
        {
            if (currentView != null)
            {
                // The indexer throws if the item has no main row, so the item must have been added
                // while this same view was set.
                currentView.RemoveObject(rowObjects[obj]);
            }

            object[] rows = null;
            if (additionalRowObjects.TryGetValue(obj, out rows))
            {
                foreach (object row in rows)
                    if (currentView != null)
                        currentView.RemoveObject(row);
            }
        }

        private void OnRemoved(object sender, ValueEventArgs<T> e)
        {
            // Rows are removed while the dictionaries still hold their handles; the entries are
            // dropped after.
            RemoveRows(e.GetValue());
            rowObjects.Remove(e.GetValue());
            additionalRowObjects.Remove(e.GetValue());
            additionalInfos.Remove(e.GetValue());
            e.GetValue().Changed -= changedHandler;
        }

        private void OnObjectChanged(ILibraryItem item)
        {
            if (currentView != null)
            {
                // The cast assumes the sender belongs to this list, and the item must have a main
                // row for the indexer to succeed.
                currentView.RefreshObject(rowObjects[(T)item]);
            }

            //Get any additional infos to update
            IBrowsableObject[] currentInfos = null;
            additionalInfos.TryGetValue((T)item, out currentInfos);
            var changes = GetChangesForAdditionalInfosFor((T)item, currentInfos);

            // A subclass must return all three arrays, empty ones allowed, or the extra rows are
            // left as they are.
            if (currentView != null && changes.added != null && changes.removed != null && changes.refreshed != null)
            {
                if (changes.added.Length > 0 || changes.removed.Length > 0 || changes.refreshed.Length > 0)
                {
                    // infos and rows are worked as parallel lists: the row at an index is the view
                    // handle of the info at that index. Example: infos [A,B,C] with rows
                    // [ra,rb,rc] and removed [B] finds index 1 and drops rb; added [D] appends,
                    // giving [A,C,D]; refreshed [C] then finds index 1 and refreshes rc.
                    List<IBrowsableObject> infos = new List<IBrowsableObject>();
                    if (currentInfos != null)
                        infos.AddRange(currentInfos);
                    List<object> rows = new List<object>();
                    if (currentInfos != null)
                        rows.AddRange(additionalRowObjects[(T)item]);

                    //Remove the rows that are removed.
                    foreach (IBrowsableObject removedInfo in changes.removed)
                    {
                        // Infos not found are ignored, so removing one that was never shown
                        // changes nothing.
                        int index = infos.IndexOf(removedInfo);
                        if (index != -1)
                        {
                            object row = rows[index];
                            currentView.RemoveObject(row);
                            rows.RemoveAt(index);
                            infos.RemoveAt(index);
                        }
                    }

                    //Add the rows that are added
                    foreach (IBrowsableObject addedInfo in changes.added)
                    {
                        infos.Add(addedInfo);
                        rows.Add(currentView.AddObject(addedInfo));
                    }

                    //Refresh the rows that are changed
                    foreach (IBrowsableObject refreshedInfo in changes.refreshed)
                    {
                        // Refresh runs after add, so an info added in this same change set can
                        // also be refreshed.
                        int index = infos.IndexOf(refreshedInfo);
                        if (index != -1)
                        {
                            object row = rows[index];
                            currentView.RefreshObject(row);
                        }
                    }

                    // Stored back even when every info was removed, leaving empty arrays rather
                    // than no entry.
                    additionalInfos[(T)item] = infos.ToArray();
                    additionalRowObjects[(T)item] = rows.ToArray();
                }
            }
        }

        private void AddAllObjects()
        {
            if (list == null)
                return;

            for (int i = 0; i < list.Number; ++i)
            {
                AddRows(list.GetAt(i));
            }
        }

        public string ListName
        {
            get
            {
                return GalleryConstants.ProjectListName;
            }
        }

        private IObjectHost currentView;

        public void SetView(IObjectHost view)
        {
            // Setting the same view again adds nothing. Switching to a different view removes the
            // rows from the old view before re-adding everything.
            bool changed = currentView == null || (currentView as object) != (view as object);
            if (changed && currentView != null && list != null)
            {
                for (int i = 0; i < list.Number; ++i)
                {
                    T obj = list.GetAt(i);
                    RemoveRows(obj);
                    // AddAllObjects subscribes each item again, so the old subscription is dropped
                    // here.
                    obj.Changed -= changedHandler;
                }
                rowObjects.Clear();
                additionalRowObjects.Clear();
                additionalInfos.Clear();
            }
            currentView = view;
            if (changed && currentView != null)
                AddAllObjects();
        }

        public void RemoveObject(IBrowsableObject info)
        {
            if (list != null && info != null)
            {
                // The cast throws for any row that is not an ObjectItem. Row cleanup is left to
                // OnRemoved, which runs when the collection raises Removed.
                list.Remove(((ObjectItem)info).GetObject());
            }
        }

        /// <summary>
        /// Hooks up the object list of the given project
        /// </summary>
        /// <param name="project"></param>
        private void OnProjectChanged(FreeSpaceSteeringModel project)
        {
            // Subscribes to the new collection and adds its rows to the current view; relies on
            // OnProjectChanging having already set the list field to this same collection.
            HookUpList(GetProjectObjectListFrom(project));
        }


        /// <summary>
        /// A row for an object of this list.
        /// </summary>
        protected class ObjectItem : IBrowsableObject
        {
            public ObjectItem(T obj, ObjectListBase<T> owner)
            {
                this.owner = owner;
                item = obj;
            }
            public T GetObject()
            {
                return item;
            }


            private T item;

            private ObjectListBase<T> owner;

            public string Name
            {
                get
                {
                    return item.Name;
                }
            }

            public string Description
            {
                get
                {
                    // A null description is shown as an empty string.
                    if (item.Description != null)
                        return item.Description;
                    return string.Empty;
                }
            }

            public Image GetThumbnail(IHostProvider hostProvider, int width, int height)
            {
                return item.GetOrCreateThumbnail(hostProvider, width, height);
            }

            public string Category
            {
                get
                {
                    // Always null, so no category is given for these rows.
                    return null;
                }
            }

            public Guid UniqueID
            {
                get { return item.UniqueID; }
            }

            public bool IsEditable
            {
                get { return owner.ObjectsAreEditable; }
            }

            public NamedArguments[] Tags
            {
                get { return owner.GetTagsFor(item); }
            }

            public global::PropertyGrid.IGridObject PropertyGridObject
            {
                get { return item.PropertyGridObject; }
            }
        }

        /// <summary>
        /// The additional infos that were added, removed and refreshed.
        /// </summary>
        protected struct ChangeSet
        {
            public IBrowsableObject[] added;
            public IBrowsableObject[] removed;
            public IBrowsableObject[] refreshed;
        }
    }
}
