using System.Windows.Forms;
using App.Dashboards;
using App.Resources;

namespace App.Editors
{
    partial class TokensView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TokensView));
            this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            this.tokenListView = new DataBoundListView();
            this.tokensMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deletToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.largeImageList = new System.Windows.Forms.ImageList(this.components);
            this.smallImageList = new System.Windows.Forms.ImageList(this.components);
            this.stateImageList = new System.Windows.Forms.ImageList(this.components);
            this.stateListView = new DataBoundListView();
            this.tokenStatesMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.renameToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.subdermalLinker = new CommandBinder(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel1)).BeginInit();
            this.splitContainerControl1.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel2)).BeginInit();
            this.splitContainerControl1.Panel2.SuspendLayout();
            this.splitContainerControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tokenListView)).BeginInit();
            this.tokensMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stateListView)).BeginInit();
            this.tokenStatesMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerControl1
            // 
            resources.ApplyResources(this.splitContainerControl1, "splitContainerControl1");
            this.splitContainerControl1.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainerControl1.Horizontal = false;
            this.splitContainerControl1.Name = "splitContainerControl1";
            // 
            // splitContainerControl1.Panel1
            // 
            this.splitContainerControl1.Panel1.Controls.Add(this.tokenListView);
            resources.ApplyResources(this.splitContainerControl1.Panel1, "splitContainerControl1.Panel1");
            // 
            // splitContainerControl1.Panel2
            // 
            this.splitContainerControl1.Panel2.Controls.Add(this.stateListView);
            resources.ApplyResources(this.splitContainerControl1.Panel2, "splitContainerControl1.Panel2");
            this.splitContainerControl1.SplitterPosition = 233;
            // 
            // tokenListView
            // 
            this.tokenListView.ContextMenuStrip = this.tokensMenu;
            this.tokenListView.DataMember = null;
            this.tokenListView.DataSource = null;
            resources.ApplyResources(this.tokenListView, "tokenListView");
            this.tokenListView.GroupFieldName = null;
            this.tokenListView.SortKeyFieldName = null;
            this.tokenListView.IconIndexFieldName = null;
            this.tokenListView.ImageFieldName = null;
            this.tokenListView.IconImages = this.largeImageList;
            this.tokenListView.Name = "tokenListView";
            this.tokenListView.PrimaryFieldName = null;
            this.tokenListView.SecondaryIconImages = this.smallImageList;
            this.tokenListView.FlagIndexFieldName = null;
            this.tokenListView.FlagImages = this.stateImageList;
            this.tokenListView.NotificationText = "To add a new custom token, click the Add Token button. You can then add states to" +
    " your custom token.";
            this.tokenListView.AddFocusedRowHandler(new System.EventHandler<ValueEventArgs>(this.OnTokenEditing));
            this.tokenListView.AddValueValidatingHandler(new System.EventHandler<ValueEventArgs>(this.OnRenameToken));
            this.tokenListView.AddFocusedRowHandler(new System.EventHandler(this.OnTokenSelectionChanged));
            // 
            // tokensMenu
            // 
            this.tokensMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameToolStripMenuItem,
            this.deletToolStripMenuItem});
            this.tokensMenu.Name = "tokensMenu";
            resources.ApplyResources(this.tokensMenu, "tokensMenu");
            this.tokensMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnOpeningTokenMenu);
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.Image = ImageResources.RenameModel;
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.subdermalLinker.SetDorvetecCommand(this.renameToolStripMenuItem, Dorvetec.Subdermal.DorvetecCommand.RenameToken);
            resources.ApplyResources(this.renameToolStripMenuItem, "renameToolStripMenuItem");
            // 
            // deletToolStripMenuItem
            // 
            this.deletToolStripMenuItem.Image = ImageResources.Remove;
            this.deletToolStripMenuItem.Name = "deletToolStripMenuItem";
            this.subdermalLinker.SetDorvetecCommand(this.deletToolStripMenuItem, Dorvetec.Subdermal.DorvetecCommand.RemoveToken);
            resources.ApplyResources(this.deletToolStripMenuItem, "deletToolStripMenuItem");
            // 
            // largeImageList
            // 
            this.largeImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.largeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("largeImageList.ImageStream")));
            this.largeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.largeImageList.Images.SetKeyName(0, "DiscreteStateLarge.png");
            this.largeImageList.Images.SetKeyName(1, "LevelStateLarge.png");
            this.largeImageList.Images.SetKeyName(2, "ContinuousStateLarge.png");
            this.largeImageList.Images.SetKeyName(3, "DirectedStateLarge.png");
            this.largeImageList.Images.SetKeyName(4, "SizeStateLarge.png");
            this.largeImageList.Images.SetKeyName(5, "QueueStateLarge.png");
            this.largeImageList.Images.SetKeyName(6, "TokenLarge.png");
            this.largeImageList.Images.SetKeyName(7, "TokenLarge.png");
            this.largeImageList.Images.SetKeyName(8, "TokenLarge.png");
            this.largeImageList.Images.SetKeyName(9, "ListStateLarge.png");
            this.largeImageList.Images.SetKeyName(10, "DateTimeStateLarge.png");
            this.largeImageList.Images.SetKeyName(11, "StringStateLarge.png");
            this.largeImageList.Images.SetKeyName(12, "IntegerStateLarge.png");
            this.largeImageList.Images.SetKeyName(13, "BooleanStateLarge.png");
            this.largeImageList.Images.SetKeyName(14, "ElementReferenceStateLarge.png");
            this.largeImageList.Images.SetKeyName(15, "ObjectReferenceStateLarge.png");
            this.largeImageList.Images.SetKeyName(16, "TokenLarge.png");
            this.largeImageList.Images.SetKeyName(17, "TokenLarge.png");
            this.largeImageList.Images.SetKeyName(18, "TokenLarge.png");
            this.largeImageList.Images.SetKeyName(19, "TokenLarge.png");
            this.largeImageList.Images.SetKeyName(20, "ListReferenceStateLarge.png");
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.smallImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("smallImageList.ImageStream")));
            this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.smallImageList.Images.SetKeyName(0, "DiscreteStateSmall.png");
            this.smallImageList.Images.SetKeyName(1, "LevelStateSmall.png");
            this.smallImageList.Images.SetKeyName(2, "ContinuousStateSmall.png");
            this.smallImageList.Images.SetKeyName(3, "DirectedStateSmall.png");
            this.smallImageList.Images.SetKeyName(4, "SizeStateSmall.png");
            this.smallImageList.Images.SetKeyName(5, "QueueStateSmall.png");
            this.smallImageList.Images.SetKeyName(6, "TokenSmall.png");
            this.smallImageList.Images.SetKeyName(7, "TokenSmall.png");
            this.smallImageList.Images.SetKeyName(8, "TokenSmall.png");
            this.smallImageList.Images.SetKeyName(9, "ListStateSmall.png");
            this.smallImageList.Images.SetKeyName(10, "DateTimeStateSmall.png");
            this.smallImageList.Images.SetKeyName(11, "StringStateSmall.png");
            this.smallImageList.Images.SetKeyName(12, "IntegerStateSmall.png");
            this.smallImageList.Images.SetKeyName(13, "BooleanStateSmall.png");
            this.smallImageList.Images.SetKeyName(14, "ElementReferenceStateSmall.png");
            this.smallImageList.Images.SetKeyName(15, "ObjectReferenceStateSmall.png");
            this.smallImageList.Images.SetKeyName(16, "TokenSmall.png");
            this.smallImageList.Images.SetKeyName(17, "TokenSmall.png");
            this.smallImageList.Images.SetKeyName(18, "TokenSmall.png");
            this.smallImageList.Images.SetKeyName(19, "TokenSmall.png");
            this.smallImageList.Images.SetKeyName(20, "ListReferenceStateSmall.png");
            this.smallImageList.Images.SetKeyName(21, "ScheduleSmall.png");
            this.smallImageList.Images.SetKeyName(22, "StockQuantReferenceStateSmall.png");
            this.smallImageList.Images.SetKeyName(23, "StockReservationReferenceStateSmall.png");
            this.stateImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.stateImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stateImageList.ImageStream")));
            this.stateImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.stateImageList.Images.SetKeyName(0, "EmptyStateImage.png");
            this.stateImageList.Images.SetKeyName(1, "InheritedStateImage.png");
            // 
            // stateListView
            // 
            this.stateListView.ContextMenuStrip = this.tokenStatesMenu;
            this.stateListView.DataMember = null;
            this.stateListView.DataSource = null;
            resources.ApplyResources(this.stateListView, "stateListView");
            this.stateListView.GroupFieldName = null;
            this.stateListView.SortKeyFieldName = null;
            this.stateListView.IconIndexFieldName = null;
            this.stateListView.ImageFieldName = null;
            this.stateListView.IconImages = this.largeImageList;
            this.stateListView.Name = "stateListView";
            this.stateListView.PrimaryFieldName = null;
            this.stateListView.SecondaryIconImages = this.smallImageList;
            this.stateListView.FlagIndexFieldName = null;
            this.stateListView.FlagImages = this.stateImageList;
            this.stateListView.NotificationText = "To edit the states of a token, select one from the list above. The states of that" +
    " token will then be displayed here.";
            this.stateListView.AddFocusedRowHandler(new System.EventHandler<ValueEventArgs>(this.OnTokenStateEditing));
            this.stateListView.AddValueValidatingHandler(new System.EventHandler<ValueEventArgs>(this.OnRenameTokenState));
            this.stateListView.AddFocusedRowHandler(new System.EventHandler(this.OnTokenStateSelectionChanged));
            // 
            // tokenStatesMenu
            // 
            this.tokenStatesMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameToolStripMenuItem1,
            this.deleteToolStripMenuItem});
            this.tokenStatesMenu.Name = "tokenStatesMenu";
            resources.ApplyResources(this.tokenStatesMenu, "tokenStatesMenu");
            this.tokenStatesMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnOpeningTokenStatesMenu);
            // 
            // renameToolStripMenuItem1
            // 
            this.renameToolStripMenuItem1.Image = ImageResources.RenameModel;
            this.renameToolStripMenuItem1.Name = "renameToolStripMenuItem1";
            this.subdermalLinker.SetDorvetecCommand(this.renameToolStripMenuItem1, Dorvetec.Subdermal.DorvetecCommand.RenameTokenState);
            resources.ApplyResources(this.renameToolStripMenuItem1, "renameToolStripMenuItem1");
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Image = ImageResources.Remove;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.subdermalLinker.SetDorvetecCommand(this.deleteToolStripMenuItem, Dorvetec.Subdermal.DorvetecCommand.RemoveTokenState);
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            // 
            // TokensView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerControl1);
            this.Name = "TokensView";
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel1)).EndInit();
            this.splitContainerControl1.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel2)).EndInit();
            this.splitContainerControl1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
            this.splitContainerControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tokenListView)).EndInit();
            this.tokensMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.stateListView)).EndInit();
            this.tokenStatesMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
        private DataBoundListView tokenListView;
        private DataBoundListView stateListView;
        private ImageList largeImageList;
        private ImageList smallImageList;
        private ImageList stateImageList;
        private ContextMenuStrip tokensMenu;
        private ContextMenuStrip tokenStatesMenu;
        private ToolStripMenuItem renameToolStripMenuItem;
        private ToolStripMenuItem deletToolStripMenuItem;
        private ToolStripMenuItem renameToolStripMenuItem1;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private CommandBinder subdermalLinker;
    }
}
