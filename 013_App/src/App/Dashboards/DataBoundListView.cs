/*
 * Shows the items of a bound list or list source in a single grouped grid, with a primary text
 * column that can be edited, optional read-only extra columns, and icons, badges or thumbnails
 * drawn into the primary cell. Setting DataSource, DataMember or any field name calls ResetState,
 * which finds the property descriptors and rebuilds the columns; the drawing, sorting and editor
 * handlers then read those descriptors. Selection is kept in step with the binding CurrencyManager
 * through pendingPosition, which the idle handler clears. Group expansion is saved into a
 * MaterialList and restored after sorting, after a reset, or once a data source arrives. Callers
 * subscribe through the Add/Remove handler methods, because the events themselves are private.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using App.ListViews;
using App.ResourceLocations;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using MaterialList = App.Commands.ListViewState;
using MaterialItem = App.Commands.ListViewGroupState;

namespace App.Dashboards
{
    [ComplexBindingProperties("DataSource", "DataMember")]
    internal partial class DataBoundListView : DevExpress.XtraEditors.XtraUserControl, ISupportInitialize
    {
        /// <summary>
        /// Collapsed-group snapshot taken in GridView_StartSorting and reapplied in
        /// GridView_EndSorting, so a re-sort does not expand groups the user had closed.
        /// </summary>
        private MaterialList sortingGroupState = null;
        private object dataSource = null; // source of items in list
        /// <summary>
        /// Member path passed with dataSource to ListBindingHelper.GetList; null or empty uses the
        /// source itself.
        /// </summary>
        private string dataMember;
        /// <summary>
        /// Name of the property the grid groups by; ResetState resolves it to groupDescriptor.
        /// </summary>
        private string groupFieldName;
        /// <summary>
        /// Name of an int property that orders groups ahead of their text; a negative value also
        /// collapses that group in RestoreSelectedItem.
        /// </summary>
        private string sortKeyFieldName;
        /// <summary>
        /// Name of the property shown and edited in the first column; ResetState does nothing until
        /// this is set.
        /// </summary>
        private string primaryFieldName;
        /// <summary>
        /// Name of an int property used as an index into IconImages or SecondaryIconImages when the
        /// primary cell is drawn.
        /// </summary>
        private string iconIndexFieldName;
        /// <summary>
        /// Name of an int property used as an index into FlagImages when the primary cell is drawn.
        /// </summary>
        private string flagIndexFieldName;
        /// <summary>
        /// Name of an Image property drawn as a thumbnail in the primary cell; any non-null name
        /// also sets the row height from ThumbnailHeight.
        /// </summary>
        private string imageFieldName;
        /// <summary>
        /// Row height used when ImageFieldName is set is this plus 2, so the default gives rows 66
        /// pixels tall.
        /// </summary>
        private int thumbnailHeight = 64;
        private bool fireMouseDoubleClick = false;
        private System.Drawing.Size largeIconSize = new System.Drawing.Size(32, 32);
        private List<string> extraColumnFields = new List<string>();
        private System.Windows.Forms.ImageList iconImages = null;  // local image source of all items
        private System.Windows.Forms.ImageList secondaryIconImages = null;  // local image source of all items
        private System.Windows.Forms.ImageList flagImages = null;  // local image source of badges
        private System.Windows.Forms.View viewMode = System.Windows.Forms.View.Details;
        private bool initializing = false;
        /// <summary>
        /// While a block from BeginUpdate is open, FireSelectedObject raises nothing, so rebinding
        /// and resets do not announce the rows that pass through focus along the way.
        /// </summary>
        private UpdateLock updateLock = new UpdateLock(null);
        private System.ComponentModel.PropertyDescriptor primaryDescriptor = null;   // descriptor for the text property
        private System.ComponentModel.PropertyDescriptor groupDescriptor = null;   // descriptor for the group member
        private System.ComponentModel.PropertyDescriptor sortKeyDescriptor = null;   // descriptor for the group sorting
        private System.ComponentModel.PropertyDescriptor iconIndexDescriptor = null;   // descriptor for the image index column
        private System.ComponentModel.PropertyDescriptor flagIndexDescriptor = null;   // descriptor for the badge index column 
        private System.ComponentModel.PropertyDescriptor imageDescriptor = null;   // descriptor for the image column
        private System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor> additionalDescriptors = new System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor>();   // list of descriptors for the additional columns
        /// <summary>
        /// Cached result of ListBindingHelper.GetList; HasItems reads it to choose between the grid
        /// and the notification label.
        /// </summary>
        private System.Collections.IList items = null; // the source of items as a list
        /// <summary>
        /// Data-source index of the row last selected by FindAndSelectListableObject;
        /// OnBindingPositionChanged pins the CurrencyManager to it until the next idle tick clears
        /// it.
        /// </summary>
        private int? pendingPosition = null;
        /// <summary>
        /// Re-entrancy guard for SelectObject, so a selection handler that selects again is
        /// ignored.
        /// </summary>
        private bool selecting = false;
        /// <summary>
        /// Group state handed to ApplyGroupState before a data source existed; RestoreSelectedItem
        /// applies it and then clears it.
        /// </summary>
        private MaterialList pendingGroupState = null;

        /// <summary>
        /// Raised before the primary editor opens; a handler that sets IsReadOnly stops the edit.
        /// </summary>
        private event EventHandler<ValueEventArgs> BeforeActivateListableObject;
        /// <summary>
        /// Raised when an edit of the primary text is validated; a handler that sets IsReadOnly
        /// rejects the edit, and its Text becomes the error message.
        /// </summary>
        private event EventHandler<ValueEventArgs> ValidateItemTextChanged;
        /// <summary>
        /// Raised with the focused row object, or with null when a group row has focus.
        /// </summary>
        private event EventHandler<ObjectEventArgs> SelectedObjectChanged;
        /// <summary>
        /// Raised after every selection notification that the update lock does not suppress,
        /// whether or not a row object is available.
        /// </summary>
        private event EventHandler FocusChanged;

        /// <summary>
        /// Creates the data bound list view
        /// </summary>
        public DataBoundListView()
        {
            // The designer code runs first, so gridView exists before the sorting handlers are
            // attached below.
            InitializeComponent();

            // Add a little trick to the dispose that will make it so we don't wind up with
            // random selection from the last object in the list
            if (components == null)
            {
                // Dispose disposes components, so the DisposeNotifier added next is how
                // CleanUpSelectObject gets to run.
                components = new System.ComponentModel.Container();
            }
            components.Add(new DisposeNotifier(CleanUpSelectObject));

            // Hook up the delete on idle
            Application.Idle += DeleteOnIdle;
            // The StartSorting/EndSorting pair brackets every re-sort, so the group expansion
            // captured before the sort can be restored after it.
            gridView.StartSorting += GridView_StartSorting;
            gridView.EndSorting += GridView_EndSorting;
        }

        /// <summary>
        /// Takes a fresh snapshot each time a sort starts; only collapsed groups are recorded.
        /// </summary>
        private void GridView_StartSorting(object sender, EventArgs e)
        {
            sortingGroupState = new MaterialList();
            CaptureGroupState(sortingGroupState);
        }

        /// <summary>
        /// The null check makes an EndSorting that has no matching StartSorting do nothing.
        /// </summary>
        private void GridView_EndSorting(object sender, EventArgs e)
        {
            if (sortingGroupState != null)
            {
                RestoreEditingState(sortingGroupState, gridView);
                sortingGroupState = null;
            }
        }
        /// <summary>
        /// Runs on every application idle tick. It shows or hides the grid, and it ends the window
        /// in which OnBindingPositionChanged forces the manager back to the last selection.
        /// </summary>
        private void DeleteOnIdle(object sender, EventArgs e)
        {
            // The grid is added to Controls before the label, so it covers the label while
            // visible; hiding it reveals the full-size notification text.
            gridControl.Visible = UseListPresentationControl;
            pendingPosition = null;
        }

        /// <summary>
        /// True in the designer, when there are items, or when there is no notification text to
        /// show, so an empty list with no message still shows an empty grid.
        /// </summary>
        private bool UseListPresentationControl
        {
            get
            {
                return DesignMode || HasItems || string.IsNullOrEmpty(userNotificationLabel.Text);
            }
        }

        /// <summary>
        /// Detaching from Application.Idle matters because the static event would otherwise keep
        /// this control alive after disposal; clearing DataSource also unhooks the list and manager
        /// events.
        /// </summary>
        private void CleanUpSelectObject(bool disposing)
        {
            if (disposing)
            {
                DataSource = null;
                Application.Idle -= DeleteOnIdle;
            }
        }

        [Description("The notification string to show the user when nothing is in the list view")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string NotificationText
        {
            get
            {
                return userNotificationLabel.Text;
            }
            set
            {
                userNotificationLabel.Text = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override ContextMenuStrip ContextMenuStrip
        {
            get
            {
                return gridControl.ContextMenuStrip;
            }
            set
            {
                gridControl.ContextMenuStrip = value;
            }
        }

        [AttributeProvider(typeof(IListSource))]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue("")]
        public object DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                // Detaches from the old source before replacing it. Without this step the old list
                // and its manager would keep calling into this control.
                if (dataSource != null)
                {
                    IBindingList oldBindingList = dataSource as IBindingList;
                    if (oldBindingList != null)
                    {
                        oldBindingList.ListChanged -= OnBindingListChanged;
                    }
                    CurrencyManager binding_manager = BindingContext[dataSource] as CurrencyManager;
                    if (binding_manager != null)
                    {
                        binding_manager.PositionChanged -= OnBindingPositionChanged;
                    }
                }
                dataSource = value;

                if (dataSource != null)
                {
                    // BindingContext hands back one manager per source, so this is the same
                    // manager that FindAndSelectListableObject and OnBindingPositionChanged later
                    // use.
                    CurrencyManager binding_manager = BindingContext[dataSource] as CurrencyManager;
                    if (binding_manager != null)
                    {
                        binding_manager.PositionChanged += OnBindingPositionChanged;
                    }
                }

                // The grid rebind and ResetState run inside the update lock, so the focus changes
                // they cause raise no selection events.
                using (updateLock.BeginUpdate())
                {
                    gridControl.DataSource = value;

                    // Hook up refresh to the data source if it is a binding list
                    IBindingList bindingList = dataSource as IBindingList;
                    if (bindingList != null)
                    {
                        // The handler on the previous source is removed above, so each list
                        // holds it once.
                        bindingList.ListChanged += OnBindingListChanged;
                    }

                    // Reset up the state
                    ResetState();
                }
                // Restore our state
                RestoreBindingState();
            }
        }

        /// <summary>
        /// When some other party moves the manager right after a selection, this snaps it back to
        /// pendingPosition. It does so only until DeleteOnIdle clears pendingPosition.
        /// </summary>
        private void OnBindingPositionChanged(object sender, EventArgs args)
        {
            if (pendingPosition != null)
            {
                CurrencyManager current_manager = BindingContext[dataSource] as CurrencyManager;
                if (current_manager != null)
                {
                    current_manager.Position = pendingPosition.Value;
                }
            }
        }

        /// <summary>
        /// A Reset rebuilds the descriptors and columns under the lock. A deleted item re-raises
        /// selection, because the focused row may now be a different object.
        /// </summary>
        private void OnBindingListChanged(object sender, ListChangedEventArgs args)
        {
            switch (args.ListChangedType)
            {
                case ListChangedType.Reset:
                    using (updateLock.BeginUpdate())
                    {
                        ResetState();
                    }
                    break;
                case ListChangedType.ItemDeleted:
                    FireSelectedObject();
                    break;
            }
        }

        /// <summary>
        /// The restore is posted with BeginInvoke so it runs after the grid has grouped the new
        /// rows. It is skipped until the handle exists, and OnLoad calls it again once it does.
        /// </summary>
        private void RestoreBindingState()
        {
            if (gridControl.DataSource != null && Handle != IntPtr.Zero)
            {
                BeginInvoke(new MethodInvoker(RestoreSelectedItem));
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            RestoreBindingState();
            base.OnLoad(e);
        }
        /// <summary>
        /// Rebuilds the columns from scratch on each call. The primary column sits at visible index
        /// 0, and the extra columns follow at 1, 2 and so on; for example, extras "Size" and "Date"
        /// land at indices 1 and 2.
        /// </summary>
        private void UpdateColumns()
        {
            gridView.Columns.Clear();

            if (gridControl.DataSource == null)
            {
                return;
            }


            // A blank or whitespace-only primary name adds no column, but groups and extras are
            // still added.
            if (!string.IsNullOrWhiteSpace(primaryFieldName))
            {
                // Add primary column
                GridColumn imageColumn = gridView.Columns.AddField(primaryFieldName);
                imageColumn.VisibleIndex = 0;
                imageColumn.OptionsColumn.ReadOnly = false;
            }

            if (!string.IsNullOrWhiteSpace(groupFieldName))
            {
                // Add group column
                GridColumn textColumn = gridView.Columns.AddField(groupFieldName);
                // GroupIndex 0 hides this column and groups by it. Custom sort mode sends its
                // comparisons to gridView_CustomColumnSort.
                textColumn.GroupIndex = 0;
                textColumn.OptionsColumn.ReadOnly = true;
                textColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                textColumn.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
            }

            if (extraColumnFields != null)
            {
                // Add additional columns as needed
                int additionalCount = 1;
                foreach (string additionalColumn in extraColumnFields)
                {
                    GridColumn additionalGridColumn = gridView.Columns.AddField(additionalColumn);
                    additionalGridColumn.VisibleIndex = additionalCount;
                    additionalGridColumn.OptionsColumn.ReadOnly = true;
                    additionalCount++;
                }
            }
        }

        [DefaultValue("")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public string DataMember
        {
            get
            {
                return dataMember;
            }
            set
            {
                // Each field-name setter calls ResetState, which the initializing flag turns into
                // a no-op while the designer sets properties in bulk.
                dataMember = value;
                ResetState();
            }
        }

        [DefaultValue("")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public String GroupFieldName
        {
            get
            {
                return groupFieldName;
            }
            set
            {
                groupFieldName = value;
                ResetState();
            }
        }

        [DefaultValue("")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public String SortKeyFieldName
        {
            get
            {
                return sortKeyFieldName;
            }
            set
            {
                sortKeyFieldName = value;
                ResetState();
            }
        }

        [DefaultValue("")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public String PrimaryFieldName
        {
            get
            {
                return primaryFieldName;
            }
            set
            {
                primaryFieldName = value;
                ResetState();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Editor("System.Windows.Forms.Design.ListControlStringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public List<string> ExtraColumnFields
        {
            get
            {
                return extraColumnFields;
            }
            set
            {
                // Replacing the list reruns ResetState; changing the existing list in place does
                // not, until something else resets the columns.
                extraColumnFields = value;
                ResetState();
            }
        }

        [DefaultValue("")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public String IconIndexFieldName
        {
            get
            {
                return iconIndexFieldName;
            }
            set
            {
                iconIndexFieldName = value;
                ResetState();
            }
        }

        [DefaultValue("")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public String FlagIndexFieldName
        {
            get
            {
                return flagIndexFieldName;
            }
            set
            {
                flagIndexFieldName = value;
                ResetState();
            }
        }

        [DefaultValue("")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public String ImageFieldName
        {
            get
            {
                return imageFieldName;
            }
            set
            {
                // Row height also depends on the image field, so it is recomputed after the
                // columns are reset.
                imageFieldName = value;
                ResetState();
                UpdateLargeIconState();
            }
        }

        [DefaultValue(64)]
        public int ThumbnailHeight
        {
            get
            {
                return thumbnailHeight;
            }
            set
            {
                thumbnailHeight = value;
                UpdateLargeIconState();
            }
        }

        [DefaultValue(null)]
        public System.Windows.Forms.ImageList IconImages
        {
            get
            {
                return iconImages;
            }
            set
            {
                iconImages = value;
                UpdateLargeIconState();
            }
        }

        [DefaultValue(null)]
        public System.Windows.Forms.ImageList SecondaryIconImages
        {
            get
            {
                return secondaryIconImages;
            }
            set
            {
                secondaryIconImages = value;
                UpdateLargeIconState();
            }
        }

        [DefaultValue(null)]
        public System.Windows.Forms.ImageList FlagImages
        {
            get
            {
                return flagImages;
            }
            set
            {
                flagImages = value;
            }
        }

        [DefaultValue(System.Windows.Forms.View.Details)]
        public System.Windows.Forms.View ViewMode
        {
            get
            {
                return viewMode;
            }
            set
            {
                viewMode = value;
            }
        }

        /// <summary>
        /// Later checks override earlier ones. IconImages alone gives 34 pixels; adding
        /// SecondaryIconImages returns the height to -1, which leaves it to the grid; and a
        /// non-null ImageFieldName gives ThumbnailHeight + 2, which is 66 by default.
        /// </summary>
        private void UpdateLargeIconState()
        {
            int rowHeight = -1;
            if (IconImages != null)
            {
                rowHeight = 2 + 32;
            }
            if (SecondaryIconImages != null)
            {
                rowHeight = -1;
            }
            if (ImageFieldName != null)
            {
                rowHeight = ThumbnailHeight + 2;
            }
            gridView.RowHeight = rowHeight;
        }
        #region Item Activation Events
        /// <summary>
        /// This overload attaches to the pre-edit veto event; the other AddFocusedRowHandler
        /// overloads are chosen by handler type.
        /// </summary>
        public void AddFocusedRowHandler(EventHandler<ValueEventArgs> handler)
        {
            BeforeActivateListableObject += handler;
        }

        public void RemoveFocusedRowHandler(EventHandler<ValueEventArgs> handler)
        {
            BeforeActivateListableObject -= handler;
        }

        /// <summary>
        /// With no subscribers the edit is allowed. Otherwise every handler sees the same args, and
        /// the edit goes ahead only if none of them left IsReadOnly set.
        /// </summary>
        private bool FireBeforeActivateListableObject(Object obj)
        {
            if (BeforeActivateListableObject != null)
            {
                ValueEventArgs beforeActivateListableEventArgs = new ValueEventArgs();
                beforeActivateListableEventArgs.IsReadOnly = false;
                beforeActivateListableEventArgs.Title = null;
                beforeActivateListableEventArgs.Value = obj;
                BeforeActivateListableObject(this, beforeActivateListableEventArgs);
                return !beforeActivateListableEventArgs.IsReadOnly;
            }
            else
                return true;
        }

        public void AddValueValidatingHandler(EventHandler<ValueEventArgs> handler)
        {
            ValidateItemTextChanged += handler;
        }

        public void RemoveValueValidatingHandler(EventHandler<ValueEventArgs> handler)
        {
            ValidateItemTextChanged -= handler;
        }

        /// <summary>
        /// Returns (allowed, message). The new text travels in Title and the row in Value, and with
        /// no subscribers the result is (true, null).
        /// </summary>
        private Tuple<bool, string> FireValidateItemTextChanged(string tag, Object obj)
        {
            if (ValidateItemTextChanged != null)
            {
                ValueEventArgs itemTextChangedEventArgs = new ValueEventArgs();
                itemTextChangedEventArgs.IsReadOnly = false;
                itemTextChangedEventArgs.Title = tag;
                itemTextChangedEventArgs.Value = obj;
                ValidateItemTextChanged(this, itemTextChangedEventArgs);
                return Tuple.Create<bool, string>(!itemTextChangedEventArgs.IsReadOnly, itemTextChangedEventArgs.Text);
            }
            return Tuple.Create<bool, string>(true, (string)null);
        }
        #endregion

        private bool HasItems
        {
            get
            {
                return items != null && items.Count > 0;
            }
        }

        /// <summary>
        /// Does nothing during ISupportInitialize, so designer property setters do not each rebuild
        /// the grid. EndInit calls this method once initialization ends.
        /// </summary>
        private void ResetState()
        {
            // BeginInit sets this flag, so designer property setters return here, and EndInit runs
            // the one real reset.
            if (initializing)
            {
                return;
            }

            // Figure out the source of the items in the view
            items = null;
            // items is cleared first so HasItems turns false when the source goes away, even
            // though the early returns below leave the descriptors from the last source in place.
            if (dataSource != null)
            {
                items = ListBindingHelper.GetList(dataSource, dataMember) as System.Collections.IList;
            }

            // If we have no objects, just exit
            if (dataSource == null)
            {
                return;
            }

            // If no primary property, just exit, since it is most important property
            if (primaryFieldName == null)
            {
                return;
            }

            // If no items, don't do anything
            if (items == null || items.Count < 0)
            {
                return;
            }

            // Get the descriptors for the primary property
            PropertyDescriptorCollection item_properties = ListBindingHelper.GetListItemProperties(items);
            // Find is called with ignoreCase true, so "name" matches a property called Name. A
            // name that is not found gives a null descriptor.
            primaryDescriptor = item_properties.Find(primaryFieldName, true);
            if (primaryDescriptor == null && items.Count > 0)
            {
                // A primary name that no item property matches stops the rebuild when there are
                // items, leaving the old columns in place.
                return;
            }

            // Get the descriptors for the group member
            groupDescriptor = groupFieldName == null ? null : item_properties.Find(groupFieldName, true);

            // Get the descriptors for the sort column
            sortKeyDescriptor = sortKeyFieldName == null ? null : item_properties.Find(sortKeyFieldName, true);

            // Get the image properties
            iconIndexDescriptor = iconIndexFieldName == null ? null : item_properties.Find(iconIndexFieldName, true);
            flagIndexDescriptor = flagIndexFieldName == null ? null : item_properties.Find(flagIndexFieldName, true);
            imageDescriptor = imageFieldName == null ? null : item_properties.Find(imageFieldName, true);

            // Columns are rebuilt only after every descriptor is resolved, because adding the
            // group column triggers sorting, which reads sortKeyDescriptor.
            UpdateColumns();
        }

        // ISupportInitialize methods to suppress updates to properties until the editor is initalized
        void ISupportInitialize.BeginInit()
        {
            // The BindingSource is bracketed in the same way, so its own initialization ends
            // together with this control's.
            initializing = true;
            ((ISupportInitialize)bindingSource).BeginInit();
        }
        void ISupportInitialize.EndInit()
        {
            initializing = false;
            ((ISupportInitialize)bindingSource).EndInit();
            // This single reset covers every property the designer assigned while initializing was
            // true.
            ResetState();
        }

        public object GetFocusedRow()
        {
            // The int.MinValue check sits alongside IsDataRow, so a missing focus returns null
            // rather than a row lookup.
            if (HasFocusedDataRow() && gridView.FocusedRowHandle != int.MinValue)
            {
                return gridView.GetRow(gridView.FocusedRowHandle);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Tries to select at once; if the object is not in the grid yet, for example just after a
        /// rebind, it posts one retry through PendingSelection after the queued messages. Null
        /// objects and calls made while a selection is under way are ignored.
        /// </summary>
        public void SelectObject(Object obj)
        {
            PendingSelection pendingSelection = new PendingSelection();
            pendingSelection.Owner = this;
            pendingSelection.Row = obj;
            if (selecting || pendingSelection.Row == null)
            {
                return;
            }
            else
            {

                selecting = true;
                if (!FindAndSelectListableObject(pendingSelection.Row))
                {
                    try
                    {
                        // Reading Handle creates the window handle if it does not exist yet, so
                        // BeginInvoke has a target.
                        if (Handle != IntPtr.Zero)
                        {
                            BeginInvoke(new MethodInvoker(pendingSelection.SelectPendingRow));
                        }
                    }
                    catch (Exception exception)
                    {
                        // Errors from posting the retry are traced and not rethrown, so a failed
                        // deferred selection does not reach the caller.
                        System.Diagnostics.Trace.TraceError(string.Concat("Exception setting selected object in databound list view. Message: ", exception.Message, ". Stack trace ", exception.StackTrace));
                    }
                }
                selecting = false;
            }
        }

        public void CloseEditor2()
        {
            gridView.CloseEditor();
        }

        #region Support functions for scrolling
        /// <summary>
        /// Figures out the row handle of the object passed in, if it exists
        /// </summary>
        /// <returns>row handle of object, or int.MinValue if not found</returns>
        private int FindRowHandleOfObject(object objectToSelect)
        {
            // Walks every data row in display order and compares by reference, so an equal but
            // distinct object is not found.
            for (int currentPosition = 0; currentPosition < gridView.DataRowCount; currentPosition++)
            {
                int rowHandle = gridView.GetRowHandle(currentPosition);
                if (gridView.IsDataRow(rowHandle))
                {
                    object rowObject = gridView.GetRow(rowHandle);
                    if (rowObject == objectToSelect)
                    {
                        return rowHandle;
                    }
                }
            }
            return int.MinValue;
        }

        /// <summary>
        /// Finds the item in the list view and selects it and moves it into view
        /// </summary>
        /// <param name="objectToSelect">the object to select</param>  
        /// <returns>true if was able to select the item, false otherwise</returns>
        private bool FindAndSelectListableObject(object objectToSelect)
        {
            int rowHandle = FindRowHandleOfObject(objectToSelect);
            if (rowHandle != int.MinValue)
            {
                gridView.MakeRowVisible(rowHandle);
                gridView.FocusedRowHandle = rowHandle;
                // Maps the grid handle back to the index in the bound list; a negative index
                // leaves pendingPosition null, so no position is pinned.
                int dataMemberRowIndex = gridView.GetDataSourceRowIndex(rowHandle);
                pendingPosition = dataMemberRowIndex >= 0 ? dataMemberRowIndex : (int?)null;
                if (BindingContext[dataSource] is CurrencyManager currentManager)
                {
                    // A selection made while the list tells of a removal, before the manager has
                    // heard of it, finds the manager's position past the list's end, where Mono's
                    // manager can't leave it: it is left for the manager to move on the removal.
                    if (currentManager.Position != dataMemberRowIndex && currentManager.Position < currentManager.Count)
                    {
                        currentManager.Position = dataMemberRowIndex;
                    }
                }
                return true;
            }
            return false;
        }

        // Gets the next visible or prev visible row depending on direction
        private int GetNextRow(GridView view, int row, bool direction)
        {
            if (!direction)
            {
                return view.GetNextVisibleRow(row);
            }
            else
            {
                return view.GetPrevVisibleRow(row);
            }
        }

        /// <summary>
        /// Returns the nearest data row after the given object, or before it when the object is the
        /// last visible row, skipping group rows. Example: with six visible rows and the object at
        /// index 5, the search goes 4, 3 and onward until it finds a data row. It returns null when
        /// the object is not found or no data row remains.
        /// </summary>
        public object GetNextDataRow(object currentObject)
        {
            int currRHandle = FindRowHandleOfObject(currentObject);
            if (currRHandle != int.MinValue)
            {
                int currVIndex = gridView.GetVisibleIndex(currRHandle);
                bool direction = (currVIndex == (gridView.RowCount - 1));
                int nextIndex = GetNextRow(gridView, currVIndex, direction);
                while (nextIndex != int.MinValue)
                {
                    int calculated_row_handle = gridView.GetVisibleRowHandle(nextIndex);
                    if (calculated_row_handle != int.MinValue && gridView.IsDataRow(calculated_row_handle))
                    {
                        return gridView.GetRow(calculated_row_handle);
                    }
                    nextIndex = GetNextRow(gridView, nextIndex, direction);
                }
            }
            return null;
        }
        #endregion

        private void GridView_GotFocus(object sender, EventArgs e)
        {
            FireSelectedObject();
        }

        // This fires when on the Grid View. Passes the object in the focused row.
        private void gridView_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            FireSelectedObject();
        }

        /// <summary>
        /// Central notifier for focus, selection, grid focus and deletions. It stays silent while
        /// the update lock is held, and sends null for a focused group row.
        /// </summary>
        private void FireSelectedObject()
        {
            if (updateLock.IsUpdating())
                return;
            if (SelectedObjectChanged != null)
            {
                if (gridView.FocusedRowHandle != int.MinValue)
                {
                    Object objectToFire = null;
                    if (gridView.IsDataRow(gridView.FocusedRowHandle))
                    {
                        objectToFire = gridView.GetRow(gridView.FocusedRowHandle);
                    }
                    SelectedObjectChanged(this, new ObjectEventArgs() { Data = objectToFire });
                }
            }
            if (FocusChanged != null) //This fires on focus changed.
            {
                FocusChanged(this, EventArgs.Empty);
            }
        }

        private void gridView_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            FireSelectedObject();
        }

        /// <summary>
        /// Adds a handler that fires when the focused row changes. Passes the object in the focused row
        /// </summary>
        public void AddFocusedRowHandler(EventHandler<ObjectEventArgs> handler)
        {
            SelectedObjectChanged += handler;
        }

        public void RemoveFocusedRowHandler(EventHandler<ObjectEventArgs> handler)
        {
            SelectedObjectChanged -= handler;
        }

        public void AddFocusedRowHandler(EventHandler handler)
        {
            FocusChanged += handler;
        }

        public void RemoveFocusedRowHandler(EventHandler handler)
        {
            FocusChanged -= handler;
        }

        /// <summary>
        /// False for group rows and for no focus, since neither is a data row.
        /// </summary>
        public bool HasFocusedDataRow()
        {
            return gridView.IsDataRow(gridView.FocusedRowHandle);
        }
        [DefaultValue(false)]
        [Description("If true, will fire MouseDoubleClick event when the user double clicks in the list, if false, double click will change the view type")]
        public bool FireMouseDoubleClick
        {
            get
            {
                return fireMouseDoubleClick;
            }
            set
            {
                fireMouseDoubleClick = value;
            }
        }

        [DefaultValue(typeof(System.Drawing.Size), "32, 32")]
        [Description("The size of the large icons when the icons are provided from each bound item, instead of using an index from the item and a local image list")]
        public System.Drawing.Size LargeIconSize
        {
            get
            {
                return largeIconSize;
            }
            set
            {
                largeIconSize = value;
            }
        }

        /// <summary>
        /// With FireMouseDoubleClick off, double-clicks are not handled here. When it is on, the
        /// editor that the click may have opened is closed after the queued messages, and a
        /// synthetic left-button double click at (0,0) is raised.
        /// </summary>
        private void gridView_DoubleClick(object sender, System.EventArgs e)
        {
            if (FireMouseDoubleClick)
            {
                BeginInvoke(new MethodInvoker(CloseActiveEditor));
                OnMouseDoubleClick(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 2, 0, 0, 0));
            }
        }

        /// <summary>
        /// Opens the editor on the primary column of the focused row; gridView_ShowingEditor still
        /// runs and may veto it.
        /// </summary>
        public void ShowPrimaryEditor()
        {
            if (gridView.FocusedRowHandle != int.MinValue)
            {
                GridColumn editorColumn = gridView.Columns[primaryFieldName];
                if (editorColumn != null)
                {
                    gridView.FocusedColumn = editorColumn;
                    gridView.ShowEditor();
                }
            }
        }

        public bool HasSelectedRows()
        {
            return gridView.SelectedRowsCount > 0;
        }
        /// <summary>
        /// Draws the whole primary cell by hand, in layers: badge at the left edge, then an icon or
        /// thumbnail at 16 pixels in, then the text at currentXOffset. Other columns are left to
        /// the grid.
        /// </summary>
        private void gridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            if (e.Column.FieldName == primaryFieldName)
            {
                GridView view = (GridView)sender;
                Object rowObject = view.GetRow(e.RowHandle); // retrieving the underlying data item for a row

                int imageIndex = -1;
                if (iconIndexDescriptor != null && rowObject != null)
                    imageIndex = (int)iconIndexDescriptor.GetValue(rowObject); // binding image index

                int secondaryImageIndex = -1;
                if (flagIndexDescriptor != null && rowObject != null)
                    secondaryImageIndex = (int)flagIndexDescriptor.GetValue(rowObject); // binding badge index

                // Text normally starts 34 pixels in; an IconImages icon pushes it to 50, and a
                // thumbnail sets it to min(64, width) + 18, so a 40-pixel image gives 58 and a
                // 100-pixel image gives 82.
                int currentXOffset = 34;
                // First background image/record image & then the text.
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                if (secondaryImageIndex != -1 && FlagImages != null)
                {
                    FlagImages.Draw(e.Graphics, new Point(e.Bounds.Left, e.Bounds.Top), secondaryImageIndex);
                }

                if (imageIndex != -1)
                {
                    // When SecondaryIconImages is set, the same index draws a 16-pixel icon
                    // centred vertically and leaves the text offset unchanged, while IconImages
                    // draws a 32-pixel icon.
                    if (SecondaryIconImages != null)
                    {
                        SecondaryIconImages.Draw(e.Graphics, new Point(e.Bounds.Left + 16, e.Bounds.Top + (e.Bounds.Height - 16) / 2), imageIndex);
                    }
                    else if (IconImages != null)
                    {
                        IconImages.Draw(e.Graphics, new Point(e.Bounds.Left + 16, e.Bounds.Top + (e.Bounds.Height - 32) / 2), imageIndex);

                        currentXOffset += 16;
                    }
                }

                if (imageDescriptor != null && rowObject != null)
                {
                    Image image = (Image)imageDescriptor.GetValue(rowObject); // binding image
                    if (image != null)
                    {
                        // Images narrower than 64 pixels are drawn at their own size and centred
                        // vertically; wider ones are scaled into a 64-by-64 box at the top of the
                        // cell.
                        if (image.Width < 64)
                        {
                            e.Graphics.DrawImage(image,
                                new Rectangle(new Point(e.Bounds.Left + 16, e.Bounds.Top + (e.Bounds.Height - image.Height) / 2),
                                    new Size(image.Width, image.Height)));
                        }
                        else
                        {
                            e.Graphics.DrawImage(image,
                                new Rectangle(new Point(e.Bounds.Left + 16, e.Bounds.Top),
                                    new Size(64, 64)));
                        }

                        currentXOffset = Math.Min(64, image.Width) + 16 + 2;
                    }
                }

                // The text width always subtracts 34, whatever offset the images set.
                Rectangle textBounds = new Rectangle(e.Bounds.Left + currentXOffset, e.Bounds.Top,
                    e.Bounds.Width - 34, e.Bounds.Height);
                e.Appearance.DrawString(e.Cache, e.DisplayText, textBounds);

                // Indicates to the editor that the event handled drawing
                e.Handled = true;
            }
        }
        private void gridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
        }

        /// <summary>
        /// Orders groups by the int sort key and breaks ties by the group text, with null text
        /// compared as empty. Without a sort key descriptor the event is not handled and the grid's
        /// own order applies.
        /// </summary>
        private void gridView_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            if (e.Column.FieldName == groupFieldName)
            {
                if (sortKeyDescriptor != null)
                {
                    int sortOrder1 = (int)sortKeyDescriptor.GetValue(e.RowObject1);
                    int sortOrder2 = (int)sortKeyDescriptor.GetValue(e.RowObject2);
                    int primaryResult = sortOrder1.CompareTo(sortOrder2);
                    if (primaryResult != 0)
                    {
                        e.Result = primaryResult;
                        e.Handled = true;
                    }
                    else
                    {
                        string text1 = groupDescriptor.GetValue(e.RowObject1) as string;
                        string text2 = groupDescriptor.GetValue(e.RowObject2) as string;
                        e.Result = Comparer<string>.Default.Compare(text1 ?? System.String.Empty, text2 ?? System.String.Empty);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the grid regroups. It collapses every group whose first data row has a
        /// negative sort key, then applies any group state that ApplyGroupState held back, so saved
        /// state wins over the default collapse.
        /// </summary>
        private void RestoreSelectedItem()
        {
            //Each time the itemlist is re-set, go on idle and see if we need to change the expansion state of any groups
            if (sortKeyDescriptor != null)
            {
                for (int index = 0; index < gridView.RowCount; index++)
                {
                    int visibleRowHandle = gridView.GetVisibleRowHandle(index);
                    if (gridView.IsGroupRow(visibleRowHandle))
                    {
                        // A group row holds no item, so a data row inside it supplies the sort key
                        // for the whole group.
                        int rowHandle = gridView.GetDataRowHandleByGroupRowHandle(visibleRowHandle);
                        if (rowHandle != -1)
                        {
                            var sortKey = (int)sortKeyDescriptor.GetValue(gridView.GetRow(rowHandle));
                            if (sortKey < 0)
                            {
                                gridView.CollapseGroupRow(visibleRowHandle);
                            }
                        }
                    }
                }
            }
            if (pendingGroupState != null)
            {
                RestoreEditingState(pendingGroupState, gridView);
                pendingGroupState = null;
            }
        }

        /// <summary>
        /// Only the primary column can be edited, and an open handler can still cancel it through
        /// FireBeforeActivateListableObject.
        /// </summary>
        private void gridView_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (gridView.FocusedColumn == null || gridView.FocusedColumn.FieldName != PrimaryFieldName)
            {
                e.Cancel = true;
                return;
            }

            if (!FireBeforeActivateListableObject(gridView.GetRow(gridView.FocusedRowHandle)))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Moves the in-place editor right by the same offset the drawing gives the text, so the
        /// editor covers the text and not the images: 34 pixels, 50 with IconImages in Tile mode,
        /// or min(64, width) + 18 for a thumbnail.
        /// </summary>
        void gridView_ShownEditor(object sender, System.EventArgs e)
        {
            int additionalOffset = 34;
            if (IconImages != null && ViewMode == System.Windows.Forms.View.Tile)
            {
                additionalOffset += 16;
            }
            if (imageDescriptor != null)
            {
                Image image = (Image)imageDescriptor.GetValue(gridView.GetRow(gridView.FocusedRowHandle));
                if (image != null)
                {
                    additionalOffset = Math.Min(64, image.Width) + 16 + 2;
                }
            }
            Rectangle editorBounds = gridView.ActiveEditor.Bounds;
            gridView.ActiveEditor.SetBounds(
                editorBounds.Left + additionalOffset, editorBounds.Top,
                editorBounds.Width - additionalOffset, editorBounds.Height);
            gridView.ActiveEditor.Properties.ReadOnly = false;
        }

        /// <summary>
        /// Only edits to the primary column go to subscribers. A rejection marks the value invalid
        /// and shows the handler's Text as the error.
        /// </summary>
        void gridView_ValidatingEditor(
     object sender, DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventArgs e)
        {
            if (gridView.FocusedColumn != null)
            {
                if (gridView.FocusedColumn.FieldName == PrimaryFieldName)
                {
                    Tuple<bool, string> valid =
                       FireValidateItemTextChanged(e.Value.ToString(), gridView.GetRow(gridView.FocusedRowHandle));
                    if (!valid.Item1)
                    {
                        e.Valid = false;
                        e.ErrorText = valid.Item2;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the values of all the groups that are collapsed
        /// </summary>
        public void CaptureGroupState(MaterialList editState)
        {
            //Save state of all groups that are collapsed
            List<MaterialItem> groupExpansionStates = new List<MaterialItem>();
            // Group rows have negative handles counting down from -1; the loop stops at the first
            // handle that is not a valid group row.
            for (int i = -1; gridView.IsGroupRow(i) && gridView.IsValidRowHandle(i); i--)
            {
                if (gridView.GetRowExpanded(i) == false)
                {
                    //Save the group and value of the group
                    MaterialItem groupState = new MaterialItem();
                    groupState.SetName(gridView.GetGroupRowValue(i)?.ToString() ?? String.Empty);
                    // This is always false here, because only collapsed groups reach this line;
                    // RestoreEditingState then collapses the matching groups.
                    groupState.SetEnabled(gridView.GetRowExpanded(i));
                    groupExpansionStates.Add(groupState);
                }
            }
            editState.SetItems(groupExpansionStates.ToArray());
        }

        /// <summary>
        /// Applies a saved group state now, or once a data source is set
        /// </summary>
        public void ApplyGroupState(MaterialList editState)
        {
            // A state with no items is ignored and does not replace a pending one. Without a data
            // source the state waits in pendingGroupState until RestoreSelectedItem runs.
            if (editState.GetItems() == null)
            {
                return;
            }
            pendingGroupState = editState;
            if (dataSource == null)
            {
                return;
            }
            RestoreEditingState(pendingGroupState, gridView);
            pendingGroupState = null;
        }

        /// <summary>
        /// Restores the group expansion state as it was
        /// </summary>
        private static void RestoreEditingState(MaterialList editState, GridView view)
        {
            if (editState.GetItems() == null)
            {
                return;
            }

            // Create a dictionary from the group values to the row handles
            Dictionary<string, int> groupValueHandleDictionary = new Dictionary<string, int>();
            // Keys are the group values as strings, so groups whose values print alike share one
            // entry, and the later handle wins.
            for (int i = -1; view.IsGroupRow(i) && view.IsValidRowHandle(i); i--)
            {
                string groupValue = view.GetGroupRowValue(i)?.ToString() ?? String.Empty;
                groupValueHandleDictionary[groupValue] = i;
            }

            // Now go through and set the expansion of the groups
            view.BeginUpdate();
            foreach (MaterialItem g in editState.GetItems())
            {
                if (groupValueHandleDictionary.TryGetValue(g.GetName(), out int rowHandle))
                {
                    view.SetRowExpanded(rowHandle, g.IsEnabled());
                }
            }
            view.EndUpdate();                       
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void CloseActiveEditor()
        {
            gridView.CloseEditor();
        }

        /// <summary>
        /// Carries the owner and target row into a MethodInvoker, so a deferred selection can run
        /// after the pending messages without a closure.
        /// </summary>
        private sealed class PendingSelection
        {
            public DataBoundListView Owner;

            public object Row;

            public PendingSelection()
            {
            }

            internal void SelectPendingRow()
            {
                Owner.FindAndSelectListableObject(Row);
            }
        }
    }
}
