/*
 * Lists a ListViewBase model's items in a grouped, data-bound list view with icons, state flags
 * and a context menu of rename and delete commands. Assigning CurrentItems wires the model's
 * refresh and select events, points the list at the model's items and field names, and gives the
 * command binder the model's dispatcher. Label edits are checked and applied through the model,
 * the Delete key runs KeyCommand through the model's controller, and a focused item is handed back
 * to the model as its selection.
 */
#pragma warning disable CA2213

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using App.Editors;
using App.ListViews;
using DevExpress.XtraBars;
using App.Commands;
using Dorvetec.Subdermal;
using Dorvetec;
using App.Resources;
using MaterialList = App.Commands.ListViewState;

namespace App.Dashboards;

internal class InterfaceView : DevExpress.XtraEditors.XtraUserControl, IItemSelector<IItemDescriptor>
{
    private ListViewBase<IItemDescriptor>? _myTreeViewModel;
    private DorvetecCommand _command;
    private System.ComponentModel.IContainer? _components;
    private DataBoundListView? _listView;
    private ImageList smallImageList = null!;
    private BindingSource _listViewItemModelBindingSource = null!;
    private ImageList stateImageList = null!;
    private CommandBinder commandBinder = null!;
    private ToolStripMenuItem deletePropertyToolStripMenuItem = null!;
    private ContextMenuStrip contextMenuStrip1 = null!;
    private ImageList largeImageList = null!;
    private ToolStripMenuItem deleteEventToolStripMenuItem = null!;
    private ToolStripMenuItem deleteStateToolStripMenuItem = null!;
    private ToolStripMenuItem renamePropertyToolStripMenuItem = null!;
    private ToolStripMenuItem renameStateToolStripMenuItem = null!;
    private ToolStripMenuItem renameEventToolStripMenuItem = null!;
    private ToolStripMenuItem renameFunctionMenuItem = null!;
    private ToolStripMenuItem deleteFunctionToolstripMenuItem = null!;
    private ToolStripMenuItem renameInputParameterMenuItem = null!;
    private ToolStripMenuItem deleteInputParameterMenuItem = null!;
    private ToolStripMenuItem renameToolStripMenuItem = null!;
    private ToolStripMenuItem deleteToolStripMenuItem = null!;

    public InterfaceView()
    {
        InitializeComponent();
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
    public ListViewBase<IItemDescriptor>? CurrentItems
    {
        get => _myTreeViewModel;
        set
        {
            // Detaching from the previous model first stops its events from driving this view; a
            // null value only detaches and leaves the list bound to its previous data.
            if (_myTreeViewModel != null)
            {
                _myTreeViewModel.RefreshTreeViewRequired -= OnRefreshTreeViewEvent;
                _myTreeViewModel.SelectTreeNodeRequired -= OnSelectTreeNodeEvent;
            }
            _myTreeViewModel = value;
            if (_myTreeViewModel != null)
            {
                _myTreeViewModel.RefreshTreeViewRequired += OnRefreshTreeViewEvent;
                _myTreeViewModel.SelectTreeNodeRequired += OnSelectTreeNodeEvent;
                // These are the item properties the list reads for text, group, sort order, icon
                // index and state-flag index; they stay null until a model is assigned.
                _listView!.DataSource = _myTreeViewModel.ListViewItems;
                _listView.PrimaryFieldName = "Name";
                _listView.GroupFieldName = "Group";
                _listView.SortKeyFieldName = "GroupImportance";
                _listView.IconIndexFieldName = "IconIndex";
                _listView.FlagIndexFieldName = "StateIconIndex";
                _listView.ExtraColumnFields = _myTreeViewModel.AdditionalFieldNames;
                commandBinder.CommandContext = _myTreeViewModel.GetController().GetCommandDispatcher();
            }
        }
    }

    /// <summary>
    /// Both handlers work on the ListViewState the model passes: this one records the list's group
    /// state into it, the next restores the list from it.
    /// </summary>
    private void OnRefreshTreeViewEvent(MaterialList arg)
    {
        _listView!.CaptureGroupState(arg);
    }
    private void OnSelectTreeNodeEvent(MaterialList arg)
    {
        _listView!.ApplyGroupState(arg);
    }

    public void SelectItem(IItemDescriptor item)
    {
        _listView!.SelectObject(item);
    }
    
    public IItemDescriptor? NextItemAfter(IItemDescriptor item) => _listView!.GetNextDataRow(item) as IItemDescriptor;

    public void BeginRenameItemInPlace() => _listView!.ShowPrimaryEditor();

    private void OnItemAction(object? sender, ObjectEventArgs e)
    {
        var item = e.Data as IItemDescriptor;
        _myTreeViewModel!.SelectItem(item);
    }

    private void OnBeforeLabelEdit(object? sender, ValueEventArgs e)
    {
        // Editing the name is locked whenever the model reports the item cannot be renamed.
        e.IsReadOnly = !_myTreeViewModel!.CanRenameItem(e.Value as IItemDescriptor);
    }
    
    private void OnAfterLabelEdit(object? sender, ValueEventArgs e)
    {
        // An edit with no new title or no item is ignored; a rejected rename puts the model's
        // message into the event text and marks it read-only.
        if (e.Title == null) return;
        if (e.Value == null) return;
        var item = e.Value as IItemDescriptor;
        string? message = null;
        if (!_myTreeViewModel!.RenameItem(item!, e.Title, ref message))
        {
            e.Text = message;
            e.IsReadOnly = true;
        }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public DorvetecCommand KeyCommand { get => _command; set => _command = value; }
    private void HandleKeyDown(object? sender, KeyEventArgs e)
    {
        // Delete runs whatever KeyCommand holds through the model's controller, so CurrentItems
        // must be set before the list receives keys.
        if (e.KeyCode == Keys.Delete)
        {
            _myTreeViewModel!.GetController().RunCommand(_command);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && _components != null)
        {
            _components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Field names start null here; the image-list positions set below are what the items'
    /// IconIndex and StateIconIndex values select, and each menu item is tied to its command
    /// through commandBinder, whose dispatcher context CurrentItems supplies.
    /// </summary>
    private void InitializeComponent()
    {
        _components = new System.ComponentModel.Container();
        var resources = new ComponentResourceManager(typeof(InterfaceView));
        smallImageList = new ImageList(_components);
        stateImageList = new ImageList(_components);
        _listViewItemModelBindingSource = new BindingSource(_components);
        contextMenuStrip1 = new ContextMenuStrip(_components);
        renamePropertyToolStripMenuItem = new ToolStripMenuItem();
        deletePropertyToolStripMenuItem = new ToolStripMenuItem();
        renameStateToolStripMenuItem = new ToolStripMenuItem();
        deleteStateToolStripMenuItem = new ToolStripMenuItem();
        renameEventToolStripMenuItem = new ToolStripMenuItem();
        deleteEventToolStripMenuItem = new ToolStripMenuItem();
        renameFunctionMenuItem = new ToolStripMenuItem();
        deleteFunctionToolstripMenuItem = new ToolStripMenuItem();
        renameInputParameterMenuItem = new ToolStripMenuItem();
        deleteInputParameterMenuItem = new ToolStripMenuItem();
        renameToolStripMenuItem = new ToolStripMenuItem();
        deleteToolStripMenuItem = new ToolStripMenuItem();
        largeImageList = new ImageList(_components);
        _listView = new DataBoundListView();
        commandBinder = new CommandBinder(_components);
        ((ISupportInitialize)_listViewItemModelBindingSource).BeginInit();
        contextMenuStrip1.SuspendLayout();
        ((ISupportInitialize)_listView).BeginInit();
        SuspendLayout();
        //
        // smallImageList
        //
        smallImageList.ColorDepth = ColorDepth.Depth32Bit;
        smallImageList.ImageStream = (ImageListStreamer)resources.GetObject("smallImageList.ImageStream");
        smallImageList.TransparentColor = Color.Transparent;
        smallImageList.Images.SetKeyName(0, "DiscreteStateSmall.png");
        smallImageList.Images.SetKeyName(1, "LevelStateSmall.png");
        smallImageList.Images.SetKeyName(2, "ContinuousStateSmall.png");
        smallImageList.Images.SetKeyName(3, "DirectedStateSmall.png");
        smallImageList.Images.SetKeyName(4, "SizeStateSmall.png");
        smallImageList.Images.SetKeyName(5, "QueueStateSmall.png");
        smallImageList.Images.SetKeyName(6, "PropertySmall.png");
        smallImageList.Images.SetKeyName(7, "RepeatingPropertySmall.png");
        smallImageList.Images.SetKeyName(8, "EventSmall.png");
        smallImageList.Images.SetKeyName(9, "ListStateSmall.png");
        smallImageList.Images.SetKeyName(10, "DateTimeStateSmall.png");
        smallImageList.Images.SetKeyName(11, "StringStateSmall.png");
        smallImageList.Images.SetKeyName(12, "IntegerStateSmall.png");
        smallImageList.Images.SetKeyName(13, "BooleanStateSmall.png");
        smallImageList.Images.SetKeyName(14, "ElementReferenceStateSmall.png");
        smallImageList.Images.SetKeyName(15, "ObjectReferenceStateSmall.png");
        smallImageList.Images.SetKeyName(16, "ExpressionFunctionsViewSmall.png");
        smallImageList.Images.SetKeyName(17, "InputParameterSmall.png");
        smallImageList.Images.SetKeyName(18, "InputParameterDistributionSmall.png");
        smallImageList.Images.SetKeyName(19, "InputParameterTableColumnSmall.png");
        smallImageList.Images.SetKeyName(20, "ListReferenceStateSmall.png");
        smallImageList.Images.SetKeyName(21, "ScheduleSmall.png");
        smallImageList.Images.SetKeyName(22, "StockQuantReferenceStateSmall.png");
        smallImageList.Images.SetKeyName(23, "StockReservationReferenceStateSmall.png");
        //
        // stateImageList
        //
        stateImageList.ColorDepth = ColorDepth.Depth32Bit;
        stateImageList.ImageStream = (ImageListStreamer)resources.GetObject("stateImageList.ImageStream");
        stateImageList.TransparentColor = Color.Transparent;
        stateImageList.Images.SetKeyName(0, "EmptyStateImage.png");
        stateImageList.Images.SetKeyName(1, "InheritedStateImage.png");
        //
        // _listViewItemModelBindingSource
        //
        _listViewItemModelBindingSource.DataSource = typeof(IItemDescriptor);
        //
        // contextMenuStrip1
        //
        contextMenuStrip1.Items.AddRange(new ToolStripItem[]
        {
            renamePropertyToolStripMenuItem, deletePropertyToolStripMenuItem,
            renameStateToolStripMenuItem, deleteStateToolStripMenuItem,
            renameEventToolStripMenuItem, deleteEventToolStripMenuItem,
            renameFunctionMenuItem, deleteFunctionToolstripMenuItem,
            renameInputParameterMenuItem, deleteInputParameterMenuItem,
            renameToolStripMenuItem, deleteToolStripMenuItem
        });
        contextMenuStrip1.Name = "contextMenuStrip1";
        resources.ApplyResources(contextMenuStrip1, "contextMenuStrip1");
        //
        // renamePropertyToolStripMenuItem
        //
        renamePropertyToolStripMenuItem.Image = ImageResources.RenameModel;
        renamePropertyToolStripMenuItem.Name = "renamePropertyToolStripMenuItem";
        commandBinder.SetCommand(renamePropertyToolStripMenuItem, DorvetecCommand.RenameProperty);
        resources.ApplyResources(renamePropertyToolStripMenuItem, "renamePropertyToolStripMenuItem");
        //
        // deletePropertyToolStripMenuItem
        //
        deletePropertyToolStripMenuItem.Image = ImageResources.Remove;
        deletePropertyToolStripMenuItem.Name = "deletePropertyToolStripMenuItem";
        commandBinder.SetCommand(deletePropertyToolStripMenuItem, DorvetecCommand.DeleteProperty);
        resources.ApplyResources(deletePropertyToolStripMenuItem, "deletePropertyToolStripMenuItem");
        //
        // renameStateToolStripMenuItem
        //
        renameStateToolStripMenuItem.Image = ImageResources.RenameModel;
        renameStateToolStripMenuItem.Name = "renameStateToolStripMenuItem";
        commandBinder.SetCommand(renameStateToolStripMenuItem, DorvetecCommand.RenameState);
        resources.ApplyResources(renameStateToolStripMenuItem, "renameStateToolStripMenuItem");
        //
        // deleteStateToolStripMenuItem
        //
        deleteStateToolStripMenuItem.Image = ImageResources.Remove;
        deleteStateToolStripMenuItem.Name = "deleteStateToolStripMenuItem";
        commandBinder.SetCommand(deleteStateToolStripMenuItem, DorvetecCommand.DeleteState);
        resources.ApplyResources(deleteStateToolStripMenuItem, "deleteStateToolStripMenuItem");
        //
        // renameEventToolStripMenuItem
        //
        renameEventToolStripMenuItem.Image = ImageResources.RenameModel;
        renameEventToolStripMenuItem.Name = "renameEventToolStripMenuItem";
        commandBinder.SetCommand(renameEventToolStripMenuItem, DorvetecCommand.RenameEvent);
        resources.ApplyResources(renameEventToolStripMenuItem, "renameEventToolStripMenuItem");
        //
        // deleteEventToolStripMenuItem
        //
        deleteEventToolStripMenuItem.Image = ImageResources.Remove;
        deleteEventToolStripMenuItem.Name = "deleteEventToolStripMenuItem";
        commandBinder.SetCommand(deleteEventToolStripMenuItem, DorvetecCommand.DeleteEvent);
        resources.ApplyResources(deleteEventToolStripMenuItem, "deleteEventToolStripMenuItem");
        //
        // renameFunctionMenuItem
        //
        renameFunctionMenuItem.Image = ImageResources.RenameModel;
        renameFunctionMenuItem.Name = "renameFunctionMenuItem";
        commandBinder.SetCommand(renameFunctionMenuItem, DorvetecCommand.RenameExpressionFunction);
        resources.ApplyResources(renameFunctionMenuItem, "renameFunctionMenuItem");
        //
        // deleteFunctionToolstripMenuItem
        //
        deleteFunctionToolstripMenuItem.Image = ImageResources.Remove;
        deleteFunctionToolstripMenuItem.Name = "deleteFunctionToolstripMenuItem";
        commandBinder.SetCommand(deleteFunctionToolstripMenuItem, DorvetecCommand.DeleteExpressionFunction);
        resources.ApplyResources(deleteFunctionToolstripMenuItem, "deleteFunctionToolstripMenuItem");
        //
        // renameInputParameterMenuItem
        //
        renameInputParameterMenuItem.Image = ImageResources.RenameModel;
        renameInputParameterMenuItem.Name = "renameInputParameterMenuItem";
        commandBinder.SetCommand(renameInputParameterMenuItem, DorvetecCommand.RenameInputParameter);
        resources.ApplyResources(renameInputParameterMenuItem, "renameInputParameterMenuItem");
        //
        // deleteInputParameterMenuItem
        //
        deleteInputParameterMenuItem.Image = ImageResources.Remove;
        deleteInputParameterMenuItem.Name = "deleteInputParameterMenuItem";
        commandBinder.SetCommand(deleteInputParameterMenuItem, DorvetecCommand.DeleteInputParameter);
        resources.ApplyResources(deleteInputParameterMenuItem, "deleteInputParameterMenuItem");
        //
        // renameToolStripMenuItem
        //
        renameToolStripMenuItem.Image = ImageResources.RenameModel;
        renameToolStripMenuItem.Name = "renameToolStripMenuItem";
        commandBinder.SetCommand(renameToolStripMenuItem, DorvetecCommand.RenameTableWorkSchedule);
        resources.ApplyResources(renameToolStripMenuItem, "renameToolStripMenuItem");
        //
        // deleteToolStripMenuItem
        //
        deleteToolStripMenuItem.Image = ImageResources.Remove;
        deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
        commandBinder.SetCommand(deleteToolStripMenuItem, DorvetecCommand.RemoveTableWorkSchedule);
        resources.ApplyResources(deleteToolStripMenuItem, "deleteToolStripMenuItem");
        //
        // largeImageList
        //
        largeImageList.ColorDepth = ColorDepth.Depth32Bit;
        largeImageList.ImageStream = (ImageListStreamer)resources.GetObject("largeImageList.ImageStream");
        largeImageList.TransparentColor = Color.Transparent;
        largeImageList.Images.SetKeyName(0, "DiscreteStateLarge.png");
        largeImageList.Images.SetKeyName(1, "LevelStateLarge.png");
        largeImageList.Images.SetKeyName(2, "ContinuousStateLarge.png");
        largeImageList.Images.SetKeyName(3, "DirectedStateLarge.png");
        largeImageList.Images.SetKeyName(4, "SizeStateLarge.png");
        largeImageList.Images.SetKeyName(5, "QueueStateLarge.png");
        largeImageList.Images.SetKeyName(6, "PropertyLarge.png");
        largeImageList.Images.SetKeyName(7, "RepeatingPropertyLarge.png");
        largeImageList.Images.SetKeyName(8, "EventLarge.png");
        largeImageList.Images.SetKeyName(9, "ListStateLarge.png");
        largeImageList.Images.SetKeyName(10, "DateTimeStateLarge.png");
        largeImageList.Images.SetKeyName(11, "StringStateLarge.png");
        largeImageList.Images.SetKeyName(12, "IntegerStateLarge.png");
        largeImageList.Images.SetKeyName(13, "BooleanStateLarge.png");
        largeImageList.Images.SetKeyName(14, "ElementReferenceStateLarge.png");
        largeImageList.Images.SetKeyName(15, "ObjectReferenceStateLarge.png");
        largeImageList.Images.SetKeyName(16, "ExpressionFunctionsViewLarge.png");
        largeImageList.Images.SetKeyName(17, "InputParameterLarge.png");
        largeImageList.Images.SetKeyName(18, "InputParameterDistributionLarge.png");
        largeImageList.Images.SetKeyName(19, "InputParameterTableColumnLarge.png");
        largeImageList.Images.SetKeyName(20, "ListReferenceStateLarge.png");
        largeImageList.Images.SetKeyName(21, "ScheduleLarge.png");
        //
        // _listView
        //
        _listView.ContextMenuStrip = contextMenuStrip1;
        _listView.DataMember = null;
        _listView.DataSource = _listViewItemModelBindingSource;
        resources.ApplyResources(_listView, "_listView");
        _listView.GroupFieldName = null;
        _listView.SortKeyFieldName = null;
        _listView.IconIndexFieldName = null;
        _listView.ImageFieldName = null;
        _listView.IconImages = largeImageList;
        _listView.Name = "_listView";
        _listView.PrimaryFieldName = null;
        _listView.SecondaryIconImages = smallImageList;
        _listView.FlagIndexFieldName = null;
        _listView.FlagImages = stateImageList;
        _listView.NotificationText = "";
        _listView.AddFocusedRowHandler(new EventHandler<ValueEventArgs>(OnBeforeLabelEdit));
        _listView.AddValueValidatingHandler(new EventHandler<ValueEventArgs>(OnAfterLabelEdit));
        _listView.AddFocusedRowHandler(new EventHandler<ObjectEventArgs>(OnItemAction));
        _listView.KeyDown += HandleKeyDown;
        //
        // InterfaceView
        //
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(_listView);
        Name = "InterfaceView";
        ((ISupportInitialize)_listViewItemModelBindingSource).EndInit();
        contextMenuStrip1.ResumeLayout(false);
        ((ISupportInitialize)_listView).EndInit();
        ResumeLayout(false);
    }
}
