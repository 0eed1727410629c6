/*
 * Provides a base for rule-backed property definitions whose default values live in a list per
 * definition set. It adds that list to a property grid as a read-only button row showing the value
 * count. Editing goes through the nested GridRowView, which wraps the list and changes it
 * directly. GridRowView raises row insert, remove and swap events, and forwards the owner's name
 * changes and removal notices as its own events. For XML, the list is written after the base body,
 * and on reading the base tries each element first. SelectionRulePropertyDefinition implements the
 * abstract lookup by resolving selection rule types by name, and sets list formatting with a None
 * null text.
 */
namespace App.Facility
{
    using System;
    using System.Xml;

    using App.Tables;

    using Parsing;

    using AddInContexts;

    using PropertyGrid;

    using App.Bindings;

    using ValueProviders;

    using App.Model;

    using Csv;

    using Dorvetec;
    using GalteZa;

    /// <summary>
    /// TDefinition is the type FindByName returns. Constraining it to PropertyGridContext lets
    /// FindPropBagDefByName convert any lookup result without a failing cast.
    /// </summary>
    internal abstract class GridPropertyDefinitionBase<TDefinition> : DynamicRuleBase where TDefinition : PropertyGridContext
    {
        public GridPropertyDefinitionBase(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Fills the count resource format with the number of values in the list for the given
        /// definition set. When GetBagFor yields null, the count shown is 0.
        /// </summary>
        private string FormatCount(PropertyDefinitionSet definitions)
        {
            return string.Format(ResourceStrings.ValueCountFormat(), this.GetBagFor(definitions)?.Count ?? 0);
        }

        #region Overrides

        /// <summary>
        /// Takes the base item list and then inserts one extra values row. Context may be null;
        /// definitions then stays null and the row is built against that null set.
        /// </summary>
        public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            GridItemList result = base.GetGridPropertyItemList(items, context);
            PropertyDefinitionSet definitions = null;

            if (context != null)
            {
                definitions = context.GetPropertyGroupDefinition(DefinitionSet.Key);
            }

            PropertyGridItem parentItem = items.FindItem(ResourceStrings.ParentCategoryName());
            // The display and value strings are counted once here, while the getter lambda
            // recounts on each read. The setter discards its input because the row is read-only,
            // and the last lambda builds a GridRowView editor over the same list the count comes
            // from.
            PropertyGridItem valuesItem = new PropertyGridItem(ResourceStrings.DynamicPropertyValuesName(), parentItem, this.FormatCount(definitions), this.FormatCount(definitions), PropertyGridFeel.button, ResourceStrings.DynamicPropertyValuesDescription(), new GridPropertyBase<string>(() => this.FormatCount(definitions), value => { }, () => new GridRowView(this, definitions, this.GetBagFor(definitions))));
            valuesItem.SetReadOnly(true);
            // The values item goes directly after the first item in its own (parent) category.
            int index = SequenceHelper.IndexOf<PropertyGridItem>(items, item => item.GetCategoryName() == ResourceStrings.ParentCategoryName());
            // Example: if the first parent-category item sits at index 4, the values row goes to
            // index 5. Items is changed in place, and the list returned is the one the base call
            // produced.
            items.Insert(index + 1, valuesItem);
            return result;
        }

        /// <summary>
        /// Converts the typed lookup to the base return type; the constraint on TDefinition makes
        /// the cast valid, and a null lookup result stays null.
        /// </summary>
        internal override PropertyGridContext FindPropBagDefByName(string name)
        {
            return (PropertyGridContext)this.FindByName(name);
        }

        internal abstract TDefinition FindByName(string name);

        /// <summary>
        /// The list is written after the base body, so its wrapper element follows the base
        /// content; an empty list adds nothing.
        /// </summary>
        protected override void WriteXmlBody(System.Xml.XmlWriter writer, XmlWriteContext context)
        {
            base.WriteXmlBody(writer, context);
            this.GetBag().WriteXml(writer, context);
        }

        /// <summary>
        /// Each call handles one element. The base gets the first chance, and only elements it
        /// rejects are offered to the list, which reads them against DefinitionSet with this rule
        /// as parent. Returning false reports the element as not consumed.
        /// </summary>
        protected override bool ReadXmlBody(System.Xml.XmlReader reader, LoadContext context, INameValidator validator)
        {
            if (base.ReadXmlBody(reader, context, validator))
            {
                return true;
            }

            if (this.GetBag().ReadXml(reader, context, this, this.DefinitionSet))
            {
                return true;
            }

            return false;
        }

        #region IPropertyDefinition Members

        /// <summary>
        /// A definitions object that is not a PropertyDefinitionSet becomes null before the lookup.
        /// </summary>
        public IUserRuleDynamicPropertyDefaultValues GetDynamicPropertyDefaultValues(IPropertyDefinitions definitions)
        {
            return this.GetBagFor(definitions as PropertyDefinitionSet);
        }

        #endregion IPropertyDefinition Members

        #endregion Overrides

        #region NotifyDeletedStuff

        /// <summary>
        /// Backing delegate for PropertyRemoved; it is null while nobody is subscribed.
        /// </summary>
        private System.EventHandler propertyRemoved;

        public event System.EventHandler PropertyRemoved
        {
            // Subscribes without a lock: the handler is combined into a snapshot, and
            // CompareExchange publishes the result only if the field still holds that snapshot. If
            // another thread changed the field in between, the loop retries with the newer value,
            // so no subscription is lost.
            add
            {
                System.EventHandler handler2;
                System.EventHandler handler = this.propertyRemoved;
                do
                {
                    handler2 = handler;
                    System.EventHandler handler3 = (System.EventHandler)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.propertyRemoved, handler3, handler2);
                }
                while ((object)handler != (object)handler2);
            }

            // Same retry loop as add, removing the handler from the current snapshot instead.
            remove
            {
                System.EventHandler handler2;
                System.EventHandler handler = this.propertyRemoved;
                do
                {
                    handler2 = handler;
                    System.EventHandler handler3 = (System.EventHandler)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.propertyRemoved, handler3, handler2);
                }
                while ((object)handler != (object)handler2);
            }
        }

        /// <summary>
        /// The null-conditional call does nothing when there are no subscribers. GridRowView
        /// instances listen here to raise their Deleted event.
        /// </summary>
        public override void NotifyPropertyRemoved()
        {
            this.propertyRemoved?.Invoke(this, System.EventArgs.Empty);
        }

        #endregion NotifyDeletedStuff

        /// <summary>
        /// Adapts the value list to the grid's object collection. Reads index straight into the
        /// list, and each change updates the list first and then raises the matching row event so
        /// the grid can refresh.
        /// </summary>
        private class GridRowView : IObjectCollection, System.Collections.Generic.IEnumerable<IGridObject>
        {
            private readonly GridPropertyDefinitionBase<TDefinition> owner;
            private readonly PropertyDefinitionSet definitions;
            private readonly DynamicPropertyDefaultValueList values;
            /// <summary>
            /// Handlers for CollectionNameChanged; they are invoked only from
            /// OnOwnerPropertyChanged.
            /// </summary>
            private System.EventHandler collectionNameChanged;

            public GridRowView(GridPropertyDefinitionBase<TDefinition> owner, PropertyDefinitionSet definitions, DynamicPropertyDefaultValueList values)
            {
                this.owner = owner;
                this.definitions = definitions;
                this.values = values;
            }

            public IGridObject this[int index]
            {
                get
                {
                    return this.values[index];
                }
            }

            public int Count
            {
                get
                {
                    return this.values.Count;
                }
            }

            /// <summary>
            /// Builds a format string that still has a {0} slot left open. Example: an owner named
            /// Rule1 and a resource text of Values give "Rule1 - Values {0}".
            /// </summary>
            public string CollectionNameFormat
            {
                get
                {
                    return string.Format("{0} - " + ResourceStrings.DynamicPropertyValuesName(), this.owner.Name) + " {0}";
                }
            }

            /// <summary>
            /// Adding a handler also hooks the owner's PropertyChanged, and removing one unhooks
            /// it. Delegates for the same method and instance compare equal, so each remove undoes
            /// one add, and the two must be paired.
            /// </summary>
            public event System.EventHandler CollectionNameChanged
            {
                add
                {
                    this.owner.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnOwnerPropertyChanged);
                    this.collectionNameChanged += value;
                }

                remove
                {
                    this.owner.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnOwnerPropertyChanged);
                    this.collectionNameChanged -= value;
                }
            }

            /// <summary>
            /// Only a Name change alters CollectionNameFormat, so other property changes are
            /// ignored.
            /// </summary>
            private void OnOwnerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Name))
                {
                    this.collectionNameChanged?.Invoke(this, System.EventArgs.Empty);
                }
            }

            ///////////////////////////////////////////////////////////////////////////////////////////////////

            public bool CanAdd
            {
                get
                {
                    return true;
                }
            }

            public bool CanRemove
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// The new value gets this view's owner and definitions and is appended, so its index
            /// is Count - 1. For example, with three rows already present, the event reports index
            /// 3.
            /// </summary>
            public IGridObject AddNew()
            {
                DefaultSubPropertyValue value = new DefaultSubPropertyValue(this.owner, this.definitions);
                this.values.Add(value);
                this.rowInserted?.Invoke(this, new RowInsertedArgs(value, this.values.Count - 1));
                return value;
            }

            /// <summary>
            /// There is nothing to commit, because edits go straight into the list.
            /// </summary>
            public void FinishEdits()
            {
            }

            /// <summary>
            /// Casting the list's enumerator relies on IEnumerator&lt;T&gt; covariance, with each
            /// value usable as an IGridObject.
            /// </summary>
            public System.Collections.Generic.IEnumerator<IGridObject> GetEnumerator()
            {
                return (System.Collections.Generic.IEnumerator<IGridObject>)this.values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return (System.Collections.IEnumerator)this.values.GetEnumerator();
            }

            /// <summary>
            /// Inserts at the given index and reports that same index in the event. The returned
            /// state object is null.
            /// </summary>
            public object Insert(int index, IGridObject item, object state)
            {
                this.values.Insert(index, item as DefaultSubPropertyValue);
                this.rowInserted?.Invoke(this, new RowInsertedArgs(item, index));
                return null;
            }

            /// <summary>
            /// RowRemoved is raised after the list removal whatever that removal returned, and it
            /// carries only the item, not an index.
            /// </summary>
            public object Remove(IGridObject item, object state)
            {
                this.values.Remove(item as DefaultSubPropertyValue);
                this.rowRemoved?.Invoke(this, new RowRemovedArgs(item));
                return null;
            }

            /// <summary>
            /// Exchanges two rows through temporaries. Example: first 0 and second 2 put the old
            /// row 2 at index 0 and the old row 0 at index 2. Equal indexes leave the list
            /// unchanged but still raise RowsSwapped.
            /// </summary>
            public void Swap(int first, int second)
            {
                DefaultSubPropertyValue firstValue = this.values[first];
                DefaultSubPropertyValue secondValue = this.values[second];
                this.values[first] = secondValue;
                this.values[second] = firstValue;
                this.rowsSwapped?.Invoke(this, new RowsSwappedArgs(first, second));
            }

            /// <summary>
            /// Exposes the underlying list rather than this wrapper, so two views built over the
            /// same list share one key.
            /// </summary>
            public object KeyObject
            {
                get
                {
                    return this.values;
                }
            }

            ///////////////////////////////////////////////////////////////////////////////////////////////////

            private System.EventHandler deleted;

            /// <summary>
            /// As with CollectionNameChanged, each add hooks the owner's PropertyRemoved and each
            /// remove unhooks it, so the owner's NotifyPropertyRemoved reaches these handlers.
            /// </summary>
            public event System.EventHandler Deleted
            {
                add
                {
                    this.owner.PropertyRemoved += new System.EventHandler(this.OnOwnerRemoved);
                    this.deleted += value;
                }

                remove
                {
                    this.owner.PropertyRemoved -= new System.EventHandler(this.OnOwnerRemoved);
                    this.deleted -= value;
                }
            }

            private void OnOwnerRemoved(object sender, System.EventArgs e)
            {
                this.deleted?.Invoke(this, System.EventArgs.Empty);
            }

            ///////////////////////////////////////////////////////////////////////////////////////////////////

            private System.EventHandler<RowInsertedArgs> rowInserted;

            /// <summary>
            /// Uses the same compare-and-retry subscription loop as PropertyRemoved; AddNew and
            /// Insert raise this event.
            /// </summary>
            public event System.EventHandler<RowInsertedArgs> RowInserted
            {
                add
                {
                    System.EventHandler<RowInsertedArgs> handler2;
                    System.EventHandler<RowInsertedArgs> handler = this.rowInserted;
                    do
                    {
                        handler2 = handler;
                        System.EventHandler<RowInsertedArgs> handler3 = (System.EventHandler<RowInsertedArgs>)System.Delegate.Combine(handler2, value);
                        handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RowInsertedArgs>>(ref this.rowInserted, handler3, handler2);
                    }
                    while ((object)handler != (object)handler2);
                }

                remove
                {
                    System.EventHandler<RowInsertedArgs> handler2;
                    System.EventHandler<RowInsertedArgs> handler = this.rowInserted;
                    do
                    {
                        handler2 = handler;
                        System.EventHandler<RowInsertedArgs> handler3 = (System.EventHandler<RowInsertedArgs>)System.Delegate.Remove(handler2, value);
                        handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RowInsertedArgs>>(ref this.rowInserted, handler3, handler2);
                    }
                    while ((object)handler != (object)handler2);
                }
            }

            ///////////////////////////////////////////////////////////////////////////////////////////////////

            private System.EventHandler<RowRemovedArgs> rowRemoved;

            /// <summary>
            /// Same compare-and-retry loop; Remove raises this event.
            /// </summary>
            public event System.EventHandler<RowRemovedArgs> RowRemoved
            {
                add
                {
                    System.EventHandler<RowRemovedArgs> handler2;
                    System.EventHandler<RowRemovedArgs> handler = this.rowRemoved;
                    do
                    {
                        handler2 = handler;
                        System.EventHandler<RowRemovedArgs> handler3 = (System.EventHandler<RowRemovedArgs>)System.Delegate.Combine(handler2, value);
                        handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RowRemovedArgs>>(ref this.rowRemoved, handler3, handler2);
                    }
                    while ((object)handler != (object)handler2);
                }

                remove
                {
                    System.EventHandler<RowRemovedArgs> handler2;
                    System.EventHandler<RowRemovedArgs> handler = this.rowRemoved;
                    do
                    {
                        handler2 = handler;
                        System.EventHandler<RowRemovedArgs> handler3 = (System.EventHandler<RowRemovedArgs>)System.Delegate.Remove(handler2, value);
                        handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RowRemovedArgs>>(ref this.rowRemoved, handler3, handler2);
                    }
                    while ((object)handler != (object)handler2);
                }
            }

            ///////////////////////////////////////////////////////////////////////////////////////////////////

            private System.EventHandler<RowsSwappedArgs> rowsSwapped;

            /// <summary>
            /// Same compare-and-retry loop; Swap raises this event.
            /// </summary>
            public event System.EventHandler<RowsSwappedArgs> RowsSwapped
            {
                add
                {
                    System.EventHandler<RowsSwappedArgs> handler2;
                    System.EventHandler<RowsSwappedArgs> handler = this.rowsSwapped;
                    do
                    {
                        handler2 = handler;
                        System.EventHandler<RowsSwappedArgs> handler3 = (System.EventHandler<RowsSwappedArgs>)System.Delegate.Combine(handler2, value);
                        handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RowsSwappedArgs>>(ref this.rowsSwapped, handler3, handler2);
                    }
                    while ((object)handler != (object)handler2);
                }

                remove
                {
                    System.EventHandler<RowsSwappedArgs> handler2;
                    System.EventHandler<RowsSwappedArgs> handler = this.rowsSwapped;
                    do
                    {
                        handler2 = handler;
                        System.EventHandler<RowsSwappedArgs> handler3 = (System.EventHandler<RowsSwappedArgs>)System.Delegate.Remove(handler2, value);
                        handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RowsSwappedArgs>>(ref this.rowsSwapped, handler3, handler2);
                    }
                    while ((object)handler != (object)handler2);
                }
            }
        }
    }
}

namespace App.Bindings
{
    using App.Experimentation;

    using App.Expressions2;

    using App.Facility;

    using AddInContexts;

    using App.Model;

    using Dorvetec;
    using GalteZa;

    /// <summary>
    /// Grid property definition whose values refer to selection rule types; the attribute tags it
    /// with a property definition name.
    /// </summary>
    [Dorvetec.Containers.PropertyDefinitionName("SelectionRuleProperty")]
    internal class SelectionRulePropertyDefinition : GridPropertyDefinitionBase<SelectionRuleType>, ISelectionRuleReferencePropertyDefinition, GalteZa.ISelectionRuleReferenceTableColumn
    {
        /// <summary>
        /// The null text None also serves as the default text, and values are shown as a list.
        /// </summary>
        public SelectionRulePropertyDefinition(string name)
            : base(name)
        {
            this.NullString = "None";
            this.DefaultString = this.NullString;
            this.DataFormat = DataFormat.List;
        }

        /// <summary>
        /// Each table row gets its own RuleReferenceProperty bound to this definition.
        /// </summary>
        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new RuleReferenceProperty(this, row);
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.SelectionRulePropertyClassName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.SelectionRulePropertyDescription();
        }

        /// <summary>
        /// A new provider is built on every read, using the current NullString and HwY.
        /// </summary>
        internal override IValueSource ValueProvider
        {
            get
            {
                return new SortedValueProvider(this.NullString, this.HwY);
            }
        }

        /// <summary>
        /// Resolves the name through SelectionRuleType using HwY; the base class's
        /// FindPropBagDefByName relies on this lookup.
        /// </summary>
        internal override SelectionRuleType FindByName(string name)
        {
            return SelectionRuleType.FindByName(name, this.HwY);
        }
    }
}
