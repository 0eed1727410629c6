/*
 * A form for editing a repeating group: a virtual list view on the left shows the rows and a
 * property grid on the right shows the properties. Every row operation and button state goes
 * through the IRowEditor front end, which also supplies each row's text and whether it is the
 * current row. Edit shows the form modally when no callback is given, or modelessly with the
 * callback run after it closes. While the form is shown, idle events refresh the buttons and fit
 * the list column whenever a resize or a cell edit-mode change has set the flag. A static set of
 * open editors lets a new one step its start point away from existing ones, and on closing the
 * form hands its position, size and splitter position to the close callback.
 */
using AutoCompleteUi;
using App.Editors;
using App.ResourceLocations;
using App.ResourceLogs;
using App.Views;
using Commands;
using DevExpress.XtraEditors;
using Dorvetec.Subdermal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Timeline;
using App.Resources;
using Color = System.Drawing.Color;

namespace App.Grid.TimeEditors;

internal class RepeatingPropertyEditor : XtraForm, IEditorHost
{
    /// <summary>
    /// Shared by all instances and used only by OnLoad to offset a new editor from ones already
    /// open; entries are added when the form is shown and removed when it closes.
    /// </summary>
    private static readonly HashSet<RepeatingPropertyEditor> OpenEditors = new HashSet<RepeatingPropertyEditor>();
    private readonly Control _parentControl;
    private readonly ProjectController _projectController;
    private readonly IRowEditor _frontEnd;
    private readonly Size _size;
    private readonly Point _location;
    private readonly int _splitterPosition;
    /// <summary>
    /// Receives the desktop location, client size and splitter position when the form starts
    /// closing.
    /// </summary>
    private readonly Action<Point, Size, int> _onCloseDialog;
    /// <summary>
    /// Set by list resizes and grid edit-mode changes, then consumed on the next UpdateUI so the
    /// column fitting runs once per request.
    /// </summary>
    private bool _fitColumns;
    private const double MAX_LOCATION_DISTANCE = 10.0;
    /// <summary>
    /// Null in modal use; set only by a modeless Edit, and CloseButton_Click relies on that
    /// difference.
    /// </summary>
    private Action _onEditingEnded;
    private EventHandler _idleEvent;
    /// <summary>
    /// Used as the 16 by 16 pixel step that OnLoad adds to the start point.
    /// </summary>
    private static readonly Size LargeImageSize = new Size(16, 16);
    private bool _isReadOnly;
    private readonly UpdateLock _updateLock = new UpdateLock(null);
    private IContainer components;
    private ListView propertyGroupsListView;
    private Panel UpDownPanel;
    private SimpleButton MoveDownButton;
    private SimpleButton MoveUpButton;
    private Panel CreateDeletePanel;
    private TableLayoutPanel tableLayoutPanel2;
    private SimpleButton DeleteButton;
    private SimpleButton CreateButton;
    private LabelControl itemsLabel;
    private TableLayoutPanel tableLayoutPanelLeft;
    private LabelControl propertiesLabel;
    private GridHost dorvetecDevExpressPropertyGrid1;
    private ThemeManager themeManager1;
    private CommandBinder commandBinder1;
    private SimpleButton CloseButton;
    private SplitContainerControl splitContainerControl1;
    private TableLayoutPanel tableLayoutPanelRight;

    public RepeatingPropertyEditor(Control parentControl, ProjectController projectController, IRowEditor frontEnd, Point initialLocation, Size initialSize, int splitterPosition, Action<Point, Size, int> onCloseDialog)
    {
        InitializeComponent();
        _parentControl = parentControl;
        _projectController = projectController;
        _frontEnd = frontEnd;
        _size = initialSize;
        _location = initialLocation;
        _splitterPosition = splitterPosition;
        _onCloseDialog = onCloseDialog;
        // Both helper components take their services from the project controller, so they share
        // that controller's run presenter and command dispatcher.
        themeManager1.RunPresenter = _projectController.GetRunPresenter();
        commandBinder1.CommandDispatcher = _projectController.GetCommandDispatcher();
        // DoubleBuffered is protected on Control, so it is set through reflection to cut flicker
        // while virtual items are redrawn.
        propertyGroupsListView.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(propertyGroupsListView, true, null);
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // While a grid cell is being edited, Ctrl+Z and Ctrl+Y go to the base handler so the cell
        // editor can handle them, not the project-wide undo and redo.
        if (!IsInPropertyGroupEditMode())
        {
            if (keyData == (Keys.Control | Keys.Z))
            {
                _projectController.RunCommand(DorvetecCommand.Undo);
                return true;
            }

            if (keyData == (Keys.Control | Keys.Y))
            {
                _projectController.RunCommand(DorvetecCommand.Redo);
                return true;
            }
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }

    private bool IsInPropertyGroupEditMode()
    {
        return dorvetecDevExpressPropertyGrid1?.GetGridView()?.IsEditing ?? false;
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        Width += 1;

        // Replaces the designer's header width of 111.
        dorvetecDevExpressPropertyGrid1.RowHeaderWidth = 80;
        var checkPoint = _location;
        // Example: if an open editor sits at 100,100 and the requested point is also 100,100, the
        // distance is under 10, so the point steps to 116,116 and is checked again; the loop also
        // stops once IsInRangeInclusive fails for the stored size.
        if (OpenEditors.Count > 0)
        {
            while (OpenEditors.Any(f => f.DesktopLocation.Distance(checkPoint) < MAX_LOCATION_DISTANCE) && checkPoint.IsInRangeInclusive(_size))
            {
                checkPoint += LargeImageSize;
            }
        }

        // When the final point fails the check, the designer's start position and size are kept.
        if (checkPoint.IsInRangeInclusive(_size))
        {
            // try to place this at the current desktop location.
            StartPosition = FormStartPosition.Manual;
            DesktopLocation = checkPoint;
            ClientSize = _size;
        }

        // A saved splitter position is restored only if it is positive and narrower than the split
        // container; holding Shift keeps the designer value of 255.
        if (_splitterPosition > 0 && _splitterPosition < splitContainerControl1.Width && !ModifierKeys.HasFlag(Keys.Shift))
        {
            splitContainerControl1.SplitterPosition = _splitterPosition;
        }
    }

    private void UpdateUI()
    {
        // Each button needs both the front end's permission and a writable editor.
        CreateButton.Enabled = _frontEnd.CanCreateRow() && !_isReadOnly;
        DeleteButton.Enabled = _frontEnd.CanDeleteCurrentRow() && !_isReadOnly;
        MoveUpButton.Enabled = _frontEnd.CanRaiseCurrentRow() && !_isReadOnly;
        MoveDownButton.Enabled = _frontEnd.CanLowerCurrentRow() && !_isReadOnly;
        if (_fitColumns)
        {
            FitColumns();
        }
    }

    protected override void OnShown(EventArgs e)
    {
        // The delegate is kept in a field so the same instance is unsubscribed in OnFormClosing.
        _idleEvent ??= Application_Idle;
        Application.Idle += _idleEvent;
        dorvetecDevExpressPropertyGrid1.EditorInCellEditModeChangeBegin += OnEditorInCellEditModeChangeBegin;
        OpenEditors.Add(this);

        // Sets the buttons once without waiting for the first idle event.
        UpdateUI();

        base.OnShown(e);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Reports the layout before the handlers are detached, while the controls still hold their
        // values.
        _onCloseDialog?.Invoke(DesktopLocation, ClientSize, splitContainerControl1.SplitterPosition);
        dorvetecDevExpressPropertyGrid1.EditorInCellEditModeChangeBegin -= OnEditorInCellEditModeChangeBegin;
        Application.Idle -= _idleEvent;
        base.OnFormClosing(e);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // The end-of-editing callback runs after the form has closed and is cleared, so it fires
        // at most once.
        OpenEditors.Remove(this);
        base.OnFormClosed(e);
        _onEditingEnded?.Invoke();
        _onEditingEnded = null;
    }

    void IEditorHost.CloseEditor()
    {
        Close();
    }

    private void OnRetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
    {
        // The column is added here on first use, and again after SelectedRowIndex has called
        // Clear, which also removes columns; -2 sizes it to the header text.
        if (propertyGroupsListView.Columns.Count == 0)
        {
            propertyGroupsListView.Columns.Add("Group Objects", -2);
        }

        // We've gotten a request to provide the requested ListViewItem, probably because it's about to scroll into view.
        _frontEnd.GetDisplayInfoForRow(e.ItemIndex, out string displayString, out bool isCurrent);
        // The front end's current row gets a salmon background, and the selected item gets blue
        // text below; other rows keep the list's own colors.
        e.Item = new ListViewItem(new[] { displayString }) { BackColor = isCurrent ? Color.LightSalmon : propertyGroupsListView.BackColor };
        bool isHighlighted = false;
        if (propertyGroupsListView.SelectedIndices.Count > 0)
        {
            isHighlighted = propertyGroupsListView.SelectedIndices[0] == e.ItemIndex;
        }

        e.Item.ForeColor = isHighlighted ? Color.Blue : propertyGroupsListView.ForeColor;
    }

    private void CreateButton_Click(object sender, EventArgs e)
    {
        // Each button hands the action to the front end and returns focus to the list; the
        // buttons' enabled state is corrected on the next idle pass.
        _frontEnd.CreateRow();
        propertyGroupsListView.Focus();
    }

    private void DeleteButton_Click(object sender, EventArgs e)
    {
        _frontEnd.DeleteCurrentRow();
        propertyGroupsListView.Focus();
    }

    private void MoveUpButton_Click(object sender, EventArgs e)
    {
        _frontEnd.RaiseCurrentRow();
        propertyGroupsListView.Focus();
    }

    private void MoveDownButton_Click(object sender, EventArgs e)
    {
        _frontEnd.LowerCurrentRow();
        propertyGroupsListView.Focus();
    }

    public void Edit(string title, Action onEndEdit)
    {
        Text = title;
        // Clears any callback from an earlier call, so in modal use the field stays null.
        _onEditingEnded = null;
        if (onEndEdit == null)
        {
            // If there was no callback specified, block for interaction
            ShowDialog();
        }
        else
        {
            // The callback will be invoked when the form ends, so we can be non-modal now.
            _onEditingEnded = onEndEdit;
            ShowInTaskbar = true;
            Show(_parentControl);
        }
    }

    public void SetTitle(string title)
    {
        Text = title;
    }

    public void FocusEditor()
    {
        BringToFront();
        // Brings the form forward and then flashes its window so an editor already open is easy to
        // find.
        FlashWindow(3u);
    }

    private void FlashWindow(uint extra)
    {
        // Fills the native structure as its fields are named: Style takes the structure's own
        // marshalled size, Rect the form handle and Extra the value passed in (3 from
        // FocusEditor), before calling FlashWindowEx.
        NativeWindowInfo fWinfo;
        fWinfo = new NativeWindowInfo();
        fWinfo.Style = Convert.ToUInt32(Marshal.SizeOf(fWinfo));
        fWinfo.Rect = (WindowHandle)Handle;
        fWinfo.Options = NativeWindowOptions.PrimaryAndSecondary;
        fWinfo.Extra = extra;
        fWinfo.Reserved = 0u;
        NativeMethods.FlashWindowEx(in fWinfo);
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsReadOnly
    {
        get => _isReadOnly;
        set
        {
            // Setting the same value does nothing; a change updates the grid and the buttons right
            // away, without waiting for idle.
            if (_isReadOnly == value)
            {
                return;
            }
            _isReadOnly = value;
            dorvetecDevExpressPropertyGrid1.ReadOnly = _isReadOnly;
            UpdateUI();
        }
    }

    private void OnEditorInCellEditModeChangeBegin(object sender, EventArgs e)
    {
        _fitColumns = true;
    }

    public void SetRowCount(int rowCount)
    {
        // In virtual mode this sets how many rows the list asks the front end to describe.
        propertyGroupsListView.VirtualListSize = rowCount;
    }

    public IPropertyGrid PropertyEditor => dorvetecDevExpressPropertyGrid1;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int SelectedRowIndex
    {
        set
        {
            // Example: with 4 rows, a value of -1 or 4 clears the list and 3 selects the last row;
            // selecting fires SelectedIndexChanged, which sets the front end's current row.
            if (value < 0 || value > propertyGroupsListView.VirtualListSize - 1)
            {
                propertyGroupsListView.Clear();
            }
            else
            {
                propertyGroupsListView.Items[value].Selected = true;
            }
        }
    }

    public void RedrawCurrentRow()
    {
        // Forces RetrieveVirtualItem to run again for the selected row so its text and colors are
        // refreshed; it does nothing when no row is selected.
        if (propertyGroupsListView.SelectedIndices.Count > 0)
        {
            int index = propertyGroupsListView.SelectedIndices[0];
            propertyGroupsListView.RedrawItems(index, index, true);
        }
    }

    private void propertyGroupsListView_SelectedIndexChanged(object sender, EventArgs e)
    {
        // MultiSelect is off, so only the first selected index matters; when the selection is
        // cleared, the current row is left unchanged.
        if (propertyGroupsListView.SelectedIndices.Count > 0)
        {
            var newselection = propertyGroupsListView.SelectedIndices[0];
            // set the current row even when they are the same.  
            // The reason for this behavior is that the RAL code does an up front drill-in so that it can provide the group object group name
            // without scrolling to it first.  
            // Then it sets current row again so that the row will be in view.  
            // The bug here is that if the user clicks a row too soon after opening the editor, then they will be overriden with the previous value.
            // there are other solutions to this problem, but this was the simplest.
            _frontEnd.set_CurrentRow(newselection);
        }
    }

    private void propertyGroupsListView_SizeChanged(object sender, EventArgs e)
    {
        _fitColumns = true;
    }

    private void FitColumns()
    {
        // Sizes the single column to its widest content and clears the request flag.
        propertyGroupsListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        _fitColumns = false;
    }

    private void CloseButton_Click(object sender, EventArgs e)
    {
        if (_onEditingEnded != null)
        {
            // We'll only close if this is a Modeless dialog
            Close();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    ///     Required method for Designer support - do not modify
    ///     the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RepeatingPropertyEditor));
        splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
        tableLayoutPanelLeft = new System.Windows.Forms.TableLayoutPanel();
        propertyGroupsListView = new System.Windows.Forms.ListView();
        itemsLabel = new DevExpress.XtraEditors.LabelControl();
        UpDownPanel = new System.Windows.Forms.Panel();
        MoveDownButton = new DevExpress.XtraEditors.SimpleButton();
        MoveUpButton = new DevExpress.XtraEditors.SimpleButton();
        CreateDeletePanel = new System.Windows.Forms.Panel();
        tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
        DeleteButton = new DevExpress.XtraEditors.SimpleButton();
        CreateButton = new DevExpress.XtraEditors.SimpleButton();
        tableLayoutPanelRight = new System.Windows.Forms.TableLayoutPanel();
        propertiesLabel = new DevExpress.XtraEditors.LabelControl();
        dorvetecDevExpressPropertyGrid1 = new GridHost();
        CloseButton = new DevExpress.XtraEditors.SimpleButton();
        themeManager1 = new ThemeManager(components);
        commandBinder1 = new CommandBinder(components);
        ((System.ComponentModel.ISupportInitialize)splitContainerControl1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)splitContainerControl1.Panel1).BeginInit();
        splitContainerControl1.Panel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)splitContainerControl1.Panel2).BeginInit();
        splitContainerControl1.Panel2.SuspendLayout();
        splitContainerControl1.SuspendLayout();
        tableLayoutPanelLeft.SuspendLayout();
        UpDownPanel.SuspendLayout();
        CreateDeletePanel.SuspendLayout();
        tableLayoutPanel2.SuspendLayout();
        tableLayoutPanelRight.SuspendLayout();
        SuspendLayout();
        // 
        // splitContainerControl1
        // 
        resources.ApplyResources(splitContainerControl1, "splitContainerControl1");
        splitContainerControl1.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
        splitContainerControl1.Name = "splitContainerControl1";
        // 
        // splitContainerControl1.Panel1
        // 
        splitContainerControl1.Panel1.Controls.Add(tableLayoutPanelLeft);
        // 
        // splitContainerControl1.Panel2
        // 
        splitContainerControl1.Panel2.Controls.Add(tableLayoutPanelRight);
        splitContainerControl1.SplitterPosition = 255;
        // 
        // tableLayoutPanelLeft
        // 
        resources.ApplyResources(tableLayoutPanelLeft, "tableLayoutPanelLeft");
        tableLayoutPanelLeft.Controls.Add(propertyGroupsListView, 0, 1);
        tableLayoutPanelLeft.Controls.Add(itemsLabel, 0, 0);
        tableLayoutPanelLeft.Controls.Add(UpDownPanel, 1, 1);
        tableLayoutPanelLeft.Controls.Add(CreateDeletePanel, 0, 2);
        tableLayoutPanelLeft.Name = "tableLayoutPanelLeft";
        // 
        // propertyGroupsListView
        // 
        resources.ApplyResources(propertyGroupsListView, "propertyGroupsListView");
        propertyGroupsListView.FullRowSelect = true;
        propertyGroupsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
        propertyGroupsListView.MultiSelect = false;
        propertyGroupsListView.Name = "propertyGroupsListView";
        propertyGroupsListView.UseCompatibleStateImageBehavior = false;
        propertyGroupsListView.View = System.Windows.Forms.View.Details;
        propertyGroupsListView.VirtualMode = true;
        propertyGroupsListView.RetrieveVirtualItem += OnRetrieveVirtualItem;
        propertyGroupsListView.SelectedIndexChanged += propertyGroupsListView_SelectedIndexChanged;
        propertyGroupsListView.SizeChanged += propertyGroupsListView_SizeChanged;
        // 
        // itemsLabel
        // 
        resources.ApplyResources(itemsLabel, "itemsLabel");
        itemsLabel.Name = "itemsLabel";
        // 
        // UpDownPanel
        // 
        UpDownPanel.Controls.Add(MoveDownButton);
        UpDownPanel.Controls.Add(MoveUpButton);
        resources.ApplyResources(UpDownPanel, "UpDownPanel");
        UpDownPanel.Name = "UpDownPanel";
        // 
        // MoveDownButton
        // 
        resources.ApplyResources(MoveDownButton, "MoveDownButton");
        MoveDownButton.ImageOptions.Image = ImageResources.ArrowDown;
        MoveDownButton.ImageOptions.Location = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
        MoveDownButton.Name = "MoveDownButton";
        MoveDownButton.Click += MoveDownButton_Click;
        // 
        // MoveUpButton
        // 
        resources.ApplyResources(MoveUpButton, "MoveUpButton");
        MoveUpButton.ImageOptions.Image = ImageResources.ArrowUp;
        MoveUpButton.ImageOptions.Location = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
        MoveUpButton.Name = "MoveUpButton";
        MoveUpButton.Click += MoveUpButton_Click;
        // 
        // CreateDeletePanel
        // 
        CreateDeletePanel.Controls.Add(tableLayoutPanel2);
        resources.ApplyResources(CreateDeletePanel, "CreateDeletePanel");
        CreateDeletePanel.Name = "CreateDeletePanel";
        // 
        // tableLayoutPanel2
        // 
        resources.ApplyResources(tableLayoutPanel2, "tableLayoutPanel2");
        tableLayoutPanel2.Controls.Add(DeleteButton, 2, 0);
        tableLayoutPanel2.Controls.Add(CreateButton, 0, 0);
        tableLayoutPanel2.Name = "tableLayoutPanel2";
        // 
        // DeleteButton
        // 
        resources.ApplyResources(DeleteButton, "DeleteButton");
        DeleteButton.Name = "DeleteButton";
        DeleteButton.Click += DeleteButton_Click;
        // 
        // CreateButton
        // 
        resources.ApplyResources(CreateButton, "CreateButton");
        CreateButton.Name = "CreateButton";
        CreateButton.Click += CreateButton_Click;
        // 
        // tableLayoutPanelRight
        // 
        resources.ApplyResources(tableLayoutPanelRight, "tableLayoutPanelRight");
        tableLayoutPanelRight.Controls.Add(propertiesLabel, 0, 0);
        tableLayoutPanelRight.Controls.Add(dorvetecDevExpressPropertyGrid1, 0, 2);
        tableLayoutPanelRight.Name = "tableLayoutPanelRight";
        // 
        // propertiesLabel
        // 
        resources.ApplyResources(propertiesLabel, "propertiesLabel");
        propertiesLabel.Name = "propertiesLabel";
        // 
        // dorvetecDevExpressPropertyGrid1
        // 
        dorvetecDevExpressPropertyGrid1.RowHeaderWidth = 111;
        resources.ApplyResources(dorvetecDevExpressPropertyGrid1, "dorvetecDevExpressPropertyGrid1");
        dorvetecDevExpressPropertyGrid1.Name = "dorvetecDevExpressPropertyGrid1";
        dorvetecDevExpressPropertyGrid1.ReadOnly = false;
        // 
        // CloseButton
        // 
        resources.ApplyResources(CloseButton, "CloseButton");
        CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        CloseButton.Name = "CloseButton";
        CloseButton.Click += CloseButton_Click;
        // 
        // RepeatingPropertyEditor
        // 
        resources.ApplyResources(this, "$this");
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = CloseButton;
        Controls.Add(splitContainerControl1);
        Controls.Add(CloseButton);
        IconOptions.ShowIcon = false;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "RepeatingPropertyEditor";
        ShowInTaskbar = false;
        ((System.ComponentModel.ISupportInitialize)splitContainerControl1.Panel1).EndInit();
        splitContainerControl1.Panel1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)splitContainerControl1.Panel2).EndInit();
        splitContainerControl1.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)splitContainerControl1).EndInit();
        splitContainerControl1.ResumeLayout(false);
        tableLayoutPanelLeft.ResumeLayout(false);
        tableLayoutPanelLeft.PerformLayout();
        UpDownPanel.ResumeLayout(false);
        CreateDeletePanel.ResumeLayout(false);
        tableLayoutPanel2.ResumeLayout(false);
        tableLayoutPanelRight.ResumeLayout(false);
        tableLayoutPanelRight.PerformLayout();
        ResumeLayout(false);
    }

    #endregion

    private void Application_Idle(object sender, EventArgs e)
    {
        // Runs on every idle pass so button states follow changes the front end makes outside this
        // form.
        UpdateUI();
    }
}
