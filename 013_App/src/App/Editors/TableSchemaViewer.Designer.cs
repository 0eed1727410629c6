using DevExpress.Diagram.Core;
using DevExpress.Utils;
using DevExpress.Data.Filtering;
using DevExpress.XtraDiagram;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using Dorvetec.Subdermal;
using App.ViewStates;
using App.Resources;

namespace App.Editors
{
    internal class TableSchemaViewer : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public TableSchemaViewer(BindingList<TableDiagrammer_Table> tables, BindingList<TableDiagrammer_Relation> relations)
        {
            InitializeComponent();
            this.diagramControl1.Visible = false;
            this.diagramDataBindingController1.DataSource = tables;
            this.diagramDataBindingController1.ConnectorsSource = relations;
            this.diagramDataBindingController1.KeySelector = new TableOrColumnKeySelector();
            this.diagramDataBindingController1.ItemsPath = "Columns";
            this.diagramControl1.OptionsBehavior.ActiveTool = this.diagramControl1.OptionsBehavior.PanTool;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public class TableOrColumnKeySelector : IKeySelector
        {
            object IKeySelector.GetKey(object source)
            {
                if (source is TableDiagrammer_Table table)
                    return table.TableName;

                if (source is TableDiagrammer_Column column)
                    return column.FullColumnName;

                return source;
            }
        }

        private static readonly TableRelationFunction evaluator = new TableRelationFunction();

        static TableSchemaViewer()
        {
            CriteriaOperator.RegisterCustomFunction(evaluator);
        }

        private void TableSchemaViewerForm_Shown(Object sender, EventArgs e)
        {
            this.diagramControl1.FitToPage();
            this.diagramControl1.Visible = true;
        }

        private void diagramDataBindingController1_GenerateItem(object sender, DevExpress.XtraDiagram.DiagramGenerateItemEventArgs e)
        {
            var item = e.DataObject;
            if (item is TableDiagrammer_Table)
                e.Item = CreateTableItem();
            else if (item is TableDiagrammer_Column)
                e.Item = CreateColumnItem();
        }
        void diagramDataBindingController1_GenerateConnector(object sender, DevExpress.XtraDiagram.DiagramGenerateConnectorEventArgs e)
        {
            e.Connector = CreateConnector();
        }

        void diagramDataBindingController1_ItemsGenerated(object sender, DiagramItemsGeneratedEventArgs e)
        {
            this.diagramControl1.FitToDrawing();
            this.diagramControl1.OptionsView.ZoomFactor = 1;
            this.diagramControl1.OptionsProtection.IsReadOnly = true;
            this.diagramControl1.OptionsBehavior.SelectionMode = DevExpress.Diagram.Core.SelectionMode.None;
        }

        void diagram_CustomDrawItem(object sender, CustomDrawItemEventArgs e)
        {
            var column = e.Item.DataContext as TableDiagrammer_Column;
            if (column == null || e.Item.Tag == null)
                return;
            System.Drawing.Image img = column.IsState ? ImageResources.IntegerStateSmall 
                                     : column.IsKey   ? ImageResources.ToggleTableColumnKeySmall
                                          /* else */  : ImageResources.PropertySmall;
            e.Graphics.DrawImage(img, 2, 2, 16, 16);
        }

        static StackedContainer CreateTableItem()
        {
            StackedContainer item = new StackedContainer {
                ShowHeader = true, Width = 300, DragMode = ContainerDragMode.ByHeader, Shape = StandardContainers.Classic,
                AffectedByLayoutAlgorithms = true, CanCollapse = true
            };
            item.Bindings.Add(new DiagramBinding(nameof(item.Header), nameof(TableDiagrammer_Table.TableName)));
            item.Bindings.Add(new DiagramBinding(nameof(item.X), nameof(TableDiagrammer_Table.PositionX)));
            item.Bindings.Add(new DiagramBinding(nameof(item.Y), nameof(TableDiagrammer_Table.PositionY)));
            item.Appearance.BorderSize = 2;
            item.Appearance.Font = new Font(item.Appearance.Font.FontFamily, 16);
            return item;
        }
        static DiagramItem CreateColumnItem()
        {
            DiagramShape imageShape = new DiagramShape {
                X = 4, Y = 2, Width = 21, Height = 21, Tag = true, CanSnapToThisItem = false
            };
            imageShape.Appearance.BorderSize = 0;
            imageShape.Appearance.BackColor = Color.Transparent;

            DiagramShape shape = new DiagramShape {
                X = 27, Anchors = Sides.Left | Sides.Right, Width = 273, Height = 25, CanSnapToThisItem = false
            };
            shape.Appearance.BorderSize = 0;
            shape.Appearance.BackColor = Color.Transparent;
            shape.Appearance.ForeColor = Color.Black;
            shape.Appearance.Font = new Font(shape.Appearance.Font.FontFamily, 14);
            shape.Appearance.TextOptions.HAlignment = HorzAlignment.Near;
            shape.Bindings.Add(new DiagramBinding(nameof(shape.Content), nameof(TableDiagrammer_Column.ColumnName)));

            var connectionPoints = new List<PointFloat> { new PointFloat(0, 0.5f), new PointFloat(1, 0.5f) };
            DiagramContainer container = new DiagramContainer {
                Height = 25,
                ConnectionPoints = new PointCollection(connectionPoints),
                CanSnapToThisItem = false
            };

            container.Items.Add(imageShape);
            container.Items.Add(shape);
            container.Appearance.BorderSize = 0;
            return container;
        }
        static DiagramConnector CreateConnector()
        {
            var connector = new DiagramConnector { 
                CanEdit = false, CanDragBeginPoint = false, CanChangeRoute = false, CanDragEndPoint = false,
                Type = ConnectorType.RightAngle,
                BeginLabelArrowOffset = 4
            };
            connector.Bindings.Add(new DiagramBinding(nameof(connector.BeginLeftLabel), $"TableRelation([{nameof(TableDiagrammer_Relation.FromRelation)}])"));
            connector.Bindings.Add(new DiagramBinding(nameof(connector.EndLeftLabel),   $"TableRelation([{nameof(TableDiagrammer_Relation.ToRelation)}])"));
            connector.Appearance.BorderSize = 2;
            connector.Appearance.Font = new Font(connector.Appearance.Font.FontFamily, 13);
            return connector;
        }

        public class TableRelationFunction : ICustomFunctionOperator
        {
            string ICustomFunctionOperator.Name => "TableRelation";

            object ICustomFunctionOperator.Evaluate(params object[] operands)
            {
                if (operands.Length == 1)
                {
                    var value = operands[0];
                    if (value is SeriesKind kind)
                        switch (kind) {
                        case SeriesKind.One : return "1";
                        case SeriesKind.Many: return "*";
                        default             : throw new ArgumentException();
                        }
                }
                return string.Empty;
            }

            Type ICustomFunctionOperator.ResultType(params Type[] operands) => typeof(string);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.panAndZoomDockPanel1 = new DevExpress.XtraDiagram.Docking.PanAndZoomDockPanel();
            this.diagramDataBindingController1 = new DevExpress.XtraDiagram.DiagramDataBindingController(components);
            this.diagramControl1 = new DevExpress.XtraDiagram.DiagramControl();
            this.templateContainer = new DevExpress.XtraDiagram.DiagramList();
            this.templateColumnContainer = new DevExpress.XtraDiagram.DiagramContainer();
            this.templateItemImage = new DevExpress.XtraDiagram.DiagramImage();
            this.templateItemShape = new DevExpress.XtraDiagram.DiagramShape();
            this.dockPanel2 = new DevExpress.XtraBars.Docking.DockPanel();
            this.dockPanel2_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.dockManager = new DevExpress.XtraBars.Docking.DockManager(this.components);
            this.dockPanel1 = new DevExpress.XtraBars.Docking.DockPanel();
            this.dockPanel1_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            ((System.ComponentModel.ISupportInitialize)(this.diagramDataBindingController1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.diagramDataBindingController1.TemplateDiagram)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.diagramControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager)).BeginInit();
            this.dockPanel2.SuspendLayout();
            this.dockPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panAndZoomDockPanel1
            // 
            this.panAndZoomDockPanel1.Dock = DevExpress.XtraBars.Docking.DockingStyle.Float;
            this.panAndZoomDockPanel1.FloatLocation = new Point(523, 395);
            this.panAndZoomDockPanel1.FloatSize = new Size(266, 217);
            this.panAndZoomDockPanel1.FloatVertical = true;
            this.panAndZoomDockPanel1.ID = new Guid("6614a0f1-c167-4d1a-b178-d4cdd27d3fe9");
            this.panAndZoomDockPanel1.Location = new Point(523, 395);
            this.panAndZoomDockPanel1.Name = "panAndZoomDockPanel1";
            this.panAndZoomDockPanel1.Options.ShowCloseButton = false;
            this.panAndZoomDockPanel1.Options.ShowMaximizeButton = false;
            this.panAndZoomDockPanel1.Options.ShowMinimizeButton = false;
            this.panAndZoomDockPanel1.OriginalSize = new Size(300, 30);
            this.panAndZoomDockPanel1.Size = new Size(300, 30);
            // 
            // diagramDataBindingController1
            // 
            this.diagramDataBindingController1.ConnectorFromMember = "From";
            this.diagramDataBindingController1.ConnectorsSource = null;
            this.diagramDataBindingController1.ConnectorToMember = "To";
            this.diagramDataBindingController1.Diagram = this.diagramControl1;
            this.diagramDataBindingController1.KeyMember = "Name";
            // 
            // diagramDataBindingController1.TemplateDiagram
            // 
            this.diagramDataBindingController1.TemplateDiagram.Items.AddRange(new DiagramItem[] {
            this.templateContainer,
            this.templateColumnContainer});
            this.diagramDataBindingController1.TemplateDiagram.Location = new Point(0, 0);
            this.diagramDataBindingController1.TemplateDiagram.Name = "";
            this.diagramDataBindingController1.TemplateDiagram.OptionsBehavior.SelectedStencils = new StencilCollection(new string[] {
            "TemplateDesigner"});
            this.diagramDataBindingController1.TemplateDiagram.OptionsView.CanvasSizeMode = DevExpress.Diagram.Core.CanvasSizeMode.Fill;
            this.diagramDataBindingController1.TemplateDiagram.OptionsView.PaperKind = PaperKind.Letter;
            this.diagramDataBindingController1.TemplateDiagram.OptionsView.ShowPageBreaks = false;
            this.diagramDataBindingController1.TemplateDiagram.TabIndex = 0;
            this.diagramDataBindingController1.GenerateItem += this.diagramDataBindingController1_GenerateItem;
            this.diagramDataBindingController1.GenerateConnector += this.diagramDataBindingController1_GenerateConnector;
            this.diagramDataBindingController1.ItemsGenerated += this.diagramDataBindingController1_ItemsGenerated;
            // 
            // diagramControl1
            // 
            this.diagramControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.diagramControl1.Dock = DockStyle.Fill;
            this.diagramControl1.Location = new Point(0, 0);
            this.diagramControl1.Name = "diagramControl1";
            this.diagramControl1.OptionsBehavior.SelectedStencils = new StencilCollection(new string[] {
            "BasicShapes",
            "BasicFlowchartShapes"});
            this.diagramControl1.OptionsView.PaperKind = PaperKind.Letter;
            this.diagramControl1.OptionsView.ShowGrid = false;
            this.diagramControl1.OptionsView.ShowPageBreaks = false;
            this.diagramControl1.OptionsView.ShowPanAndZoomPanel = true;
            this.diagramControl1.OptionsView.ShowRulers = false;
            this.diagramControl1.PanAndZoom = this.panAndZoomDockPanel1;
            this.diagramControl1.Size = new Size(784, 462);
            this.diagramControl1.TabIndex = 0;
            this.diagramControl1.Text = "diagramControl1";
            this.diagramControl1.CustomDrawItem += this.diagram_CustomDrawItem;
            // 
            // templateContainer
            // 
            this.templateContainer.Anchors = Sides.Left | Sides.Top;
            this.templateContainer.CanAddItems = false;
            this.templateContainer.CanCollapse = true;
            this.templateContainer.CanCopyWithoutParent = ((bool?)(true));
            this.templateContainer.ConnectionPoints = new PointCollection(new PointFloat[] {
            new PointFloat(0.5F, 0F),
            new PointFloat(1F, 0.5F),
            new PointFloat(0.5F, 1F),
            new PointFloat(0F, 0.5F)});
            this.templateContainer.DragMode = ContainerDragMode.ByHeader;
            this.templateContainer.ItemsCanAttachConnectorBeginPoint = false;
            this.templateContainer.ItemsCanAttachConnectorEndPoint = false;
            this.templateContainer.ItemsCanChangeParent = false;
            this.templateContainer.ItemsCanCopyWithoutParent = false;
            this.templateContainer.ItemsCanDeleteWithoutParent = false;
            this.templateContainer.ItemsCanEdit = false;
            this.templateContainer.ItemsCanMove = false;
            this.templateContainer.ItemsCanResize = false;
            this.templateContainer.ItemsCanRotate = false;
            this.templateContainer.ItemsCanSelect = false;
            this.templateContainer.ItemsCanSnapToOtherItems = false;
            this.templateContainer.ItemsCanSnapToThisItem = false;
            this.templateContainer.MoveWithSubordinates = true;
            this.templateContainer.Position = new PointFloat(-300F, 100F);
            this.templateContainer.ShowHeader = true;
            this.templateContainer.Size = new SizeF(150F, 200F);
            this.templateContainer.TemplateName = "TableWithVerticalList";
            this.templateContainer.ThemeStyleId = DiagramShapeStyleId.Subtle1;
            // 
            // templateContainer.Bindings
            // 
            this.templateContainer.Bindings.Add(new DiagramBinding("Header", "Name"));
            // 
            // templateColumnContainer
            // 
            this.templateColumnContainer.Anchors = Sides.Left | Sides.Top;
            this.templateColumnContainer.CanAddItems = false;
            this.templateColumnContainer.CanCopyWithoutParent = ((bool?)(true));
            this.templateColumnContainer.ConnectionPoints = new PointCollection(new PointFloat[] {
            new PointFloat(0.5F, 0F),
            new PointFloat(1F, 0.5F),
            new PointFloat(0.5F, 1F),
            new PointFloat(0F, 0.5F)});
            this.templateColumnContainer.DragMode = ContainerDragMode.ByHeader;
            this.templateColumnContainer.Items.AddRange(new DiagramItem[] {
            this.templateItemImage,
            this.templateItemShape});
            this.templateColumnContainer.ItemsCanAttachConnectorBeginPoint = false;
            this.templateColumnContainer.ItemsCanAttachConnectorEndPoint = false;
            this.templateColumnContainer.ItemsCanChangeParent = false;
            this.templateColumnContainer.ItemsCanCopyWithoutParent = false;
            this.templateColumnContainer.ItemsCanDeleteWithoutParent = false;
            this.templateColumnContainer.ItemsCanEdit = false;
            this.templateColumnContainer.ItemsCanMove = false;
            this.templateColumnContainer.ItemsCanResize = false;
            this.templateColumnContainer.ItemsCanRotate = false;
            this.templateColumnContainer.ItemsCanSelect = false;
            this.templateColumnContainer.ItemsCanSnapToOtherItems = false;
            this.templateColumnContainer.ItemsCanSnapToThisItem = false;
            this.templateColumnContainer.MoveWithSubordinates = true;
            this.templateColumnContainer.Padding = new System.Windows.Forms.Padding(1);
            this.templateColumnContainer.Position = new PointFloat(-300F, 350F);
            this.templateColumnContainer.Size = new SizeF(152F, 26F);
            this.templateColumnContainer.StrokeId = ((DiagramThemeColorId?)(DiagramThemeColorId.Accent1));
            this.templateColumnContainer.TemplateName = "TableColumn";
            this.templateColumnContainer.ThemeStyleId = DiagramShapeStyleId.Variant1;
            // 
            // templateItemImage
            // 
            this.templateItemImage.Anchors = Sides.Left | Sides.Top;
            this.templateItemImage.Appearance.BackColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.templateItemImage.Appearance.BorderColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.templateItemImage.Appearance.BorderSize = 0;
            this.templateItemImage.CanCopy = false;
            this.templateItemImage.CanCopyWithoutParent = ((bool?)(false));
            this.templateItemImage.CanMove = ((bool?)(false));
            this.templateItemImage.CanResize = ((bool?)(false));
            this.templateItemImage.CanRotate = ((bool?)(false));
            this.templateItemImage.CanSelect = ((bool?)(false));
            this.templateItemImage.CanSnapToOtherItems = ((bool?)(false));
            this.templateItemImage.CanSnapToThisItem = ((bool?)(false));
            this.templateItemImage.ForegroundId = ((DiagramThemeColorId?)(DiagramThemeColorId.Accent1));
            this.templateItemImage.Size = new SizeF(24F, 24F);
            this.templateItemImage.StretchMode = StretchMode.Uniform;
            this.templateItemImage.ThemeStyleId = DiagramShapeStyleId.Variant1;
            // 
            // templateItemImage.Bindings
            // 
            this.templateItemImage.Bindings.Add(new DiagramBinding("Image", "ImageData"));
            // 
            // templateItemShape
            // 
            this.templateItemShape.Anchors = Sides.Left | Sides.Top;
            this.templateItemShape.Appearance.BackColor = Color.FromArgb(0, 91, 155, 213);
            this.templateItemShape.Appearance.BorderColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.templateItemShape.Appearance.BorderSize = 0;
            this.templateItemShape.Appearance.Font = new Font("Segoe UI", 12F);
            this.templateItemShape.Appearance.TextOptions.HAlignment = HorzAlignment.Near;
            this.templateItemShape.Appearance.TextOptions.VAlignment = VertAlignment.Top;
            this.templateItemShape.CanCopy = false;
            this.templateItemShape.CanCopyWithoutParent = ((bool?)(false));
            this.templateItemShape.CanEdit = ((bool?)(false));
            this.templateItemShape.CanMove = ((bool?)(false));
            this.templateItemShape.CanResize = ((bool?)(false));
            this.templateItemShape.CanRotate = ((bool?)(false));
            this.templateItemShape.CanSelect = ((bool?)(false));
            this.templateItemShape.CanSnapToOtherItems = ((bool?)(false));
            this.templateItemShape.CanSnapToThisItem = ((bool?)(false));
            this.templateItemShape.Position = new PointFloat(24F, 0F);
            this.templateItemShape.Size = new SizeF(126F, 20F);
            this.templateItemShape.ThemeStyleId = DiagramShapeStyleId.Variant1;
            // 
            // templateItemShape.Bindings
            // 
            this.templateItemShape.Bindings.Add(new DiagramBinding("Content", "ColumnName"));
            // 
            // dockPanel2
            // 
            this.dockPanel2.Controls.Add(this.dockPanel2_Container);
            this.dockPanel2.Dock = DevExpress.XtraBars.Docking.DockingStyle.Top;
            this.dockPanel2.ID = new Guid("962030c2-be84-4c06-a920-ed3b8dce0d68");
            this.dockPanel2.Location = new Point(0, 0);
            this.dockPanel2.Name = "dockPanel2";
            this.dockPanel2.OriginalSize = new Size(200, 200);
            this.dockPanel2.SavedDock = DevExpress.XtraBars.Docking.DockingStyle.Top;
            this.dockPanel2.SavedIndex = 1;
            this.dockPanel2.Size = new Size(784, 200);
            this.dockPanel2.Text = "dockPanel2";
            this.dockPanel2.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Hidden;
            // 
            // dockPanel2_Container
            // 
            this.dockPanel2_Container.Location = new Point(0, 23);
            this.dockPanel2_Container.Name = "dockPanel2_Container";
            this.dockPanel2_Container.Size = new Size(784, 176);
            this.dockPanel2_Container.TabIndex = 0;
            // 
            // dockManager
            // 
            this.dockManager.Form = this;
            this.dockManager.HiddenPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.dockPanel1,
            this.dockPanel2});
            this.dockManager.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.panAndZoomDockPanel1});
            this.dockManager.Style = DevExpress.XtraBars.Docking2010.Views.DockingViewStyle.Light;
            this.dockManager.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "DevExpress.XtraBars.StandaloneBarDockControl",
            "System.Windows.Forms.MenuStrip",
            "System.Windows.Forms.StatusStrip",
            "System.Windows.Forms.StatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl",
            "DevExpress.XtraBars.Navigation.OfficeNavigationBar",
            "DevExpress.XtraBars.Navigation.TileNavPane",
            "DevExpress.XtraBars.TabFormControl",
            "DevExpress.XtraBars.FluentDesignSystem.FluentDesignFormControl",
            "DevExpress.XtraBars.ToolbarForm.ToolbarFormControl"});
            // 
            // dockPanel1
            // 
            this.dockPanel1.Controls.Add(this.dockPanel1_Container);
            this.dockPanel1.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.dockPanel1.ID = new Guid("7c4ac41f-0ce1-42c2-9f54-6caf3f827a17");
            this.dockPanel1.Location = new Point(0, 0);
            this.dockPanel1.Name = "dockPanel1";
            this.dockPanel1.OriginalSize = new Size(200, 200);
            this.dockPanel1.SavedDock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.dockPanel1.SavedIndex = 1;
            this.dockPanel1.Size = new Size(784, 461);
            this.dockPanel1.Text = "dockPanel1";
            this.dockPanel1.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Hidden;
            // 
            // dockPanel1_Container
            // 
            this.dockPanel1_Container.Location = new Point(0, 23);
            this.dockPanel1_Container.Name = "dockPanel1_Container";
            this.dockPanel1_Container.Size = new Size(784, 438);
            this.dockPanel1_Container.TabIndex = 0;
            // 
            // TableSchemaViewer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 462);
            this.Controls.Add(this.diagramControl1);
            this.IconOptions.ShowIcon = false;
            this.MinimizeBox = false;
            this.Name = "TableSchemaViewerForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Table Schema Viewer";
            this.Shown += TableSchemaViewerForm_Shown;
            ((System.ComponentModel.ISupportInitialize)(this.diagramDataBindingController1.TemplateDiagram)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.diagramDataBindingController1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.diagramControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager)).EndInit();
            this.dockPanel2.ResumeLayout(false);
            this.dockPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private DevExpress.XtraDiagram.DiagramDataBindingController diagramDataBindingController1;
        private DevExpress.XtraDiagram.Docking.PanAndZoomDockPanel panAndZoomDockPanel1;
        private DevExpress.XtraBars.Docking.DockManager dockManager;
        private DevExpress.XtraBars.Docking.DockPanel dockPanel1;
        private DevExpress.XtraBars.Docking.ControlContainer dockPanel1_Container;
        private DevExpress.XtraBars.Docking.DockPanel dockPanel2;
        private DevExpress.XtraBars.Docking.ControlContainer dockPanel2_Container;
        private DevExpress.XtraDiagram.DiagramControl diagramControl1;
        private DiagramList templateContainer;
        private DiagramContainer templateColumnContainer;
        private DiagramImage templateItemImage;
        private DiagramShape templateItemShape;
    }
}
