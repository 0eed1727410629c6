using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraBars.Ribbon.Gallery;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using AgentPopulations;
using App.Resources;
using App.ResourceLogs;
using Image = System.Drawing.Image;
using Timer = System.Windows.Forms.Timer;

namespace App.ResourceLocations;

/// <summary>
/// Shows IBrowsableObject items in a ribbon gallery, grouped by Category, with optional tag filters
/// and an edit/remove menu when editable.
/// </summary>
internal class RibbonGalleryBinder : IObjectHost, IDisposable
{
    public RibbonGalleryBinder(RibbonControl ribbonControl, BaseGallery gallery, IObjectListView view, IHostProvider thumbnail, bool isEditable,
        Tuple<string, BarEditItem>[] editPropertiesList = null)
    {
        _gallery = gallery;
        _gallery.ItemClick += _gallery_ItemClick;
        _gallery.ImageSize = new Size(Gallery32PixelWidth, Gallery32PixelWidth);
        _gallery.HoverImageSize = new Size(Gallery128PixelWidth, Gallery128PixelWidth);
        _gallery.AllowHoverImages = true;
        if (gallery is InRibbonGallery)
            ((InRibbonGallery)gallery).InitDropDownGallery += _gallery_InitDropDownGallery;
        else
            gallery.ShowGroupCaption = true;

        _thumbnail = thumbnail;
        _view = view;

        _removalMenu = new ContextMenuStrip();
        _removalMenu.Items.Add(ImageResources.CM(), ImageResources.SymbolViewSmall, EditObject);
        _removalMenu.Items.Add(ImageResources.bh(), ImageResources.bH(), RemoveObject);

        _ribbonControl = ribbonControl;
        _ribbonControl.ShowCustomizationMenu += _rc_ShowCustomizationMenu;
        _isEditable = isEditable;
        _refreshTimer.Interval = UpdatingMilliseconds;
        _refreshTimer.Tick += refreshTimer_Tick;

        // One TagFilter per (property name, checked combo) pair; a null or empty list leaves
        // _filterpdeList null and filtering off.
        if (editPropertiesList != null && editPropertiesList.Any())
        {
            _filterpdeList = new TagFilter[editPropertiesList.Length];
            for (var i = 0; i < editPropertiesList.Length; i++)
                _filterpdeList[i] = new TagFilter(this, editPropertiesList[i].Item1, editPropertiesList[i].Item2);
        }

        // Registration with the view and queued gallery work happen on the UI idle loop, so
        // AddObject can be called before the gallery is ready.
        Application.Idle += Application_Idle;

        // A drop-down gallery flushes pending items just before it opens, since the idle handler
        // skips it while closed.
        if (gallery is InDropDownGallery dropGal)
            ((PopupMenuBase)dropGal.GalleryDropDown).BeforePopup += _gallery_BeforePopup;
    }

    private readonly Timer _refreshTimer = new();
    private System.DateTime _lastRefreshTime;
    private const int UpdatingMilliseconds = 500;

    private const int SubLabelCharacterWidth = 20;

    private static readonly int Gallery32PixelWidth = 32;
    private static readonly int Gallery128PixelWidth = 128;

    /// <summary>
    /// Keys are the GUID strings stored in GalleryItem.Tag, not the items themselves.
    /// </summary>
    private Dictionary<object, IBrowsableObject> _galleryItemToIDCache = new();
    private List<GalleryItem> _createdGalleryItems = new();

    private GalleryItem _lastGalleryItemRightClicked;
    private List<object> _updateQueue = new();

    private void _gallery_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
    {
        ProcessBatchQueue();
    }

    private void UpdateFilterList()
    {
        // The matching EndUpdate runs through EndGalleryUpdate when the scope ends, even if
        // ApplyFilter throws.
        _gallery.BeginUpdate();
        using (UpdateLock.UpdateScope galleryUpdatingWatcher = new UpdateLock(EndGalleryUpdate).b())
        {
            ApplyFilter();
        }
    }

    /// <summary>
    /// Everything is first made visible, then an item is hidden if any active filter rejects it;
    /// groups left with no visible items are hidden too.
    /// </summary>
    private void ApplyFilter()
    {
        ShowAllGroups();
        if (_filterpdeList == null || _filterpdeList.All(fpde => !fpde.HasFilter)) return;

        foreach (var galleryItem in GetAllGalleryItems())
        {
            IBrowsableObject obj = null;
            _galleryItemToIDCache.TryGetValue(galleryItem.Tag, out obj);
            // Items with no cached object stay visible.
            if (obj != null && _filterpdeList.Any(fpde => !fpde.Matches(obj)))
                galleryItem.Visible = false;
        }

        foreach (var groupAdd in GetAllGalleryGroups())
            groupAdd.Visible =
                groupAdd.Items.OfType<GalleryItem>().Any(galleryItem => galleryItem.Visible);
    }

    private void ShowAllGroups()
    {
        foreach (var groupAdd in GetAllGalleryGroups()) groupAdd.Visible = true;

        foreach (var galleryItem in GetAllGalleryItems()) galleryItem.Visible = true;
    }

    private IEnumerable<GalleryItemGroup> GetAllGalleryGroups()
    {
        return _gallery.Groups.OfType<GalleryItemGroup>();
    }

    private IEnumerable<GalleryItem> GetAllGalleryItems()
    {
        return GetAllGalleryGroups().SelectMany(groupAdd => groupAdd.Items.OfType<GalleryItem>());
    }

    private void _gallery_InitDropDownGallery(object sender, InplaceGalleryEventArgs e)
    {
        e.PopupGallery.ShowGroupCaption = true;
    }

    private void _rc_ShowCustomizationMenu(object sender, RibbonCustomizationMenuEventArgs e)
    {
        if (!_isEditable || e.HitInfo == null || !e.HitInfo.InGalleryItem || e.HitInfo.Gallery != _gallery) return;

        _lastGalleryItemRightClicked = e.HitInfo.GalleryItem;
        // The context menu replaces the ribbon's customization menu only for objects marked
        // editable; otherwise the default menu shows.
        if (!_galleryItemToIDCache[_lastGalleryItemRightClicked.Tag].IsEditable) return;

        e.ShowCustomizationMenu = false;
        _removalMenu.Show(_ribbonControl.PointToScreen(e.HitInfo.HitPoint));
    }

    private void EditObject(object sender, EventArgs e)
    {
        _view.EditObject(_galleryItemToIDCache[_lastGalleryItemRightClicked.Tag]);
    }

    private void RemoveObject(object sender, EventArgs e)
    {
        _view.RemoveObject(_galleryItemToIDCache[_lastGalleryItemRightClicked.Tag]);
    }

    private void _gallery_ItemClick(object sender, GalleryItemClickEventArgs e)
    {
        _view.SelectObject(_galleryItemToIDCache[e.Item.Tag]);
    }

    private void FormatGalleryItem(GalleryItem galleryItem, IBrowsableObject rObject)
    {
        // Caption is cut to the first 20 characters, e.g. a 25-character name shows 20; a null
        // name gives an empty caption.
        galleryItem.Caption = rObject.Name?[..Math.Min(rObject.Name.Length, SubLabelCharacterWidth)] ?? string.Empty;
        galleryItem.HoverImage = rObject.GetThumbnail(_thumbnail, Gallery128PixelWidth, Gallery128PixelWidth);

        // Without a 128-pixel thumbnail, the 32-pixel image is left as it was.
        if (galleryItem.HoverImage == null) return;
        galleryItem.Image = galleryItem.HoverImage.GetThumbnailImage(Gallery32PixelWidth, Gallery32PixelWidth, null,
            IntPtr.Zero);
    }

    /// <summary>
    /// Only records the object and queues the item; formatting, grouping and filter tags are
    /// applied later in ProcessBatchQueue. The returned item is the token passed back to
    /// RemoveObject and RefreshObject.
    /// </summary>
    public object AddObject(IBrowsableObject rObject)
    {
        GalleryItem galleryItem = new();
        galleryItem.Tag = Guid.NewGuid().ToString();
        _galleryItemToIDCache[galleryItem.Tag] = rObject;
        _createdGalleryItems.Add(galleryItem);
        return galleryItem;
    }

    private GalleryItemGroup GetOrCreateGroupForCaption(string caption)
    {
        foreach (GalleryItemGroup groupAdd in _gallery.Groups)
            if (groupAdd.Caption == caption)
                return groupAdd;

        GalleryItemGroup newGroup = new();
        newGroup.Caption = caption;
        _gallery.Groups.Insert(GetIndexForGroup(caption), newGroup);
        return newGroup;
    }

    private int GetIndexForGroup(string caption)
    {
        // The group for GalleryConstants.ckp always goes first; all other groups are added at the
        // end in order of first appearance.
        if (caption == GalleryConstants.ckp) return 0;

        return _gallery.Groups.Count;
    }

    private readonly BaseGallery _gallery;
    private readonly RibbonControl _ribbonControl;
    private readonly IObjectListView _view;

    private readonly IHostProvider _thumbnail;
    private readonly ContextMenuStrip _removalMenu;
    private readonly bool _isEditable;

    private bool _viewRegistered;

    private void Application_Idle(object sender, EventArgs e)
    {
        if (!_viewRegistered)
        {
            _view.SetView(this);
            _viewRegistered = true;
        }

        // Skips only a drop-down gallery whose popup is closed; every other gallery flushes on
        // each idle.
        if (_gallery is not InDropDownGallery { GalleryDropDown: { Opened: false } }) ProcessBatchQueue();

        if (_filterpdeList == null) return;

        foreach (var filter in _filterpdeList) filter.SyncComboItems();
    }

    private void ProcessBatchQueue()
    {
        if (_createdGalleryItems.Count > 0)
        {
            _gallery.BeginUpdate();
            foreach (var galleryItem in _createdGalleryItems) ProcessBatchItem(galleryItem);

            // The filter is reapplied so new items follow the current tag selection.
            ApplyFilter();

            _gallery.EndUpdate();
            _gallery.Invalidate();
            _createdGalleryItems.Clear();
        }
    }

    private void ProcessBatchItem(GalleryItem galleryItem)
    {
        IBrowsableObject rObject = null;

        _galleryItemToIDCache.TryGetValue(galleryItem.Tag, out rObject);

        if (rObject == null) return;
        FormatGalleryItem(galleryItem, rObject);
        GetOrCreateGroupForCaption(rObject.Category).Items.Add(galleryItem);
        _gallery.Invalidate();

        if (_filterpdeList == null) return;

        foreach (var filter in _filterpdeList) filter.AddTags(rObject);
    }

    public void RemoveObject(object token)
    {
        var galleryItem = (GalleryItem)token;
        var groupRemove = galleryItem.GalleryGroup;
        if (groupRemove?.Items != null)
            groupRemove.Items.Remove(galleryItem);

        // Empty category groups are removed, so GetOrCreateGroupForCaption will recreate and
        // re-position them later.
        if (groupRemove != null && groupRemove.Items.Count == 0)
            _gallery.Groups.Remove(groupRemove);


        _updateQueue.Remove(token);
        IBrowsableObject rObject = null;

        _galleryItemToIDCache.TryGetValue(galleryItem.Tag, out rObject);

        // Tag counts have to drop before the cache entry is removed, because RemoveTags needs the
        // object.
        if (rObject != null && _filterpdeList != null)
            foreach (var filter in _filterpdeList)
                filter.RemoveTags(rObject);

        _galleryItemToIDCache.Remove(galleryItem.Tag);
    }

    private void refreshTimer_Tick(object sender, EventArgs e)
    {
        // Debounce: the queue is flushed only after 500 ms with no further RefreshObject calls,
        // since each call moves _lastRefreshTime forward.
        if ((System.DateTime.Now - _lastRefreshTime).TotalMilliseconds >= UpdatingMilliseconds)
        {
            _refreshTimer.Enabled = false;
            updateQueuedObjects();
        }
    }

    private void updateQueuedObjects()
    {
        foreach (var token in _updateQueue) RefreshObjectInternal(token);

        _updateQueue.Clear();
    }

    private void RefreshObjectInternal(object token)
    {
        var galleryItem = (GalleryItem)token;
        var rObject = _galleryItemToIDCache[galleryItem.Tag];
        FormatGalleryItem(galleryItem, rObject);
    }

    /// <summary>
    /// Repeated refreshes of one token are merged into a single reformat.
    /// </summary>
    public void RefreshObject(object token)
    {
        if (!_updateQueue.Contains(token)) _updateQueue.Add(token);

        _lastRefreshTime = System.DateTime.Now;
        if (!_refreshTimer.Enabled) _refreshTimer.Enabled = true;
    }

    public void Dispose()
    {
        _refreshTimer.Dispose();
        _removalMenu.Dispose();
        Application.Idle -= Application_Idle;
    }

    private void EndGalleryUpdate()
    {
        _gallery.EndUpdate();
        _gallery.Invalidate();
    }


    #region Filter

    private readonly TagFilter[] _filterpdeList;

    /// <summary>
    /// Keeps reference counts of the tag values present in the gallery and syncs them into a
    /// checked combo; _addList and _removeList hold changes not yet pushed to the combo.
    /// </summary>
    private class TagFilter
    {
        public TagFilter(RibbonGalleryBinder gallery, string pdeName, BarEditItem barItem)
        {
            _parentGallery = gallery;
            _propertyDefinitionEntryName = pdeName;
            _barItem = barItem;
            _commonEdit = barItem.Edit as RepositoryItemCheckedComboBoxEdit;
            _commonEdit.IncrementalSearch = true;
            // Checked items are joined with spaces, so Matches splits on ' '; a tag that contains
            // a space cannot be matched.
            _commonEdit.SeparatorChar = ' ';
            _commonEdit.EditValueChanged += _commonEdit_EditValueChanged;
        }

        private string _categories;
        private readonly RibbonGalleryBinder _parentGallery;
        private readonly string _propertyDefinitionEntryName;
        private readonly BarEditItem _barItem;
        private readonly RepositoryItemCheckedComboBoxEdit _commonEdit;

        private readonly List<string> _removeList = new();
        private readonly List<string> _addList = new();
        private readonly Dictionary<string, Tuple<int, string>> _commonTagList = new();

        private void _commonEdit_EditValueChanged(object sender, EventArgs e)
        {
            string filterStr = null;
            var chosenCategories = _commonEdit.GetCheckedItems().ToString();
            if (!string.IsNullOrWhiteSpace(chosenCategories)) filterStr = chosenCategories;
            _categories = filterStr;

            _parentGallery.UpdateFilterList();
        }

        /// <returns> true if categories is not null or whitespace </returns>
        public bool HasFilter
        {
            get { return _categories != null && !string.IsNullOrWhiteSpace(_categories); }
        }

        /// <summary>
        /// An object passes if it has at least one of the checked tags (OR); objects without the
        /// named tag entry fail once a filter is set.
        /// </summary>
        public bool Matches(IBrowsableObject rObject)
        {
            if (!HasFilter) return true;
            var splitCategories = _categories.Split(' ');
            var objTags = objectTags(rObject);
            return splitCategories.Select(cat => cat.Trim()).Where(cat => !string.IsNullOrWhiteSpace(cat))
                .Any(cat => objTags != null && objTags.Contains(cat));
        }

        private string[] objectTags(IBrowsableObject rObject)
        {
            var tags = rObject.Tags;
            // Uses only the first tag entry whose name matches this filter's property name.
            return tags?.FirstOrDefault(t => HasMatchingPropertyEntry(t)).arguments;
        }

        public void AddTags(IBrowsableObject rObject)
        {
            var catArray = objectTags(rObject);
            if (catArray == null) return;
            foreach (var currentCat in catArray)
            {
                if (string.IsNullOrWhiteSpace(currentCat)) continue;
                var commonTag = new Tuple<int, string>(0, null);
                if (_commonTagList.TryGetValue(currentCat, out commonTag))
                {
                    _commonTagList[currentCat] = new Tuple<int, string>(commonTag.Item1 + 1, commonTag.Item2);
                }
                else
                {
                    _commonTagList[currentCat] = new Tuple<int, string>(1, currentCat);
                    // A tag that went away and came back before a sync cancels out instead of
                    // being removed and added again.
                    if (!_removeList.Remove(currentCat)) _addList.Add(currentCat);
                }
            }
        }

        public void RemoveTags(IBrowsableObject rObject)
        {
            var catArray = objectTags(rObject);
            if (catArray == null) return;
            foreach (var currentCat in catArray)
            {
                if (string.IsNullOrWhiteSpace(currentCat)) continue;
                var commonTag = new Tuple<int, string>(0, null);
                if (_commonTagList.TryGetValue(currentCat, out commonTag))
                {
                    if (commonTag.Item1 == 1)
                    {
                        _commonTagList.Remove(currentCat);
                        // Counts reach zero here and the entry is deleted, so a count never stays
                        // at zero.
                        if (!_addList.Remove(currentCat)) _removeList.Add(currentCat);
                    }
                    else
                    {
                        _commonTagList[currentCat] = new Tuple<int, string>(commonTag.Item1 - 1, commonTag.Item2);
                    }
                }
            }
        }

        private bool PopupEditorIsOpenOnIProperty
        {
            get
            {
                if (_parentGallery._ribbonControl.Manager.ActiveEditor is PopupBaseEdit popedit && popedit.IsPopupOpen)
                    foreach (BarItemLink link in _barItem.Links)
                        if (link == _parentGallery._ribbonControl.Manager.ActiveEditItemLink)
                            return true;

                return false;
            }
        }

        public void SyncComboItems()
        {
            if (_addList.Count <= 0 && _removeList.Count <= 0) return;
            // Combo items are not changed while this filter's popup is open; the pending lists
            // wait for a later idle.
            if (PopupEditorIsOpenOnIProperty) return;
            foreach (var link in _barItem.Links)
            {
                var editlink = link as BarEditItemLink;
                editlink?.CloseEditor();
            }

            using (global::App.OwnerGantt.NestingCounter.BeginScope(BeginUpdate, EndUpdate))
            {
                if (_removeList.Count > 0)
                {
                    foreach (var removed in _removeList)
                        _commonEdit.Items.Remove(removed);
                    _removeList.Clear();
                }

                // Returning inside the using still runs EndUpdate.
                if (_addList.Count <= 0) return;

                // Merges sorted additions into the combo in one pass, on the assumption that the
                // existing items are already in ordinal order; string.Compare here is
                // culture-sensitive.
                _addList.Sort();
                var itemsIndex = 0;
                foreach (var added in _addList)
                {
                    while (itemsIndex < _commonEdit.Items.Count &&
                           string.Compare(_commonEdit.Items[itemsIndex].ToString(), added) <= 0)
                        itemsIndex++;
                    _commonEdit.Items.Insert(itemsIndex, new CheckedListBoxItem(added, false));
                    itemsIndex++;
                }

                _addList.Clear();
            }
        }

        private bool HasMatchingPropertyEntry(NamedArguments pde)
        {
            return pde.name == _propertyDefinitionEntryName;
        }

        private void BeginUpdate()
        {
            _commonEdit.BeginUpdate();
        }

        private void EndUpdate()
        {
            _commonEdit.EndUpdate();
        }
    }

    #endregion
}
