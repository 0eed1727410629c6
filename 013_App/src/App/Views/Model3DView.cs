/*
 * Shows a docked 3D view with a context menu of three items, each bound to a command. The
 * constructor builds the controls, then gives the command binder the project controller's
 * dispatcher. The menu's Opening handler stops the menu when the viewport is unavailable or busy.
 */
using Dorvetec.Subdermal;
using System.Windows.Forms;


namespace App.Views
{
    /// <summary>
    /// A control that displays a 3D view
    /// </summary>
    internal class Model3DView : DevExpress.XtraEditors.XtraUserControl
    {
        private System.ComponentModel.IContainer components;
        private App.Editors.CommandBinder commands;
        private System.Windows.Forms.ContextMenuStrip themeContextMenu;
        private System.Windows.Forms.ToolStripMenuItem lockMovementToolStripMenuItem;
        public Timeline.View3DControl view3D;
        private System.Windows.Forms.ToolStripMenuItem parentRotationChangesLocationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem parentRotationChangesOrientationToolStripMenuItem;

        public Model3DView( global::Commands.ProjectController editor )
        {
            // InitializeComponent creates the commands binder, so it must run before
            // CommandControl is set below.
            InitializeComponent();
            commands.CommandControl = editor.GetCommandDispatcher();
        }

        private void themeContextMenu_Opening( object sender, System.ComponentModel.CancelEventArgs e )
        {
            // A null Interaction counts as no active interaction, so the menu still opens.
            if( !view3D.ViewportWidth().IsAvailable() || ( view3D.ViewportWidth().Interaction != null && view3D.ViewportWidth().Interaction.IsActive() ) )
                e.Cancel = true;
        }

        protected override void Dispose( bool disposing )
        {
            // The components container owns the context menu and command binder, so disposing it
            // releases both.
            if( disposing && ( components != null ) ) components.Dispose();

            base.Dispose( disposing );
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.view3D = new Timeline.View3DControl();
            this.themeContextMenu = new System.Windows.Forms.ContextMenuStrip( this.components );
            this.lockMovementToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.parentRotationChangesLocationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.parentRotationChangesOrientationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.commands = new App.Editors.CommandBinder( this.components );
            this.themeContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // view3D
            // 
            this.view3D.AllowDrop = true;
            this.view3D.ContextMenuStrip = this.themeContextMenu;
            this.view3D.Dock = System.Windows.Forms.DockStyle.Fill;
            this.view3D.Location = new System.Drawing.Point( 0, 0 );
            this.view3D.Name = "view3D1";
            this.view3D.Size = new System.Drawing.Size( 716, 521 );
            this.view3D.TabIndex = 0;
            this.view3D.Text = "view3D1";
            // 
            // themeContextMenu
            // 
            this.themeContextMenu.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.lockMovementToolStripMenuItem,
            this.parentRotationChangesLocationToolStripMenuItem,
            this.parentRotationChangesOrientationToolStripMenuItem} );
            this.themeContextMenu.Name = "contextMenuStrip1";
            this.themeContextMenu.Size = new System.Drawing.Size( 269, 70 );
            this.themeContextMenu.Opening += new System.ComponentModel.CancelEventHandler( this.themeContextMenu_Opening );
            // 
            // lockMovementToolStripMenuItem
            // 
            this.lockMovementToolStripMenuItem.Image = global::App.Resources.ImageResources.LockEdits;
            this.lockMovementToolStripMenuItem.Name = "lockMovementToolStripMenuItem";
            this.commands.SetCommand( this.lockMovementToolStripMenuItem, Dorvetec.Subdermal.DorvetecCommand.LockEdits );
            this.lockMovementToolStripMenuItem.Size = new System.Drawing.Size( 268, 22 );
            this.lockMovementToolStripMenuItem.Text = "&Lock Edits";
            // 
            // parentRotationChangesLocationToolStripMenuItem
            // 
            this.parentRotationChangesLocationToolStripMenuItem.Image = global::App.Resources.ImageResources.ParentRotateChangesLocationSmall;
            this.parentRotationChangesLocationToolStripMenuItem.Name = "parentRotationChangesLocationToolStripMenuItem";
            this.commands.SetCommand( this.parentRotationChangesLocationToolStripMenuItem, Dorvetec.Subdermal.DorvetecCommand.ParentRotationChangesLocation );
            this.parentRotationChangesLocationToolStripMenuItem.Size = new System.Drawing.Size( 268, 22 );
            this.parentRotationChangesLocationToolStripMenuItem.Text = "Parent Rotation Changes Location";
            // 
            // parentRotationChangesOrientationToolStripMenuItem
            // 
            this.parentRotationChangesOrientationToolStripMenuItem.Image = global::App.Resources.ImageResources.ParentRotateChangesOrientationSmall;
            this.parentRotationChangesOrientationToolStripMenuItem.Name = "parentRotationChangesOrientationToolStripMenuItem";
            this.commands.SetCommand( this.parentRotationChangesOrientationToolStripMenuItem, Dorvetec.Subdermal.DorvetecCommand.ParentRotationChangesOrientation );
            this.parentRotationChangesOrientationToolStripMenuItem.Size = new System.Drawing.Size( 268, 22 );
            this.parentRotationChangesOrientationToolStripMenuItem.Text = "Parent Rotation Changes Orientation";
            // 
            // Model3DView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.view3D );
            this.Name = "Model3DView";
            this.Size = new System.Drawing.Size( 716, 521 );
            this.themeContextMenu.ResumeLayout( false );
            this.ResumeLayout( false );

        }
        #endregion
    }
}
