/*
 * Shows several object lists through one shared host. SetView gives each inner list its own proxy
 * host. The proxy wraps every item the list adds in a CompositeItem that remembers the source
 * list, then passes it on to the shared host. When the host later asks to select, edit or remove
 * an item, the composite unwraps it and sends the request, with the original item, to that source
 * list. Remove and refresh calls coming from an inner list pass their key straight through,
 * because the shared host issued it. Inner lists get a host only in SetView, so items can reach
 * the shared host only after that call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AgentPopulations;
using App.ResourceLogs;
using PropertyGrid;

namespace App.Adapters
{
    /// <summary>
    /// This class is used to combine multiple object lists into a single list view.
    /// </summary>
    internal class CompositeListView : IObjectListView
    {
        /// <summary>
        /// The shared host; every proxy forwards to it.
        /// </summary>
        private IObjectHost view;

        private IEnumerable<IObjectListView> lists;

        public CompositeListView(IEnumerable<IObjectListView> lists)
        {
            this.lists = lists;
        }

        /// <summary>
        /// The combined list has no name of its own; instead, each item's category carries its
        /// source list's name.
        /// </summary>
        public String ListName
        {
            get
            {
                return null;
            }
        }

        public void SetView(IObjectHost host)
        {
            view = host;
            foreach (IObjectListView list in lists)
            {
                list.SetView(new ListViewProxy(this, list, view));
            }
        }

        public void SelectObject(IBrowsableObject item)
        {
            // The cast requires an item produced by a proxy; any other IBrowsableObject throws
            // InvalidCastException here and in EditObject and RemoveObject.
            ListViewProxy.CompositeItem compositeItem = (ListViewProxy.CompositeItem)item;
            compositeItem.ParentView().SelectObject(compositeItem.Item());
        }

        public void EditObject(IBrowsableObject item)
        {
            ListViewProxy.CompositeItem compositeItem = (ListViewProxy.CompositeItem)item;
            compositeItem.ParentView().EditObject(compositeItem.Item());
        }

        public void RemoveObject(IBrowsableObject item)
        {
            ListViewProxy.CompositeItem compositeItem = (ListViewProxy.CompositeItem)item;
            compositeItem.ParentView().RemoveObject(compositeItem.Item());
        }

        private class ListViewProxy : IObjectHost
        {
            private IObjectListView list;

            private CompositeListView owner;

            private IObjectHost view;

            public ListViewProxy(CompositeListView owner, IObjectListView list, IObjectHost view)
            {
                this.view = view;
                this.owner = owner;
                this.list = list;
            }

            public Object AddObject(IBrowsableObject item)
            {
                // The key returned by the shared host goes back to the inner list unchanged, so
                // the list's later RemoveObject and RefreshObject calls identify the same wrapped
                // item.
                return view.AddObject(new CompositeItem(list, item));
            }

            public void RemoveObject(Object key)
            {
                view.RemoveObject(key);
            }

            public void RefreshObject(Object key)
            {
                view.RefreshObject(key);
            }

            /// <summary>
            /// Forwards every IBrowsableObject member to the wrapped item except Category, and also
            /// remembers which list produced the item.
            /// </summary>
            public class CompositeItem : IBrowsableObject
            {
                private IObjectListView parentList;

                private IBrowsableObject item;

                public CompositeItem(IObjectListView parentList, IBrowsableObject item)
                {
                    this.parentList = parentList;
                    this.item = item;
                }

                public IObjectListView ParentView()
                {
                    return parentList;
                }

                public IBrowsableObject Item()
                {
                    return item;
                }

                public String Name
                {
                    get
                    {
                        return item.Name;
                    }
                }

                public String Description
                {
                    get
                    {
                        return item.Description;
                    }
                }

                public Image GetThumbnail(IHostProvider hostProvider, Int32 width, Int32 height)
                {
                    return item.GetThumbnail(hostProvider, width, height);
                }

                public String Category
                {
                    get
                    {
                        if (item.Category != null)
                        {
                            // Nests the item's category under the list name: a list named
                            // "Resources" with category "Trucks" gives "Resources\Trucks", and a
                            // null category gives just "Resources".
                            return String.Format("{0}\\{1}", parentList.ListName, item.Category);
                        }
                        return parentList.ListName;
                    }
                }

                public Guid UniqueID
                {
                    get
                    {
                        return item.UniqueID;
                    }
                }

                public Boolean IsEditable
                {
                    get
                    {
                        return item.IsEditable;
                    }
                }

                public NamedArguments[] Tags
                {
                    get
                    {
                        return item.Tags;
                    }
                }

                public IGridObject PropertyGridObject
                {
                    get
                    {
                        return item.PropertyGridObject;
                    }
                }
            }
        }
    }
}
