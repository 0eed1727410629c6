/*
 * Presents one source IBindingList as a view whose column descriptors are wrapped, so any property
 * whose value is itself an IBindingList comes back as a cached child view of the same kind, built
 * by the subclass through CreateView. Inserts, removals and new-item handling that come from
 * callers are forwarded to the innermost core list and reported through virtual hooks. Changes
 * that arrive while the base class syncs from its source are applied locally under an insert
 * scope. List-change events are raised only during that sync, with descriptor events rewrapped.
 * Lookups such as file-dialog hints and value lists pass through to the source when it supports
 * them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;

using Boolean = System.Boolean;



namespace App.Tables.Columns {

    internal abstract class BindingListView<T0> :
        AggregateBindingList<T0>
        , System.ComponentModel.ITypedList
        , global::Interop.IValuesProvider
        , App.Services.IFileDialogHints
        , App.Services.ICollectionProvider
        , App.Services.IAdditionalStringProvider
        , Helpers.ICoreListProvider
        where T0 : class {
        #region PropertyDescriptorInterceptorBindingList

        #region Types

        /// <summary>
        /// Tells WrapProperty why a descriptor is being wrapped: Changed for one carried by a
        /// list-changed event, Listed for each descriptor returned from GetItemProperties.
        /// </summary>
        protected enum DescriptorReason {
            Changed,
            Listed
        }

        /// <summary>
        /// Forwards its members to the inner descriptor, except that GetValue turns IBindingList
        /// values into child views of the owning view and the attribute set can be extended by the
        /// owner.
        /// </summary>
        protected class WrappedPropertyDescriptor : PropertyDescriptor
            , App.Services.IValueSetter {
            #region Fields

            private System.ComponentModel.PropertyDescriptor inner;

            /// <summary>
            /// Supplies the extra attributes and the cache of child views that GetValue uses.
            /// </summary>
            private BindingListView<T0> owner;

            #endregion

            #region Instance Initialization

            /// <summary>
            /// BuildAttributes runs inside the base constructor call, before inner and owner are
            /// assigned, so it takes the view as an argument; it calls the view's virtual
            /// GetExtraAttributes with any subclass override already active.
            /// </summary>
            public WrappedPropertyDescriptor(PropertyDescriptor descriptor, BindingListView<T0> view)
                : base(descriptor.Name, WrappedPropertyDescriptor.BuildAttributes(descriptor, view)) {
                inner = descriptor;
                owner = view;
            }


            #endregion

            #region Properties

            protected PropertyDescriptor GetInnerDescriptor() {
                return inner;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Starts from a copy of the inner descriptor's attributes and appends the view's
            /// extras; a null from GetExtraAttributes adds nothing.
            /// </summary>
            private static System.Attribute[] BuildAttributes(PropertyDescriptor descriptor, BindingListView<T0> view) {
                System.Collections.Generic.List<System.Attribute> attributes = new System.Collections.Generic.List<System.Attribute>(
                    System.Linq.Enumerable.Cast<System.Attribute>(descriptor.Attributes));

                System.Attribute[] extra = view.GetExtraAttributes(descriptor);
                if (extra != null) {
                    attributes.AddRange(extra);
                }

                return attributes.ToArray();
            }

            #endregion

            #region Component Members

            public override System.String DisplayName {
                get { return GetInnerDescriptor().DisplayName; }

            }

            public override System.Boolean CanResetValue(System.Object component) {
                return inner.CanResetValue(component);
            }

            public override System.Type ComponentType {
                get { return inner.ComponentType; }
            }

            /// <summary>
            /// A list value is replaced by the view cached for that list instance, so reading the
            /// same list twice yields the same view; the component only matters the first time,
            /// when CreateView builds the view. Other values, including null, pass through
            /// unchanged.
            /// </summary>
            public override System.Object GetValue(System.Object component) {
                object value = inner.GetValue(component);
                System.ComponentModel.IBindingList list = value as System.ComponentModel.IBindingList;

                return list != null ? owner.GetOrCreateView(list, component) : value;
            }

            public override System.Boolean IsReadOnly {
                get { return inner.IsReadOnly; }
            }

            public override System.Type PropertyType {
                get { return inner.PropertyType; }
            }

            public override void ResetValue(System.Object component) {
                inner.ResetValue(component);
            }

            public override void SetValue(System.Object component, System.Object valueObject) {
                SetValue(component, valueObject, null);
            }

            /// <summary>
            /// Returns whatever an inner IValueSetter reports for the change and the given reason;
            /// an inner descriptor without that interface gets a plain SetValue and the result is
            /// null.
            /// </summary>
            public virtual System.Object SetValue(System.Object component, System.Object valueObject, System.Object reasonObject) {
                App.Services.IValueSetter setter = inner as App.Services.IValueSetter;

                if (setter != null) {
                    return setter.SetValue(component, valueObject, reasonObject);
                }
                else {
                    inner.SetValue(component, valueObject);
                    return null;
                }
            }

            public override System.Boolean ShouldSerializeValue(System.Object component) {
                return inner.ShouldSerializeValue(component);
            }

            public override System.ComponentModel.TypeConverter Converter {
                get { return inner.Converter; }
            }

            #endregion
        }

        #endregion

        #region Fields & Properties

        /// <summary>
        /// The single list this view was built on; it is also the target of every service and
        /// ITypedList lookup below.
        /// </summary>
        private IBindingList sourceList;
        /// <summary>
        /// True only while CancelNew runs base.CancelNew, so code reached from there can ask
        /// IsCancellingNew.
        /// </summary>
        private Boolean cancellingNew;
        /// <summary>
        /// Set by InsertScope while a synced insert or removal runs; EndNew and OnListChanged read
        /// it.
        /// </summary>
        private Boolean insideScope;
        /// <summary>
        /// Index in the core list of the item created by AddNewCore and not yet committed or
        /// cancelled; -1 means none is pending.
        /// </summary>
        private Int32 newItemIndex = -1;

        /// <summary>
        /// Child views keyed by the nested list they wrap; filled lazily by GetOrCreateView and
        /// disposed together with this view.
        /// </summary>
        private Dictionary<IBindingList, BindingListView<T0>> childViews = new Dictionary<IBindingList, BindingListView<T0>>();

        private BindingListView<T0> GetOrCreateView(IBindingList list, System.Object ownerComponent) {
            BindingListView<T0> view;
            if (!childViews.TryGetValue(list, out view)) {
                view = CreateView(list, ownerComponent);
                childViews[list] = view;
            }

            return view;
        }

        /// <summary>
        /// Subclasses build the view for a nested list; ownerComponent is the row object whose
        /// property held the list.
        /// </summary>
        protected abstract BindingListView<T0> CreateView(IBindingList list, System.Object ownerComponent);

        /// <summary>
        /// The Allow flags are copied from the source once, here; later changes to the source's
        /// flags are not picked up.
        /// </summary>
        public BindingListView(IBindingList list)
            : base(new System.ComponentModel.IBindingList[] { list }) {
            sourceList = list;

            this.AllowEdit = sourceList.AllowEdit;
            this.AllowNew = sourceList.AllowNew;
            this.AllowRemove = sourceList.AllowRemove;
        }

        public IBindingList PropertyDescriptorInterceptorBindingList_CoreList {
            get { return GetCoreList(); }
        }

        /// <summary>
        /// When the source is itself a core-list provider, such as another BindingListView, it is
        /// asked for its core list. That recurses down a chain of views to the innermost list that
        /// has no provider, and edits go to that list.
        /// </summary>
        protected IBindingList GetCoreList() {
            Helpers.ICoreListProvider provider = sourceList as Helpers.ICoreListProvider;
            if (provider != null) {
                return provider.PropertyDescriptorInterceptorBindingList_CoreList;
            }

            return sourceList;
        }

        #endregion

        #region Methods

        #region Disposable

        /// <summary>
        /// Disposes each nested list that is IDisposable along with its child view, then empties
        /// the cache so a second Dispose finds nothing left to release.
        /// </summary>
        protected override void Dispose(Boolean disposing) {
            if (disposing) {
                foreach (KeyValuePair<IBindingList, BindingListView<T0>> k in childViews) {
                    IDisposable disposable = k.Key as IDisposable;
                    if (disposable != null) {
                        disposable.Dispose();
                    }

                    k.Value.Dispose();
                }

                childViews.Clear();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region CRUD

        protected virtual void OnBeforeAddNew() {
        }

        protected virtual void OnItemAdded(System.ComponentModel.IBindingList world, T0 newObject, Int32 newObjectIndex) {
        }

        /// <summary>
        /// Creates the item in the core list and takes the last index as its position. For example,
        /// a core list of 3 items holds 4 after AddNew, so newItemIndex becomes 3 and that index is
        /// passed to OnItemAdded. The result is null if the created item is not a T0.
        /// </summary>
        protected override System.Object AddNewCore() {
            OnBeforeAddNew();

            T0 @new = GetCoreList().AddNew() as T0;
            newItemIndex = GetCoreList().Count - 1;

            OnItemAdded(GetCoreList(), @new, newItemIndex);

            return @new;
        }

        protected virtual void OnNewItemCommitted() {
        }

        /// <summary>
        /// The core list's ICancelAddNew is told to commit only when the call does not come from
        /// syncing, so a commit echoed back from the source is not sent to it again.
        /// OnNewItemCommitted fires only for the pending index and outside an insert scope, and it
        /// clears the pending index so it fires once.
        /// </summary>
        public override void EndNew(Int32 itemIndex) {
            if (!base.IsSyncingFromSources()) {
                System.ComponentModel.ICancelAddNew cancelAddNew = GetCoreList() as System.ComponentModel.ICancelAddNew;
                if (cancelAddNew != null) {
                    cancelAddNew.EndNew(itemIndex);
                }
            }

            if (!IsInInsertScope() && newItemIndex == itemIndex && newItemIndex != -1) {
                OnNewItemCommitted();
                newItemIndex = -1;
            }

            base.EndNew(itemIndex);
        }

        protected Boolean IsCancellingNew() {
            return cancellingNew;
        }

        protected virtual void OnNewItemCancelled() {
        }

        /// <summary>
        /// A matching pending new item is reported and cleared before the base removal; the flag
        /// marks the span of base.CancelNew for IsCancellingNew.
        /// </summary>
        public override void CancelNew(Int32 itemIndex) {
            if (newItemIndex == itemIndex && newItemIndex != -1) {
                OnNewItemCancelled();
                newItemIndex = -1;
            }

            cancellingNew = true;
            base.CancelNew(itemIndex);
            cancellingNew = false;
        }

        #endregion

        #region EditModifier

        private Boolean IsInInsertScope() {
            return insideScope;
        }

        /// <summary>
        /// Disposing the returned scope clears the flag; the using blocks below ensure this runs
        /// even when the base call throws.
        /// </summary>
        private IDisposable BeginInsertScope() {
            return new InsertScope(this);
        }

        private sealed class InsertScope :
            IDisposable {
            #region Fields

            private BindingListView<T0> owner;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="InsertScope"/> class.
            /// </summary>
            public InsertScope(BindingListView<T0> view) {
                this.owner = view;
                owner.insideScope = true;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose() {
                owner.insideScope = false;
            }

            #endregion
        }

        #endregion Events

        #region Contains-Operation

        protected virtual void OnItemInserted(IBindingList world, T0 newObject, Int32 newObjectIndex) {
        }

        /// <summary>
        /// Outside sync, the insert goes to the core list and then to the subclass hook, and this
        /// view's own items are not touched here. During sync, the base list is updated directly
        /// under an insert scope, with AllowNew forced on for the call and restored afterwards.
        /// </summary>
        protected override void InsertItem(Int32 index, T0 item) {
            if (!base.IsSyncingFromSources()) {
                GetCoreList().Insert(index, item);
                this.OnItemInserted(GetCoreList(), item, index);
            }
            else {
                using (BeginInsertScope()) {
                    Boolean allowNew = this.AllowNew;
                    AllowNew = true;

                    base.InsertItem(index, item);

                    AllowNew = allowNew;
                }
            }
        }

        protected virtual System.Object OnItemRemoving(System.ComponentModel.IBindingList list, T0 item, Int32 index) {
            return null;
        }

        protected virtual void OnItemRemoved(System.ComponentModel.IBindingList list, T0 item, Int32 index, System.Object owner) {
        }

        /// <summary>
        /// Outside sync, an index at or past the core list's count is ignored. Otherwise the item
        /// is read first so OnItemRemoving can see it, and whatever that hook returns is carried to
        /// OnItemRemoved after RemoveAt. During sync, the base list is changed under an insert
        /// scope with AllowRemove temporarily on.
        /// </summary>
        protected override void RemoveItem(Int32 index) {
            if (!base.IsSyncingFromSources()) {
                if (index >= GetCoreList().Count) {
                    return;
                }

                T0 @object = this.GetCoreList()[index] as T0;

                System.Object owner = this.OnItemRemoving(GetCoreList(), @object, index);

                GetCoreList().RemoveAt(index);

                OnItemRemoved(GetCoreList(), @object, index, owner);
            }
            else {
                using (BeginInsertScope()) {
                    Boolean allowRemove = this.AllowRemove;
                    AllowRemove = true;

                    base.RemoveItem(index);

                    AllowRemove = allowRemove;
                }
            }
        }

        #endregion

        #region Edit-Operation

        /// <summary>
        /// Events pass only while the base reports syncing; any raised outside a sync are
        /// swallowed. A Reset inside an insert scope is dropped. Descriptor events get their
        /// descriptor rewrapped with the Changed reason and are dropped when WrapProperty returns
        /// null; all other types reach the base unchanged.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs ea) {
            if (!base.IsSyncingFromSources()) {
                return;
            }

            switch (ea.ListChangedType) {
            case ListChangedType.Reset:
                if (IsInInsertScope()) {
                    return;
                }

                break;

            case ListChangedType.PropertyDescriptorAdded:
            case ListChangedType.PropertyDescriptorChanged:
            case ListChangedType.PropertyDescriptorDeleted:
                if (ea.PropertyDescriptor != null) {
                    PropertyDescriptor wrapped = WrapProperty(ea.PropertyDescriptor, DescriptorReason.Changed);

                    if (wrapped == null) {
                        return;
                    }

                    ea = new ListChangedEventArgs(ea.ListChangedType, ea.NewIndex, wrapped);
                }

                break;
            }

            base.OnListChanged(ea);
        }

        /// <summary>
        /// Subclass hook giving attributes to add to each wrapped descriptor; null adds none.
        /// </summary>
        protected virtual System.Attribute[] GetExtraAttributes(System.ComponentModel.PropertyDescriptor descriptor) {
            return null;
        }

        /// <summary>
        /// Descriptors that WrapProperty maps to null are left out; ProcessWrappedProperties may
        /// then edit the list in place before the collection is built.
        /// </summary>
        private PropertyDescriptorCollection WrapProperties(PropertyDescriptorCollection properties, DescriptorReason reason) {
            System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor> wrappedProperties = new System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor>();

            foreach (PropertyDescriptor property in properties) {
                PropertyDescriptor descriptor = WrapProperty(property, reason);
                if (descriptor != null) {
                    wrappedProperties.Add(descriptor);
                }
            }

            ProcessWrappedProperties(wrappedProperties);

            return new PropertyDescriptorCollection(wrappedProperties.ToArray());
        }

        /// <summary>
        /// An override that returns null hides the descriptor from lists and events.
        /// </summary>
        protected virtual PropertyDescriptor WrapProperty(PropertyDescriptor descriptor, DescriptorReason reason) {
            return new WrappedPropertyDescriptor(descriptor, this);
        }

        protected virtual void ProcessWrappedProperties(System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor> wrappedProperties) {
        }

        #endregion

        #region ITypedList

        /// <summary>
        /// A typed source supplies its own descriptors. Otherwise the element type comes from the
        /// first item or, for an empty list, from the first generic argument found walking up the
        /// list's type and its bases; for an empty BindingList&lt;Customer&gt; that is Customer. A
        /// null first item or a non-generic empty list falls back to object. Only browsable
        /// properties are kept before wrapping.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
            ITypedList typedList = sourceList as ITypedList;

            if (typedList != null) {
                return WrapProperties(typedList.GetItemProperties(listAccessors), DescriptorReason.Listed);
            }
            else {
                Type t = null;
                if (sourceList.Count > 0) {
                    t = sourceList[0]?.GetType();
                }
                else {
                    Type listType = sourceList.GetType();
                    while (listType != null) {
                        if (listType.IsGenericType) {
                            Type[] @params = listType.GetGenericArguments();
                            if (@params.Length == 0) {
                                break;
                            }

                            t = @params[0];
                            break;
                        }

                        listType = listType.BaseType;
                    }
                }

                return WrapProperties(TypeDescriptor.GetProperties(
                    t ?? typeof(Object),
                    new Attribute[] {
                        new BrowsableAttribute(true)
                    }), DescriptorReason.Listed);
            }
        }

        /// <summary>
        /// An untyped source gives an empty name.
        /// </summary>
        public System.String GetListName(PropertyDescriptor[] listAccessors) {
            ITypedList typedList = sourceList as ITypedList;
            return typedList != null ? typedList.GetListName(listAccessors) : String.Empty;
        }

        #endregion

        #region GetValuesFor

        /// <summary>
        /// This lookup and the ones below forward to the source when it implements the matching
        /// interface, and return null otherwise.
        /// </summary>
        public virtual System.Collections.IList GetValuesFor(System.String path, Object root) {
            global::Interop.IValuesProvider provider = sourceList as global::Interop.IValuesProvider;
            return provider != null ? provider.GetValuesFor(path, root) : null;
        }

        public String GetPreferredDirectoryToBrowseFor(System.String path, System.Object root) {
            App.Services.IFileDialogHints hints = sourceList as App.Services.IFileDialogHints;
            return hints != null ? hints.GetPreferredDirectoryToBrowseFor(path, root) : null;
        }

        public String GetFileFilterFor(System.String path, System.Object root) {
            App.Services.IFileDialogHints hints = sourceList as App.Services.IFileDialogHints;
            return hints != null ? hints.GetFileFilterFor(path, root) : null;
        }

        public System.Object GetCollectionOf(System.String path, System.Object root) {
            App.Services.ICollectionProvider provider = sourceList as App.Services.ICollectionProvider;
            return provider != null ? provider.GetCollectionOf(path, root) : null;
        }

        public System.String[] GetAdditionalStringOf(System.String path, System.Object root) {
            App.Services.IAdditionalStringProvider provider = sourceList as App.Services.IAdditionalStringProvider;
            return provider != null ? provider.GetAdditionalStringOf(path, root) : null;
        }

        #endregion

        #endregion

        #endregion
    }
}
