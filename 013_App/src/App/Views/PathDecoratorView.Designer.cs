using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AgentPopulations;
using App.Adapters2;
using App.ChartHosting;
using App.Dashboards;
using App.Editors;
using App.ResourceLogs;
using Timeline;
using App.Resources;

namespace App.Views;

class PathDecoratorView : DevExpress.XtraEditors.XtraUserControl
{
    private PathDecoratorEditor decoratorEditor;
    private IContainer components;
    private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
    private View3DControl extrusionView3D;
    private RepeatingObjectView repeatingObjectView1;
    private View3DControl previewView3D;
    private DevExpress.XtraTab.XtraTabControl xtraTabControl1;
    private DevExpress.XtraTab.XtraTabPage xtraTabPage1;
    private DevExpress.XtraTab.XtraTabPage xtraTabPage2;
    private DevExpress.XtraEditors.LabelControl labelControl1;
    private TableLayoutPanel tableLayoutPanel1;

    public PathDecoratorView(PathDecoratorEditor editor, IHostProvider hostProvider)
    {
        this.InitializeComponent();
        if (this.components == null)
            this.components = new Container();
        this.components.Add(new DisposeNotifier(new Action<bool>(this.OnDisposing)));
        this.decoratorEditor = editor;
        this.repeatingObjectView1.BindModel(this.decoratorEditor.GetListView());
        this.repeatingObjectView1.SetFilter(hostProvider);
        this.decoratorEditor.GetContentEditor().GetProject().Host = hostProvider.CreateHost(HostKind.Standard);
        this.extrusionView3D.ViewportWidth().Initialize((SceneDisplay)this.decoratorEditor.GetContentEditor().GetProject().Host, (SceneView)this.decoratorEditor.GetContentEditor());
        this.extrusionView3D.ViewportWidth().SetFeatureEnabled(ViewportFeature.Shadows, false);
        this.extrusionView3D.ViewportWidth().SetFeatureEnabled(ViewportFeature.Overlays, false);
        this.extrusionView3D.ViewportWidth().SetFeatureEnabled(ViewportFeature.Compass, false);
        this.extrusionView3D.ViewportWidth().IsLocked = true;
        this.decoratorEditor.GetDecoratorProvider().GetProject().Host = hostProvider.CreateHost(HostKind.Standard);
        this.previewView3D.ViewportWidth().Initialize((SceneDisplay)this.decoratorEditor.GetDecoratorProvider().GetProject().Host, this.decoratorEditor.GetDecoratorProvider());
        this.previewView3D.ViewportWidth().ViewType = MibeRix.ViewType.Perspective;
    }

    private void OnDisposing(bool disposing)
    {
        if (disposing)
            this.decoratorEditor = null;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
        if( disposing && (this.components != null) )
        {
            this.components.Dispose();
        }
        base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
        this.xtraTabControl1 = new DevExpress.XtraTab.XtraTabControl();
        this.xtraTabPage1 = new DevExpress.XtraTab.XtraTabPage();
        this.extrusionView3D = new View3DControl();
        this.xtraTabPage2 = new DevExpress.XtraTab.XtraTabPage();
        this.repeatingObjectView1 = new RepeatingObjectView();
        this.tableLayoutPanel1 = new TableLayoutPanel();
        this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
        this.previewView3D = new View3DControl();
        ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel1)).BeginInit();
        this.splitContainerControl1.Panel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel2)).BeginInit();
        this.splitContainerControl1.Panel2.SuspendLayout();
        this.splitContainerControl1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).BeginInit();
        this.xtraTabControl1.SuspendLayout();
        this.xtraTabPage1.SuspendLayout();
        this.xtraTabPage2.SuspendLayout();
        this.tableLayoutPanel1.SuspendLayout();
        this.SuspendLayout();
        // 
        // splitContainerControl1
        // 
        this.splitContainerControl1.Dock = DockStyle.Fill;
        this.splitContainerControl1.Location = new Point(0, 0);
        this.splitContainerControl1.Name = "splitContainerControl1";
        // 
        // splitContainerControl1.Panel1
        // 
        this.splitContainerControl1.Panel1.Controls.Add(this.xtraTabControl1);
        this.splitContainerControl1.Panel1.Text = "Panel1";
        // 
        // splitContainerControl1.Panel2
        // 
        this.splitContainerControl1.Panel2.Controls.Add(this.tableLayoutPanel1);
        this.splitContainerControl1.Panel2.Text = "Panel2";
        this.splitContainerControl1.Size = new Size(842, 478);
        this.splitContainerControl1.SplitterPosition = 416;
        this.splitContainerControl1.TabIndex = 0;
        this.splitContainerControl1.Text = "splitContainerControl1";
        // 
        // xtraTabControl1
        // 
        this.xtraTabControl1.Dock = DockStyle.Fill;
        this.xtraTabControl1.Location = new Point(0, 0);
        this.xtraTabControl1.Name = "xtraTabControl1";
        this.xtraTabControl1.SelectedTabPage = this.xtraTabPage1;
        this.xtraTabControl1.Size = new Size(416, 478);
        this.xtraTabControl1.TabIndex = 1;
        this.xtraTabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { this.xtraTabPage1, this.xtraTabPage2 });
        // 
        // xtraTabPage1
        // 
        this.xtraTabPage1.Controls.Add(this.extrusionView3D);
        this.xtraTabPage1.ImageOptions.Image = ImageResources.DrawExtrusionSmall;
        this.xtraTabPage1.Name = "xtraTabPage1";
        this.xtraTabPage1.Size = new Size(414, 450);
        this.xtraTabPage1.Text = "Edit Cross Section";
        this.xtraTabPage1.Tooltip = "The cross section that is extruded along the path.";
        // 
        // extrusionView3D
        // 
        this.extrusionView3D.AllowDrop = true;
        this.extrusionView3D.Dock = DockStyle.Fill;
        this.extrusionView3D.Location = new Point(0, 0);
        this.extrusionView3D.Name = "extrusionView3D";
        this.extrusionView3D.Size = new Size(414, 450);
        this.extrusionView3D.TabIndex = 0;
        this.extrusionView3D.Text = "view3D1";
        // 
        // xtraTabPage2
        // 
        this.xtraTabPage2.Controls.Add(this.repeatingObjectView1);
        this.xtraTabPage2.ImageOptions.Image = ImageResources.PathDecoratorRepeatingPartSmall;
        this.xtraTabPage2.Name = "xtraTabPage2";
        this.xtraTabPage2.Size = new Size(414, 450);
        this.xtraTabPage2.Text = "Edit Repeat Parts";
        this.xtraTabPage2.Tooltip = "The set of things that are repeated at specific intervals along the path.";
        // 
        // repeatingObjectView1
        // 
        this.repeatingObjectView1.Dock = DockStyle.Fill;
        this.repeatingObjectView1.Location = new Point(0, 0);
        this.repeatingObjectView1.Name = "repeatingObjectView1";
        this.repeatingObjectView1.Size = new Size(414, 450);
        this.repeatingObjectView1.TabIndex = 0;
        // 
        // tableLayoutPanel1
        // 
        this.tableLayoutPanel1.ColumnCount = 1;
        this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        this.tableLayoutPanel1.Controls.Add(this.labelControl1, 0, 0);
        this.tableLayoutPanel1.Controls.Add(this.previewView3D, 0, 1);
        this.tableLayoutPanel1.Dock = DockStyle.Fill;
        this.tableLayoutPanel1.Location = new Point(0, 0);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.RowCount = 2;
        this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        this.tableLayoutPanel1.Size = new Size(416, 478);
        this.tableLayoutPanel1.TabIndex = 2;
        // 
        // labelControl1
        // 
        this.labelControl1.AllowHtmlString = true;
        this.labelControl1.Location = new Point(3, 3);
        this.labelControl1.Name = "labelControl1";
        this.labelControl1.Size = new Size(72, 19);
        this.labelControl1.TabIndex = 1;
        this.labelControl1.Text = "<size=+4><b>Preview:</b></size>";
        // 
        // previewView3D
        // 
        this.previewView3D.AllowDrop = true;
        this.previewView3D.Dock = DockStyle.Fill;
        this.previewView3D.Location = new Point(3, 28);
        this.previewView3D.Name = "previewView3D";
        this.previewView3D.Size = new Size(410, 447);
        this.previewView3D.TabIndex = 0;
        this.previewView3D.Text = "view3D1";
        // 
        // PathDecoratorView
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.splitContainerControl1);
        this.Name = "PathDecoratorView";
        this.Size = new Size(842, 478);
        ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel1)).EndInit();
        this.splitContainerControl1.Panel1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel2)).EndInit();
        this.splitContainerControl1.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
        this.splitContainerControl1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).EndInit();
        this.xtraTabControl1.ResumeLayout(false);
        this.xtraTabPage1.ResumeLayout(false);
        this.xtraTabPage2.ResumeLayout(false);
        this.tableLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel1.PerformLayout();
        this.ResumeLayout(false);
    }

    #endregion
}

/// <summary>
/// The list of a path decorator's repeat parts in the decorator editor: a grid over the parts of
/// the bound DrawingDecoratorsView, the focused row being the model's selected part.
/// </summary>
class RepeatingObjectView : DevExpress.XtraEditors.XtraUserControl, App.ListViews.IItemSelector<Displays.PathDecorator.RepeatPart>
{
    private readonly DevExpress.XtraGrid.GridControl partsGridControl = new DevExpress.XtraGrid.GridControl();
    private readonly DevExpress.XtraGrid.Views.Grid.GridView partsGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
    private DrawingDecoratorsView model;

    public RepeatingObjectView()
    {
        this.partsGridControl.Dock = DockStyle.Fill;
        this.partsGridControl.MainView = this.partsGridView;
        this.partsGridView.GridControl = this.partsGridControl;
        this.partsGridView.OptionsBehavior.Editable = false;
        this.partsGridView.OptionsView.ShowGroupPanel = false;
        this.partsGridView.FocusedRowChanged += this.OnFocusedRowChanged;
        this.Controls.Add(this.partsGridControl);
    }

    /// <summary>
    /// Shows the parts of the model and takes its selection requests.
    /// </summary>
    public void BindModel(DrawingDecoratorsView listView)
    {
        this.model = listView;
        this.partsGridControl.DataSource = listView?.ListViewItems;
        listView?.SetSelector(this);
    }

    /// <summary>
    /// Hands the model the host it places the selected part's shapes with.
    /// </summary>
    public void SetFilter(IHostProvider hostProvider)
    {
        this.model?.SetDrawingHostProvider(hostProvider);
    }

    public void SelectItem(Displays.PathDecorator.RepeatPart item)
    {
        for (int row = 0; row < this.partsGridView.RowCount; row++)
        {
            if (ReferenceEquals(this.partsGridView.GetRow(row), item))
            {
                this.partsGridView.FocusedRowHandle = row;
                return;
            }
        }
    }

    /// <summary>
    /// The part shown after the given one, or the one before it when it is the last; null when it
    /// is the only one.
    /// </summary>
    public Displays.PathDecorator.RepeatPart NextItemAfter(Displays.PathDecorator.RepeatPart item)
    {
        for (int row = 0; row < this.partsGridView.RowCount; row++)
        {
            if (ReferenceEquals(this.partsGridView.GetRow(row), item))
            {
                object next = row + 1 < this.partsGridView.RowCount ? this.partsGridView.GetRow(row + 1) : row > 0 ? this.partsGridView.GetRow(row - 1) : null;
                return next as Displays.PathDecorator.RepeatPart;
            }
        }

        return null;
    }

    /// <summary>
    /// Repeat parts carry a fixed name, so there is nothing to rename in place.
    /// </summary>
    public void BeginRenameItemInPlace()
    {
    }

    private void OnFocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
    {
        if (this.model != null && this.partsGridView.GetRow(e.FocusedRowHandle) is Displays.PathDecorator.RepeatPart part)
        {
            this.model.SelectItem(part);
        }
    }
}
