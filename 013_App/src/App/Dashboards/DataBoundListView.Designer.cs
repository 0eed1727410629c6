using System.Windows.Forms;

namespace App.Dashboards
{
    internal partial class DataBoundListView
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.BindingSource bindingSource;
        private DevExpress.XtraEditors.LabelControl userNotificationLabel;
        private DevExpress.XtraGrid.GridControl gridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView;
        private DevExpress.Utils.ToolTipController toolTipController;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            bindingSource = new System.Windows.Forms.BindingSource(components);
            userNotificationLabel = new DevExpress.XtraEditors.LabelControl();
            gridControl = new DevExpress.XtraGrid.GridControl();
            gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolTipController = new DevExpress.Utils.ToolTipController(components);
            ((System.ComponentModel.ISupportInitialize)bindingSource).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridControl).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridView).BeginInit();
            SuspendLayout();
            // 
            // userNotificationLabel
            // 
            userNotificationLabel.Appearance.Options.UseTextOptions = true;
            userNotificationLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            userNotificationLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            userNotificationLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            userNotificationLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            userNotificationLabel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            userNotificationLabel.Dock = DockStyle.Fill;
            userNotificationLabel.Location = new System.Drawing.Point(0, 0);
            userNotificationLabel.Name = "userNotificationLabel";
            userNotificationLabel.Size = new System.Drawing.Size(667, 519);
            userNotificationLabel.TabIndex = 1;
            // 
            // gridControl
            // 
            gridControl.Dock = DockStyle.Fill;
            gridControl.Location = new System.Drawing.Point(0, 0);
            gridControl.MainView = gridView;
            gridControl.Name = "gridControl";
            gridControl.Size = new System.Drawing.Size(667, 519);
            gridControl.TabIndex = 2;
            gridControl.ToolTipController = toolTipController;
            gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView });
            // 
            // gridView
            // 
            gridView.GridControl = gridControl;
            gridView.GroupFormat = "{1}";
            gridView.LevelIndent = 0;
            gridView.Name = "gridView";
            gridView.OptionsBehavior.AutoExpandAllGroups = true;
            gridView.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.Click;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ShowHorizontalLines = DevExpress.Utils.DefaultBoolean.False;
            gridView.OptionsView.ShowIndicator = false;
            gridView.OptionsView.ShowVerticalLines = DevExpress.Utils.DefaultBoolean.False;
            gridView.CustomDrawCell += gridView_CustomDrawCell;
            gridView.SelectionChanged += gridView_SelectionChanged;
            gridView.ShowingEditor += gridView_ShowingEditor;
            gridView.ShownEditor += gridView_ShownEditor;
            gridView.FocusedRowChanged += gridView_FocusedRowChanged;
            gridView.CustomColumnSort += gridView_CustomColumnSort;
            gridView.CustomColumnDisplayText += gridView_CustomColumnDisplayText;
            gridView.DoubleClick += gridView_DoubleClick;
            gridView.GotFocus += GridView_GotFocus;
            gridView.ValidatingEditor += gridView_ValidatingEditor;
            // 
            // DataBoundListView
            // 
            toolTipController.Appearance.Options.UseTextOptions = true;
            toolTipController.Appearance.TextOptions.HotkeyPrefix = DevExpress.Utils.HKeyPrefix.Show;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(gridControl);
            Controls.Add(userNotificationLabel);
            Name = "DataBoundListView";
            Size = new System.Drawing.Size(667, 519);
            ((System.ComponentModel.ISupportInitialize)bindingSource).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridControl).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridView).EndInit();
            ResumeLayout(false);
        }
    }
}
