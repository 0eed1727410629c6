/*
 * Merges the property-grid item lists of several grid objects into one list that keeps only
 * properties present on every object. GetGridPropertyItemList turns each object into a list
 * provider and hands them to MergeItems. MergeItems buckets the items by their HtE key and walks
 * the keys in sorted order, calling MergeGroup to build one combined item per key. MergeGroup may
 * merge a category's group early so the parent is already in the shared merged list before a child
 * refers to it. Each combined item carries a CompositePropertyItem that reads a common value from,
 * and writes to, every per-object property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Memory;
using PropertyGrid;

namespace App.Model
{
    /// <summary>
    /// Shows an array of grid objects as one grid object. The constructor stores the caller's array
    /// reference itself, so later changes to that array are seen here.
    /// </summary>
    class CompositeGridObject : IGridObject, IReferenceSource, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Same signature as GetGridPropertyItemList, so both IGridObject and IGridItemListProvider
        /// methods can feed MergeItems.
        /// </summary>
        private delegate GridItemList GridItemListProvider(GridItemList output, PropertyGridContext context);
        /// <summary>
        /// Pairs an item with its position in its own provider's list; MergeItems sorts the final
        /// output by that position.
        /// </summary>
        private struct IndexedItem
        {
            /// <summary>
            /// Returned by MergeGroup when a group cannot be combined; IsSentinel tests both
            /// fields.
            /// </summary>
            public readonly static IndexedItem Missing = new IndexedItem { Index = -1, Item = null };
            public int Index;
            public PropertyGridItem Item;
            public bool IsSentinel()
            {
                return ((Index == -1) && (Item == null));
            }
        }
        private IGridObject[] objects;
        /// <summary>
        /// Rebuilt from scratch on every GetGridPropertyItemList call.
        /// </summary>
        private GridItemList items;
        /// <summary>
        /// Stands in for a null category so that uncategorized items yield a non-null common value;
        /// MergeGroup treats a null common category as failure and drops the item.
        /// </summary>
        private const string
            NoCategory = "______NO_CATEGORY_____";
        public CompositeGridObject(IGridObject[] objects) { this.objects = objects; }
        public string GetGridObjectClassName() { return AddInContexts.ResourceStrings.WV(); }
        public string GetGridObjectDescription() { return AddInContexts.ResourceStrings.Wv(); }
        public string GetGridObjectInstanceName()
        {
            List<string> names = new List<string>();
            foreach (IGridObject gridObject in objects)
            {
                names.Add(gridObject.GetGridObjectInstanceName());
            }
            // Joined with a bare comma; an empty object array gives an empty string.
            return string.Join(",", names.ToArray()); 
        }
        class ItemComparer : System.Collections.Generic.IEqualityComparer<IndexedItem>
        {
            public bool Equals(IndexedItem left, IndexedItem right)
            {
                return left.Item.HtD == right.Item.HtD;
            }
            public int GetHashCode(IndexedItem entry)
            {
                return entry.Item.HtD.GetHashCode(); 
            }
        }
        /// <summary>
        /// Example: with three objects, if key "Size" sits at positions 2, 4 and 3 in the three
        /// lists, its group has three children, is merged, and gets index 2. A key found in only
        /// two lists makes a group of two, which MergeGroup rejects.
        /// </summary>
        private static GridItemList MergeItems(GridItemList output, PropertyGridContext context, List<GridItemListProvider> providers, int objectCount)
        {
            Dictionary<string, ItemGroup> groups = new Dictionary<string, ItemGroup>();
            // add the stuf to buckets
            foreach (GridItemListProvider provider in providers)
            {
                // A fresh list per provider makes each index i count from 0 within its own
                // provider.
                GridItemList list = new GridItemList(); 

                provider(list, context);
                for( int i = 0 ; i < list.Count ; i ++  )
                {
                    PropertyGridItem item = list[i];
                    ItemGroup group = null;
                    // The first item seen for a key supplies HtD as ParentPath, which later
                    // becomes the merged item's name.
                    if (!groups.TryGetValue(item.HtE, out group))
                    {
                        group = new ItemGroup( item.HtD ); 
                        groups[item.HtE] = group; 
                    }
                    group.Children.Add(new IndexedItem { Index = i, Item = item});
                }    
            }
            List<IndexedItem> merged = new List<IndexedItem>();              
            // Keys are taken in sorted order, so a category's key may come after its child's key;
            // MergeGroup handles that by merging the parent on demand.
            foreach( var pair in
                    from kv in groups
                    orderby kv.Key
                    select kv)
            {
                ItemGroup group = pair.Value; 
                // Skips a key that MergeGroup already merged as another item's parent.
                if (merged.Exists(e => e.Item.HtE == pair.Key))
                {
                    continue;
                }
                IndexedItem entry = MergeGroup(group.ParentPath, group.Children, groups, merged, objectCount);
                // Rejected groups are simply dropped, so those properties do not appear in the
                // combined grid.
                if(!entry.IsSentinel())
                {
                    merged.Add(entry);
                }
            }
            // List.Sort is not stable, so entries with equal indexes may come out in any order.
            merged.Sort((IndexedItem left, IndexedItem right) => { return left.Index.CompareTo(right.Index); });
            foreach (IndexedItem entry in merged)
            {
                output.Add(entry.Item);
            }
            return output; 
        }
        /// <summary>
        /// Results are built into the items field first and then copied into the caller's output,
        /// which is returned.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList output, PropertyGridContext context) 
        {
            List<GridItemListProvider> providers = new List<GridItemListProvider>();
            foreach (IGridObject gridObject in objects)
            {
                providers.Add(gridObject.GetGridPropertyItemList);
            }
            items = new GridItemList();
            // A key must appear objects.Length times to be merged.
            MergeItems(items, context, providers, objects.Length);
            foreach (PropertyGridItem item in items)
            {
                output.Add(item); 
            }
            return output;
        }
        /// <summary>
        /// Returns the sentinel unless the key appears objectCount times, the F() results are all
        /// non-null or all null, the common category is non-null, the composite ValueType is
        /// non-null, and the category parent can be found or merged.
        /// </summary>
        private static IndexedItem MergeGroup(string name, List<IndexedItem> group, Dictionary<string, ItemGroup> groups, List<IndexedItem> merged, int objectCount)
        {
            if (group.Count == objectCount) // only combine if property appears on all objects
            {
                bool allHaveProperty = group.All(entry => entry.Item.F() != null);
                bool noneHaveProperty = group.All(entry => entry.Item.F() == null);
                // A mix of null and non-null F() results rejects the whole group.
                if (allHaveProperty || noneHaveProperty) 
                {
                    IGridProperty property = null;
                    if (allHaveProperty)
                    {
                        property = new CompositePropertyItem(group.ConvertAll<IGridProperty>(entry => entry.Item.F()));
                    }
                    string category = CommonValueFinder.GetCommonValue(group, entry => entry.Item.d() == null ? NoCategory : entry.Item.d().HtE);
                    if (category == null)
                    {
                        return IndexedItem.Missing; 
                    }
                    // ValueType is the common ValueType of the per-object properties; a null
                    // result drops the item.
                    if (property != null && property.ValueType == null)
                    {
                        return IndexedItem.Missing;
                    }
                    int index;
                    PropertyGridItem item;
                    PropertyGridItem parent = null;
                    if (category != NoCategory)
                    {
                        // Looks for a parent that has already been merged, matching its HtE to the
                        // category.
                        int parentIndex = merged.FindIndex(e => { return e.Item.HtE == category; });
                        if (parentIndex != -1)
                        {
                            parent = merged[parentIndex].Item;
                        }
                        else
                        {
                            ItemGroup parentGroup = null;
                            if (groups.TryGetValue(category, out parentGroup))
                            { 
                                // we need to find category for this item. It may come as a child node a needs to be inserted 
                                // before
                                string[] path = category.Split('\\');
                                // The category node may sort after its child in key order, so it
                                // is merged here on demand and added to merged before the child
                                // refers to it. The outer loop skips its own key once it is merged.
                                IndexedItem parentEntry = MergeGroup(path[path.Length - 1], parentGroup.Children, groups, merged, objectCount);
                                // If the parent cannot be merged, the child is dropped too.
                                if (parentEntry.IsSentinel())
                                {
                                    return IndexedItem.Missing;
                                }
                                // Adding the parent here is what makes the Exists check in
                                // MergeItems skip its key later.
                                merged.Add(parentEntry);
                                parent = parentEntry.Item;
                            }
                            else
                            {
                                // A category that names no group leaves the child without a
                                // parent, so it is dropped.
                                return IndexedItem.Missing; 
                            }
                        }                   
                    }

                    // Example: positions 5, 2 and 7 give index 2, the earliest position on any
                    // object.
                    index = group.Select(entry => entry.Index).Min();                            
                    if (property == null)
                    {
                        item = PropertyGridItem.A(name, default(string), parent, CommonValueFinder.GetCommonValue(group, entry => entry.Item.Cmi), false);
                    }
                    else
                    {
                        // Each attribute is the value CommonValueFinder yields across the group;
                        // the composite property is attached last.
                        item = new PropertyGridItem(name, parent, CommonValueFinder.GetCommonValue<object, IndexedItem>(group, entry => entry.Item.Cmg), CommonValueFinder.GetCommonValue<object, IndexedItem>(group, entry => entry.Item.CmH), CommonValueFinder.GetCommonValue(group, entry => entry.Item.a()), CommonValueFinder.GetCommonValue(group, entry => entry.Item.Cmi), property); 
                    } 
                    // Expanded, read-only, dynamic, J and header flags are each taken from the
                    // group's common value.
                    item.A(CommonValueFinder.GetCommonValue(group, entry => entry.Item.IsExpanded()));
                    item.SetReadOnly(CommonValueFinder.GetCommonValue(group, entry => entry.Item.IsOwnReadOnly()));
                    item.SetDynamic(CommonValueFinder.GetCommonValue(group, entry => entry.Item.IsDynamic()));
                    item.SetIsNested(CommonValueFinder.GetCommonValue(group, entry => entry.Item.J()));
                    item.SetHeader(CommonValueFinder.GetCommonValue(group, entry => entry.Item.IsHeader()));
                    IndexedItem result = new IndexedItem { Item = item, Index = index }; 
                    return result; 
                }
            }

            return IndexedItem.Missing; 
        }

        /// <summary>
        /// Spreads each grid-property operation over the per-object properties. The sequence is
        /// enumerated again on every call.
        /// </summary>
        class CompositePropertyItem : IGridProperty, IGridItemListProvider, IRestorableProperty
        {
            private IEnumerable<IGridProperty> properties;
            public CompositePropertyItem(IEnumerable<IGridProperty> properties) { this.properties = properties; }
            /// <summary>
            /// Writes the same value to each property in order; nothing is undone if one of them
            /// throws partway through.
            /// </summary>
            public void SetProperty(object value) 
            {
                foreach (IGridProperty property in properties)
                {
                    property.SetProperty(value); 
                }
            }
            public object GetProperty() 
            { 
                return CommonValueFinder.GetCommonValue(properties, (IGridProperty property) => 
                                    { return property.GetProperty(); }); 
            }
            /// <summary>
            /// Only properties that have validators are asked. The first failure stops the loop and
            /// its error is passed out; on success, error is left unchanged.
            /// </summary>
            public bool ValidateProperty(object value, ref string error)
            {
                foreach (IGridProperty property in properties)
                {
                    if (property.HasValidator())
                    {
                        string propertyError = null; 
                        if (!property.ValidateProperty(value, ref propertyError))
                        {
                            error = propertyError;
                            return false;
                        }
                    }
                }
                return true; 
            } 
            public bool HasValidator()
            {
                foreach (IGridProperty property in properties)
                {
                    if (property.HasValidator()) 
                    {
                        return true; 
                    }
                }
                return false; 
            }
            /// <summary>
            /// MergeGroup drops the merged item when this yields null.
            /// </summary>
            public Type ValueType => PropertyType;

            public Type PropertyType
            {
                get { return CommonValueFinder.GetCommonValue(properties, (IGridProperty property) => 
                                    { return property.ValueType; }); 
                } 
            }
            /// <summary>
            /// True only if every property is visible; an empty sequence gives true.
            /// </summary>
            public bool IsVisible()
            {
                foreach (IGridProperty property in properties)
                {
                    if (!property.IsVisible()) 
                    {
                        return false;
                    }
                }
                return true; 
            }
            public bool IsEnabled()
            {
                foreach (IGridProperty property in properties)
                {
                    if (!property.IsEnabled()) 
                    {
                        return false;
                    }
                }
                return true; 
            }
            /// <summary>
            /// Applies the same enabled state to every property.
            /// </summary>
            public void SetEnabled(bool enabled)
            {
                foreach (IGridProperty property in properties)
                {
                    property.SetEnabled(enabled);
                }
            }
            public System.Drawing.Color GetColor()
            {
                return CommonValueFinder.GetCommonValue(properties, (IGridProperty property) => 
                                    { return property.GetColor(); },System.Drawing.Color.Empty); 
            }
            public int ImageIndex()
            {
                return CommonValueFinder.GetCommonValue(properties, (IGridProperty property) => 
                                    { return property.ImageIndex(); }, -1); 
            }
            /// <summary>
            /// Example: {"A","B","C"} and {"B","C","D"} give {"B","C"}. Any property returning null
            /// makes the result null. Intersect is deferred, runs when Any and ToArray are called,
            /// and drops duplicate strings.
            /// </summary>
            public string[] DisplayedValuesNeeded() {
                IEnumerable<string> common = null;
                foreach (IGridProperty property in properties)
                {
                    string[] values = property.DisplayedValuesNeeded();
                    if (values != null)
                    {
                        if (common == null)
                        {
                            common = values; 
                        }
                        else
                        {
                            common = common.Intersect(values); 
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                // do not return empty collection
                if ((common != null) && (common.Any()))
                {
                    return common.ToArray();
                }
                return null; 
            }
            /// <summary>
            /// If any property has error text, one shared resource string replaces the individual
            /// texts; otherwise null.
            /// </summary>
            public string ErrorText
            {
                get
                {
                    foreach (IGridProperty property in properties)
                    {
                        if (property.ErrorText != null)
                        {
                            return AddInContexts.ResourceStrings.lv();                    
                        }
                    }
                    return null; 
                }
            }
            /// <summary>
            /// Holds one property's value from before a write, plus any nested state that a
            /// restorable property returned.
            /// </summary>
            private struct RestorableState
            {
                public readonly object PropertyValue, NestedState;
                public RestorableState(object propertyValue, object nestedState) { PropertyValue = propertyValue; NestedState = nestedState; }
            }
            public IObjectCollection GetChildren() { return null; }

            /// <summary>
            /// Child lists are merged only when every property can supply one. count equals the
            /// number of properties, so a child key must appear in every list. Otherwise null is
            /// returned.
            /// </summary>
            public GridItemList GetGridPropertyItemList(GridItemList output, PropertyGridContext context)
            {
                if (properties.All(e => e is IGridItemListProvider))   
                {
                    List<GridItemListProvider> providers = new List<GridItemListProvider>();
                    int count = 0;
                    foreach (IGridProperty property in properties)
                    {
                        providers.Add(((IGridItemListProvider)property).GetGridPropertyItemList);
                        count++;
                    }
                    return CompositeGridObject.MergeItems(output, context, providers, count);
                }
                return null; 
            }
            /// <summary>
            /// The old value is read before the write so it can be restored. Restorable properties
            /// also return their own nested state, which is kept for the restore.
            /// </summary>
            private RestorableState ApplyValue(IGridProperty property, object value, object state)
            {
                if (property is IRestorableProperty restorable)
                {
                    object oldValue = property.GetProperty();
                    object nestedState = restorable.SetRestorableProperty(value, state);
                    return new RestorableState(oldValue, nestedState);
                }
                else
                {
                    object previousValue = property.GetProperty();
                    property.SetProperty(value);
                    return new RestorableState(previousValue, null);
                }
            }
            /// <summary>
            /// Example: two properties hold 3 and 5. Setting 7 with null state returns [{3},{5}].
            /// Passing that array back as state ignores value, restores 3 and 5 by position, and
            /// returns [{7},{7}]. Properties beyond the array's length are left untouched. A
            /// non-null state of another type applies nothing and returns an empty array.
            /// </summary>
            public object SetRestorableProperty(object value, object state)
            {
                List<RestorableState> states = new List<RestorableState>();
                if (state != null)
                {
                    if (state is RestorableState[] previous)
                    {
                        int i = 0;
                        foreach (IGridProperty property in properties )
                        {
                            if (i >= previous.Length)
                            {
                                break;
                            }
                            RestorableState restored = ApplyValue(property, previous[i].PropertyValue, previous[i].NestedState);
                            states.Add(restored);
                            i++;
                        }
                    }
                }
                else
                {
                    foreach (IGridProperty property in properties)
                    {
                        RestorableState applied = ApplyValue(property, value, null);
                        states.Add(applied);
                    }
                }
                return states.ToArray(); 
            }

        }

        /// <summary>
        /// Collects the items from all providers that share one HtE key.
        /// </summary>
        class ItemGroup
        {
            public readonly List<IndexedItem> Children = new List<IndexedItem>();
            public readonly string ParentPath;
            public ItemGroup(string parentPath)
            {
                ParentPath = parentPath;
            }
        }

        public IEnumerable<IGridObject> ReferencedObjects
        {
            // Returns a new list on each call, so callers cannot change the object array through
            // it.
            get { return new List<IGridObject>(objects); }
        }
        /// <summary>
        /// Adds or removes the handler on each wrapped object that implements
        /// INotifyPropertyChanged; other objects are skipped.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { foreach (IGridObject gridObject in objects) { if (gridObject is System.ComponentModel.INotifyPropertyChanged notifier) { notifier.PropertyChanged += value; } } }
            remove { foreach (IGridObject gridObject in objects) { if (gridObject is System.ComponentModel.INotifyPropertyChanged notifier) { notifier.PropertyChanged -= value; } } }
        }
    }

}
