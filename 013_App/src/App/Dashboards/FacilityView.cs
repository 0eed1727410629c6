/*
 * Hosts a 3D facility view beside a library panel and a splitter, and gives the view a right-click
 * menu whose items the CommandBinder ties to DorvetecCommand values. The constructor links the
 * library panel to the 3D view and hands the binder the controller's command dispatcher. It hooks
 * UpdateLibraryVisibility to both the controller's view-refreshed event and Application.Idle, and
 * OnDisposing removes both hooks. Mouse events on the 3D view show a tooltip at the hovered point
 * and hide it once the pointer moves away.
 */
using App.Editors;
using Commands;
using Resources;
using Dorvetec.Subdermal;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Timeline;
using App.Resources;


namespace App.Dashboards
{
    internal class FacilityView : DevExpress.XtraEditors.XtraUserControl
    {


        /// <summary>
        /// Dispose disposes this container, and with it the DisposeNotifier that the constructor
        /// adds to carry OnDisposing.
        /// </summary>
        private IContainer components;
        public View3DControl Facility3DView;

        /// <summary>
        /// Starts far off screen so that the first hover never equals it, which lets the first
        /// tooltip lookup run.
        /// </summary>
        private System.Drawing.Point _lastHoverPoint = new System.Drawing.Point(-10000000, -100000000);
        /// <summary>
        /// Kept so OnDisposing can remove the handler that the constructor registers on this
        /// controller.
        /// </summary>
        private ProjectController _controller;

        public FacilityView(ProjectController projectController)
        {
            // Must run first, because it creates LibraryView, Facility3DView, commandBinder and
            // the menu that the following lines use.
            this.InitializeComponent();
            this.LibraryView.SetHostWindow(Facility3DView);
            this.commandBinder.Hrm = projectController.GetCommandDispatcher();

            _controller = projectController;
            _controller.AddViewRefreshed(new System.EventHandler(this.UpdateLibraryVisibility));

            // Application.Idle is static and outlives this control, so the handler must be removed
            // when the control is disposed.
            System.Windows.Forms.Application.Idle += new System.EventHandler(this.UpdateLibraryVisibility);
            components.Add(new DisposeNotifier(new Action<bool>(this.OnDisposing)));

            // Each separator is passed to commandBinder.A with the command of the item right after
            // it. For example, toolStripSeparator6 is followed by breakpointToolStripMenuItem, so
            // it gets BreakpointSet. The i + 1 bound skips a separator that is the last item in
            // the menu.
            for (int i = 0; i < contextMenuStrip1.Items.Count; i++)
            {
                ToolStripSeparator separator = contextMenuStrip1.Items[i] as ToolStripSeparator;
                if (separator != null && i + 1 < contextMenuStrip1.Items.Count)
                {
                    ToolStripItem followingButton = contextMenuStrip1.Items[i + 1];
                    DorvetecCommand buttonCommand = commandBinder.GetCommand(followingButton);
                    // default(DorvetecCommand) means the following item has no command, and the
                    // separator is left unbound.
                    if (buttonCommand != default(DorvetecCommand))
                        commandBinder.A(separator, buttonCommand);
                }
            }
        }

        /// <summary>
        /// Acts only when disposing is true. Removing both handlers stops the controller and the
        /// idle loop from calling into a disposed control.
        /// </summary>
        private void OnDisposing(bool disposing)
        {
            if (disposing)
            {
                // A new delegate removes the earlier one because delegates with the same target
                // and method compare equal.
                System.Windows.Forms.Application.Idle -= new System.EventHandler(this.UpdateLibraryVisibility);
                _controller.RemoveViewRefreshed(new System.EventHandler(this.UpdateLibraryVisibility));
            }
        }

        private bool _hasHovered = false;
        private Point _toolTipAnchor;

        /// <summary>
        /// Wired to MouseHover, not to a timer. WinForms raises MouseHover only once per entry into
        /// a control. Requesting hover tracking again here lets later pauses inside the 3D view
        /// raise it again.
        /// </summary>
        private void _hoverTimer_Tick(object sender, EventArgs e)
        {
            #region Updated Hover
            global::LibraryServices.NativeMethods.TrackMouseEventData trackMouseInfo = default(global::LibraryServices.NativeMethods.TrackMouseEventData);
            //set TRACKMOUSEEVENT flag on the hovered control
            //	  in this case flag is  TME_HOVER (0x00000001)
            //Needed set eventmask too
            trackMouseInfo.WindowHandle = ((Control)sender).Handle;
            trackMouseInfo.Flags = 1;
            // uint.MaxValue is the Win32 HOVER_DEFAULT value, so the system's default hover delay
            // applies.
            trackMouseInfo.HoverTime = uint.MaxValue;

            //size of TRACKMOUSEEVENT should be set
            //	  this is needed when using structures
            trackMouseInfo.Size = (UInt32)Marshal.SizeOf(trackMouseInfo);

            //All is set now - call it.-in winuser.h file
            global::LibraryServices.NativeMethods.TrackMouseEvent(ref trackMouseInfo);

            // Repeated hovers at the same screen point skip the lookup, so the same hint is not
            // shown again.
            if (_lastHoverPoint != System.Windows.Forms.Control.MousePosition)
            {
                _lastHoverPoint = System.Windows.Forms.Control.MousePosition;
                // MousePosition is in screen coordinates, so it is converted to the 3D view's
                // client coordinates before being passed to B.
                string toolTip = Facility3DView.ViewportWidth().B(Facility3DView.PointToClient(System.Windows.Forms.Control.MousePosition));
                // A null or empty result shows nothing and leaves _hasHovered unchanged.
                if (!String.IsNullOrEmpty(toolTip))
                {
                    DevExpress.Utils.ToolTipControllerShowEventArgs toolTipArgs = _toolTipController.CreateShowArgs();
                    toolTipArgs.ToolTip = toolTip;
                    toolTipArgs.SelectedObject = System.Windows.Forms.Control.MousePosition;
                    _toolTipController.ShowHint(toolTipArgs, System.Windows.Forms.Control.MousePosition);
                    _hasHovered = true;
                    // The screen point where the hint appeared; _hoverTimer_Click compares the
                    // pointer against it.
                    _toolTipAnchor = System.Windows.Forms.Control.MousePosition;
                }
            }
            #endregion
        }

        /// <summary>
        /// Hides the hint only while one is showing and the pointer is no longer on its anchor. A
        /// move event reported at the anchor point itself keeps the hint; a move of even one pixel
        /// hides it.
        /// </summary>
        private void _hoverTimer_Click()
        {
            if (_hasHovered && System.Windows.Forms.Control.MousePosition != _toolTipAnchor)
            {
                _toolTipController.HideHint();
                _hasHovered = false;
            }
        }

        private void _mouseMoveTimer_Event(object sender, MouseEventArgs e)
        {
            _hoverTimer_Click();
        }
 
        private void _hoverTimer_Leave(object sender, EventArgs e)
        {
            _hoverTimer_Click();
        }
 
        /// <summary>
        /// The menu opens only when ak() on the ViewportWidth() result is true and either Hun is
        /// null or Hun.ai() is false; otherwise opening is cancelled.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!Facility3DView.ViewportWidth().ak() || (Facility3DView.ViewportWidth().Hun != null && Facility3DView.ViewportWidth().Hun.ai()))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The library panel and splitter stay visible unless Hun exists and its v() reports a
        /// running active model. With Hun null they are shown. Visible is written only when it
        /// changes, because this runs on every idle pass.
        /// </summary>
        private void UpdateLibraryVisibility(object sender, System.EventArgs e)
        {
            bool visible = true;
            if (Facility3DView.ViewportWidth().Hun != null)
            {
                visible = !Facility3DView.ViewportWidth().Hun.v().IsActiveModelRunning();
            }
            if (LibraryView.Visible != visible)
            {
                LibraryView.Visible = visible;
            }
            if (splitterControl1.Visible != visible)
            {
                splitterControl1.Visible = visible;
            }
        }

        /// <summary>
        /// Disposing components also disposes the DisposeNotifier, the context menu, the tooltip
        /// controller and the binder created with this container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order of items in the AddRange call sets which item follows each separator, and the
        /// constructor relies on that pairing. Items given a single placeholder child become
        /// submenus; the placeholder is the only child created here. Facility3DView, docked Fill,
        /// is added to Controls before the top label, splitter and left library panel. In WinForms
        /// docking order this lets it take the space that remains after them. The tooltip's
        /// AutoPopDelay of 10000 ms keeps a hint up for 10 seconds. The gold label starts hidden
        /// and is passed to commandBinder.A with RunningPlan.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitterControl1 = new DevExpress.XtraEditors.SplitterControl();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lockMovementToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.externallyVisibleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.queueLineExternallyVisibleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveObjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveObjectPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveSelectedObjectsToLayerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveSelectedObjectsToLayerPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.parentRotationChangesLocationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.parentRotationChangesOrientationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.breakpointToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setWatchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openConsoleViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.trackWithCameraToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.changeStartingNodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.changeEndingNodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AddToNetworkMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.availableNetworksPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RemoveFromNetworkMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.currentNetworksPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.convertToTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.convertPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.createObjectFromThisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateObjectPropertyDefaultsFromThisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateDefinitionExternalViewFromThisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.setAsDefaultEntityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.bindToNewExternalNodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bindToNewExternalOutputNodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
            this.removeNodeAndJoinLinksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeNodeAndJoinLinksPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.addToNodeListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addToNodeListPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.addToObjectListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addToObjectListPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.addToTransporterListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addToTransporterListPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeFromListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeFromListPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.resizeInstanceToGraphicSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.applyExternalViewSymbolToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.listAnimationsOfActiveSymbolToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.createRouteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.createRoutePlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.showObjectDataListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.addLinksToPlacedNodesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addLinkstoPlacedNodesPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.gridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.snapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Facility3DView = new View3DControl();
            this._toolTipController = new DevExpress.Utils.ToolTipController(this.components);
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.LibraryView = new LibraryView();
            this.commandBinder = new CommandBinder(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();

            this.splitterControl1.Location = new System.Drawing.Point(122, 0);
            this.splitterControl1.Name = "splitterControl1";
            this.splitterControl1.Size = new System.Drawing.Size(10, 458);
            this.splitterControl1.TabIndex = 8;
            this.splitterControl1.TabStop = false;

            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameToolStripMenuItem,
            this.lockMovementToolStripMenuItem,
            this.externallyVisibleToolStripMenuItem,
            this.queueLineExternallyVisibleToolStripMenuItem,
            this.moveObjectToolStripMenuItem,
            this.moveSelectedObjectsToLayerToolStripMenuItem,
            this.parentRotationChangesLocationToolStripMenuItem,
            this.parentRotationChangesOrientationToolStripMenuItem,
            this.toolStripSeparator6,
            this.breakpointToolStripMenuItem,
            this.setWatchToolStripMenuItem,
            this.openConsoleViewToolStripMenuItem,
            this.toolStripSeparator12,
            this.trackWithCameraToolStripMenuItem,
            this.toolStripSeparator1,
            this.changeStartingNodeToolStripMenuItem,
            this.changeEndingNodeToolStripMenuItem,
            this.AddToNetworkMenuItem,
            this.RemoveFromNetworkMenuItem,
            this.toolStripSeparator2,
            this.convertToTypeToolStripMenuItem,
            this.toolStripSeparator3,
            this.createObjectFromThisToolStripMenuItem,
            this.updateObjectPropertyDefaultsFromThisToolStripMenuItem,
            this.updateDefinitionExternalViewFromThisToolStripMenuItem,
            this.toolStripSeparator4,
            this.setAsDefaultEntityToolStripMenuItem,
            this.toolStripSeparator5,
            this.bindToNewExternalNodeToolStripMenuItem,
            this.bindToNewExternalOutputNodeToolStripMenuItem,
            this.toolStripSeparator16,
            this.removeNodeAndJoinLinksToolStripMenuItem,
            this.toolStripSeparator13,
            this.addToNodeListToolStripMenuItem,
            this.toolStripSeparator14,
            this.addToObjectListToolStripMenuItem,
            this.toolStripSeparator15,
            this.addToTransporterListToolStripMenuItem,
            this.removeFromListToolStripMenuItem,
            this.toolStripSeparator9,
            this.resizeInstanceToGraphicSizeToolStripMenuItem,
            this.applyExternalViewSymbolToolStripMenuItem,
            this.listAnimationsOfActiveSymbolToolStripMenuItem,
            this.toolStripSeparator10,
            this.createRouteToolStripMenuItem,
            this.toolStripSeparator11,
            this.showObjectDataListToolStripMenuItem,
            this.toolStripSeparator8,
            this.addLinksToPlacedNodesToolStripMenuItem,
            this.toolStripSeparator7,
            this.gridToolStripMenuItem,
            this.snapToolStripMenuItem,
            this.deleteToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(301, 892);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);

            this.renameToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.RenameModel;
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.commandBinder.A(this.renameToolStripMenuItem, DorvetecCommand.RenameSelectedFacilityObject);
            this.renameToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.renameToolStripMenuItem.Text = "&Rename";
            
            this.lockMovementToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.LockEdits;
            this.lockMovementToolStripMenuItem.Name = "lockMovementToolStripMenuItem";
            this.commandBinder.A(this.lockMovementToolStripMenuItem, DorvetecCommand.LockEdits);
            this.lockMovementToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.lockMovementToolStripMenuItem.Text = "Lock Edits";

            this.externallyVisibleToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.ExternallyVisibleSmall();
            this.externallyVisibleToolStripMenuItem.Name = "externallyVisibleToolStripMenuItem";
            this.commandBinder.A(this.externallyVisibleToolStripMenuItem, DorvetecCommand.ShowInExternalView);
            this.externallyVisibleToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.externallyVisibleToolStripMenuItem.Text = "Externally Visible";

            this.queueLineExternallyVisibleToolStripMenuItem.Name = "queueLineExternallyVisibleQueueLine";
            this.commandBinder.A(this.queueLineExternallyVisibleToolStripMenuItem, DorvetecCommand.ShowQueueLineInExternalView);
            this.queueLineExternallyVisibleToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.queueLineExternallyVisibleToolStripMenuItem.Text = "Queue Line Externally Visible";

            this.moveObjectToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.moveObjectPlaceholderToolStripMenuItem});
            this.moveObjectToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.MoveObjectSmall;
            this.moveObjectToolStripMenuItem.Name = "moveObjectToolStripMenuItem";
            this.commandBinder.A(this.moveObjectToolStripMenuItem, DorvetecCommand.MoveObject);
            this.moveObjectToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.moveObjectToolStripMenuItem.Text = "Move Object";

            this.moveObjectPlaceholderToolStripMenuItem.Name = "moveObjectPlaceholderToolStripMenuItem";
            this.moveObjectPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
            this.moveObjectPlaceholderToolStripMenuItem.Text = "moveObjectPlaceholder";

            this.moveSelectedObjectsToLayerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.moveSelectedObjectsToLayerPlaceholderToolStripMenuItem});
            this.moveSelectedObjectsToLayerToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.MoveToLayerSmall;
            this.moveSelectedObjectsToLayerToolStripMenuItem.Name = "moveSelectedObjectsToLayerToolStripMenuItem";
            this.commandBinder.A(this.moveSelectedObjectsToLayerToolStripMenuItem, DorvetecCommand.BuildMenuForMoveSelectedObjectsToLayer);
            this.moveSelectedObjectsToLayerToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.moveSelectedObjectsToLayerToolStripMenuItem.Text = "Set Layer";

            this.moveSelectedObjectsToLayerPlaceholderToolStripMenuItem.Name = "moveSelectedObjectsToLayerPlaceholderToolStripMenuItemToolStripMenuItem";
            this.moveSelectedObjectsToLayerPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(292, 22);
            this.moveSelectedObjectsToLayerPlaceholderToolStripMenuItem.Text = "modeSelectedObjectsToLayerPlaceholder";

            this.parentRotationChangesLocationToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.ParentRotateChangesLocationSmall;
            this.parentRotationChangesLocationToolStripMenuItem.Name = "parentRotationChangesLocationToolStripMenuItem";
            this.commandBinder.A(this.parentRotationChangesLocationToolStripMenuItem, DorvetecCommand.ParentRotationChangesLocation);
            this.parentRotationChangesLocationToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.parentRotationChangesLocationToolStripMenuItem.Text = "Parent Rotation Changes Location";

            this.parentRotationChangesOrientationToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.ParentRotateChangesOrientationSmall;
            this.parentRotationChangesOrientationToolStripMenuItem.Name = "parentRotationChangesOrientationToolStripMenuItem";
            this.commandBinder.A(this.parentRotationChangesOrientationToolStripMenuItem, DorvetecCommand.ParentRotationChangesOrientation);
            this.parentRotationChangesOrientationToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.parentRotationChangesOrientationToolStripMenuItem.Text = "Parent Rotation Changes Orientation";

            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(297, 6);

            this.breakpointToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.BreakpointSmallImage;
            this.breakpointToolStripMenuItem.Name = "breakpointToolStripMenuItem";
            this.commandBinder.A(this.breakpointToolStripMenuItem, DorvetecCommand.BreakpointSet);
            this.breakpointToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.breakpointToolStripMenuItem.Text = "Breakpoint";

            this.setWatchToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.ToggleWatchForObjectSmall;
            this.setWatchToolStripMenuItem.Name = "setWatchToolStripMenuItem";
            this.commandBinder.A(this.setWatchToolStripMenuItem, DorvetecCommand.ToggleWatchForObject);
            this.setWatchToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.setWatchToolStripMenuItem.Text = "Watch";

            this.openConsoleViewToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.DashboardViewSmall;
            this.openConsoleViewToolStripMenuItem.Name = "openConsoleViewToolStripMenuItem";
            this.commandBinder.A(this.openConsoleViewToolStripMenuItem, DorvetecCommand.OpenDashboardViewOfInstance);
            this.openConsoleViewToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.openConsoleViewToolStripMenuItem.Text = "Open Console";

            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(297, 6);

            this.trackWithCameraToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.AddToTrackWithCameraListSmall;
            this.trackWithCameraToolStripMenuItem.Name = "trackWithCameraToolStripMenuItem";
            this.commandBinder.A(this.trackWithCameraToolStripMenuItem, DorvetecCommand.ToggleTrackWithCameraList);
            this.trackWithCameraToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.trackWithCameraToolStripMenuItem.Text = "&Trackable With Camera";

            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(297, 6);

            this.changeStartingNodeToolStripMenuItem.Name = "changeStartingNodeToolStripMenuItem";
            this.commandBinder.A(this.changeStartingNodeToolStripMenuItem, DorvetecCommand.ChangeToDifferentStartingNode);
            this.changeStartingNodeToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.changeStartingNodeToolStripMenuItem.Text = "Change Starting Node";

            this.changeEndingNodeToolStripMenuItem.Name = "changeEndingNodeToolStripMenuItem";
            this.commandBinder.A(this.changeEndingNodeToolStripMenuItem, DorvetecCommand.ChangeToDifferentEndingNode);
            this.changeEndingNodeToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.changeEndingNodeToolStripMenuItem.Text = "Change Ending Node";

            this.AddToNetworkMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.availableNetworksPlaceholderToolStripMenuItem});
            this.AddToNetworkMenuItem.Name = "addToNetworkToolStripMenuItem";
            this.AddToNetworkMenuItem.Size = new System.Drawing.Size(300, 22);
            this.AddToNetworkMenuItem.Text = "Add to Network";

            this.availableNetworksPlaceholderToolStripMenuItem.Name = "availableNetworksPlaceholderToolStripMenuItem";
            this.availableNetworksPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(232, 22);
            this.availableNetworksPlaceholderToolStripMenuItem.Text = "availableNetworksPlaceholder";

            this.RemoveFromNetworkMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.currentNetworksPlaceholderToolStripMenuItem});
            this.RemoveFromNetworkMenuItem.Name = "removeFromNetworkToolStripMenuItem";
            this.RemoveFromNetworkMenuItem.Size = new System.Drawing.Size(300, 22);
            this.RemoveFromNetworkMenuItem.Text = "Remove from Network";

            this.currentNetworksPlaceholderToolStripMenuItem.Name = "currentNetworksPlaceholderToolStripMenuItem";
            this.currentNetworksPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.currentNetworksPlaceholderToolStripMenuItem.Text = "currentNetworksPlaceholder";

            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(297, 6);

            this.convertToTypeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.convertPlaceholderToolStripMenuItem});
            this.convertToTypeToolStripMenuItem.Name = "convertToTypeToolStripMenuItem";
            this.commandBinder.A(this.convertToTypeToolStripMenuItem, DorvetecCommand.SelectDefinitionToReplaceInstance);
            this.convertToTypeToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.convertToTypeToolStripMenuItem.Text = "Convert To Type";

            this.convertPlaceholderToolStripMenuItem.Name = "convertPlaceholderToolStripMenuItem";
            this.convertPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.convertPlaceholderToolStripMenuItem.Text = "convertPlaceholder";

            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(297, 6);

            this.createObjectFromThisToolStripMenuItem.Name = "createObjectFromThisToolStripMenuItem";
            this.commandBinder.A(this.createObjectFromThisToolStripMenuItem, DorvetecCommand.ReplaceInstanceWithDefinitionFromInstance);
            this.createObjectFromThisToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.createObjectFromThisToolStripMenuItem.Text = "Create Object From This";

            this.updateObjectPropertyDefaultsFromThisToolStripMenuItem.Name = "updateObjectPropertyDefaultsFromThisToolStripMenuItem";
            this.commandBinder.A(this.updateObjectPropertyDefaultsFromThisToolStripMenuItem, DorvetecCommand.UpdateDefinitionPropertyDefaultsFromInstance);
            this.updateObjectPropertyDefaultsFromThisToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.updateObjectPropertyDefaultsFromThisToolStripMenuItem.Text = "Update Object Property Defaults From This";

            this.updateDefinitionExternalViewFromThisToolStripMenuItem.Name = "updateDefinitionExternalViewFromThisToolStripMenuItem";
            this.commandBinder.A(this.updateDefinitionExternalViewFromThisToolStripMenuItem, DorvetecCommand.UpdateDefinitionExternalViewFromInstance);
            this.updateDefinitionExternalViewFromThisToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.updateDefinitionExternalViewFromThisToolStripMenuItem.Text = "Update Object External View From This";

            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(297, 6);

            this.setAsDefaultEntityToolStripMenuItem.Name = "setAsDefaultEntityToolStripMenuItem";
            this.commandBinder.A(this.setAsDefaultEntityToolStripMenuItem, DorvetecCommand.SetAsDefaultEntity);
            this.setAsDefaultEntityToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.setAsDefaultEntityToolStripMenuItem.Text = "Set As Default Entity";

            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(297, 6);

            this.bindToNewExternalNodeToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.BindToInputNodeSmall;
            this.bindToNewExternalNodeToolStripMenuItem.Name = "bindToNewExternalNodeToolStripMenuItem";
            this.commandBinder.A(this.bindToNewExternalNodeToolStripMenuItem, DorvetecCommand.BindToExternalInputNode);
            this.bindToNewExternalNodeToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.bindToNewExternalNodeToolStripMenuItem.Text = "Bind to New External Input Node";

            this.bindToNewExternalOutputNodeToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.BindToOutputNodeSmall;
            this.bindToNewExternalOutputNodeToolStripMenuItem.Name = "bindToNewExternalOutputNodeToolStripMenuItem";
            this.commandBinder.A(this.bindToNewExternalOutputNodeToolStripMenuItem, DorvetecCommand.BindToExternalOutputNode);
            this.bindToNewExternalOutputNodeToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.bindToNewExternalOutputNodeToolStripMenuItem.Text = "Bind to New External Output Node";

            this.toolStripSeparator16.Name = "toolStripSeparator16";
            this.toolStripSeparator16.Size = new System.Drawing.Size(297, 6);

            this.removeNodeAndJoinLinksToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeNodeAndJoinLinksPlaceholderToolStripMenuItem});
            this.removeNodeAndJoinLinksToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.Remove;
            this.removeNodeAndJoinLinksToolStripMenuItem.Name = "removeNodeAndJoinLinksToolStripMenuItem";
            this.commandBinder.A(this.removeNodeAndJoinLinksToolStripMenuItem, DorvetecCommand.ChooseRemoveNodeAndJoinLinks);
            this.removeNodeAndJoinLinksToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.removeNodeAndJoinLinksToolStripMenuItem.Text = "Remove Node and Join Links";

            this.removeNodeAndJoinLinksPlaceholderToolStripMenuItem.Name = "removeNodeAndJoinLinksPlaceholderToolStripMenuItem";
            this.removeNodeAndJoinLinksPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(275, 22);
            this.removeNodeAndJoinLinksPlaceholderToolStripMenuItem.Text = "removeNodeAndJoinLinksPlaceholder";

            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(297, 6);

            this.addToNodeListToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToNodeListPlaceholderToolStripMenuItem});
            this.addToNodeListToolStripMenuItem.Name = "addToNodeListToolStripMenuItem";
            this.commandBinder.A(this.addToNodeListToolStripMenuItem, DorvetecCommand.BuildMenuForAddToNodeList);
            this.addToNodeListToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.addToNodeListToolStripMenuItem.Text = "Add to Node List";

            this.addToNodeListPlaceholderToolStripMenuItem.Name = "addToNodeListPlaceholderToolStripMenuItem";
            this.addToNodeListPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.addToNodeListPlaceholderToolStripMenuItem.Text = "addToNodeListPlaceholder";

            this.toolStripSeparator14.Name = "toolStripSeparator14";
            this.toolStripSeparator14.Size = new System.Drawing.Size(297, 6);

            this.addToObjectListToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToObjectListPlaceholderToolStripMenuItem});
            this.addToObjectListToolStripMenuItem.Name = "addToObjectListToolStripMenuItem";
            this.commandBinder.A(this.addToObjectListToolStripMenuItem, DorvetecCommand.BuildMenuForAddToObjectList);
            this.addToObjectListToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.addToObjectListToolStripMenuItem.Text = "Add to Object List";

            this.addToObjectListPlaceholderToolStripMenuItem.Name = "addToObjectListPlaceholderToolStripMenuItem";
            this.addToObjectListPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.addToObjectListPlaceholderToolStripMenuItem.Text = "addToObjectListPlaceholder";

            this.toolStripSeparator15.Name = "toolStripSeparator15";
            this.toolStripSeparator15.Size = new System.Drawing.Size(297, 6);

            this.addToTransporterListToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToTransporterListPlaceholderToolStripMenuItem});
            this.addToTransporterListToolStripMenuItem.Name = "addToTransporterListToolStripMenuItem";
            this.commandBinder.A(this.addToTransporterListToolStripMenuItem, DorvetecCommand.BuildMenuForAddToTransporterList);
            this.addToTransporterListToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.addToTransporterListToolStripMenuItem.Text = "Add to Transporter List";


            this.addToTransporterListPlaceholderToolStripMenuItem.Name = "addToTransporterListPlaceholderToolStripMenuItem";
            this.addToTransporterListPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(247, 22);
            this.addToTransporterListPlaceholderToolStripMenuItem.Text = "addToTransporterListPlaceholder";
            
            this.removeFromListToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeFromListPlaceholderToolStripMenuItem});
            this.removeFromListToolStripMenuItem.Name = "removeFromListToolStripMenuItem";
            this.commandBinder.A(this.removeFromListToolStripMenuItem, DorvetecCommand.BuildMenuForRemoveFromList);
            this.removeFromListToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.removeFromListToolStripMenuItem.Text = "Remove from List";

            this.removeFromListPlaceholderToolStripMenuItem.Name = "removeFromListPlaceholderToolStripMenuItem";
            this.removeFromListPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.removeFromListPlaceholderToolStripMenuItem.Text = "removeFromListPlaceholder";
            
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(297, 6);

            this.resizeInstanceToGraphicSizeToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.ResizeInstanceToGraphicSizeSmall;
            this.resizeInstanceToGraphicSizeToolStripMenuItem.Name = "resizeInstanceToGraphicSizeToolStripMenuItem";
            this.commandBinder.A(this.resizeInstanceToGraphicSizeToolStripMenuItem, DorvetecCommand.ResizeInstanceToGraphicSize);
            this.resizeInstanceToGraphicSizeToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.resizeInstanceToGraphicSizeToolStripMenuItem.Text = "Resize To Graphic Size";

            this.applyExternalViewSymbolToolStripMenuItem.Name = "applyExternalViewSymbolToolStripMenuItem";
            this.commandBinder.A(this.applyExternalViewSymbolToolStripMenuItem, DorvetecCommand.ResetActiveSymbolToExternal);
            this.applyExternalViewSymbolToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.applyExternalViewSymbolToolStripMenuItem.Text = "Apply External View Symbol";

            this.listAnimationsOfActiveSymbolToolStripMenuItem.Name = "listAnimationsOfActiveSymbolToolStripMenuItem";
            this.commandBinder.A(this.listAnimationsOfActiveSymbolToolStripMenuItem, DorvetecCommand.ListActiveSymbolAnimations);
            this.listAnimationsOfActiveSymbolToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.listAnimationsOfActiveSymbolToolStripMenuItem.Text = "List Animations of Active Symbol";

            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(297, 6);

            this.createRouteToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createRoutePlaceholderToolStripMenuItem});
            this.createRouteToolStripMenuItem.Name = "createRouteToolStripMenuItem";
            this.commandBinder.A(this.createRouteToolStripMenuItem, DorvetecCommand.CreateLinkByRouteBetweenSelectedNodes);
            this.createRouteToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.createRouteToolStripMenuItem.Text = "Create Route";

            this.createRoutePlaceholderToolStripMenuItem.Name = "createRoutePlaceholderToolStripMenuItem";
            this.createRoutePlaceholderToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.createRoutePlaceholderToolStripMenuItem.Text = "createRoutePlaceholder";

            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(297, 6);

            this.showObjectDataListToolStripMenuItem.Name = "showObjectDataListToolStripMenuItem";
            this.commandBinder.A(this.showObjectDataListToolStripMenuItem, DorvetecCommand.ShowObjectDataList);
            this.showObjectDataListToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.showObjectDataListToolStripMenuItem.Text = "Object Property Spreadsheet...";

            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(297, 6);

            this.addLinksToPlacedNodesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addLinkstoPlacedNodesPlaceholderToolStripMenuItem});
            this.addLinksToPlacedNodesToolStripMenuItem.Name = "addLinksToPlacedNodesToolStripMenuItem";
            this.commandBinder.A(this.addLinksToPlacedNodesToolStripMenuItem, DorvetecCommand.CreateLinksBetweenPlacedNodesSelection);
            this.addLinksToPlacedNodesToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.addLinksToPlacedNodesToolStripMenuItem.Text = "Add Links to Placed Nodes";

            this.addLinkstoPlacedNodesPlaceholderToolStripMenuItem.Name = "addLinkstoPlacedNodesPlaceholderToolStripMenuItem";
            this.addLinkstoPlacedNodesPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(263, 22);
            this.addLinkstoPlacedNodesPlaceholderToolStripMenuItem.Text = "addLinkstoPlacedNodesPlaceholder";

            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(297, 6);

            this.gridToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.ShowGridSmall();
            this.gridToolStripMenuItem.Name = "gridToolStripMenuItem";
            this.commandBinder.A(this.gridToolStripMenuItem, DorvetecCommand.ViewGrid);
            this.gridToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.gridToolStripMenuItem.Text = "Grid";

            this.snapToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.SnapToGridSmall();
            this.snapToolStripMenuItem.Name = "snapToolStripMenuItem";
            this.commandBinder.A(this.snapToolStripMenuItem, DorvetecCommand.SnapToGrid);
            this.snapToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.snapToolStripMenuItem.Text = "Snap";

            this.deleteToolStripMenuItem.Image = (System.Drawing.Image)ImageResources.Delete12x12;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.commandBinder.A(this.deleteToolStripMenuItem, DorvetecCommand.DeleteSelectedObject);
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.deleteToolStripMenuItem.Text = "&Delete";

            
            this.Facility3DView.AllowDrop = true;
            this.Facility3DView.ContextMenuStrip = this.contextMenuStrip1;
            this.Facility3DView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Facility3DView.Location = new System.Drawing.Point(132, 21);
            this.Facility3DView.Name = "facility3dView";
            this.Facility3DView.Size = new System.Drawing.Size(591, 437);
            this.Facility3DView.TabIndex = 9;
            this.Facility3DView.MouseLeave += new System.EventHandler(this._hoverTimer_Leave);
            this.Facility3DView.MouseHover += new System.EventHandler(this._hoverTimer_Tick);
            this.Facility3DView.MouseMove += new System.Windows.Forms.MouseEventHandler(this._mouseMoveTimer_Event);

            this._toolTipController.Appearance.Options.UseTextOptions = true;
            this._toolTipController.Appearance.TextOptions.HotkeyPrefix = DevExpress.Utils.HKeyPrefix.None;
            this._toolTipController.AutoPopDelay = 10000; 

            this.labelControl1.Appearance.BackColor = System.Drawing.Color.Gold;
            this.labelControl1.Appearance.Options.UseBackColor = true;
            this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelControl1.Location = new System.Drawing.Point(132, 0);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Padding = new System.Windows.Forms.Padding(4);
            this.commandBinder.A(this.labelControl1, DorvetecCommand.RunningPlan);
            this.labelControl1.Size = new System.Drawing.Size(591, 21);
            this.labelControl1.TabIndex = 10;
            this.labelControl1.Text = "This model is currently running in operational planning mode.";
            this.labelControl1.Visible = false;

            this.LibraryView.Dock = System.Windows.Forms.DockStyle.Left;
            this.LibraryView.Location = new System.Drawing.Point(0, 0);
            this.LibraryView.Name = "libraryView";
            this.LibraryView.Size = new System.Drawing.Size(122, 458);
            this.LibraryView.TabIndex = 5;
 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Facility3DView);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.splitterControl1);
            this.Controls.Add(this.LibraryView);
            this.Name = "FacilityView";
            this.Size = new System.Drawing.Size(723, 458);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private DevExpress.XtraEditors.SplitterControl splitterControl1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem renameToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveObjectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveObjectPlaceholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveSelectedObjectsToLayerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveSelectedObjectsToLayerPlaceholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem parentRotationChangesLocationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem parentRotationChangesOrientationToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem breakpointToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setWatchToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openConsoleViewToolStripMenuItem;
        /// <summary>
        /// Public, and unlike most menu items here it is not passed to commandBinder.A in
        /// InitializeComponent. The same holds for RemoveFromNetworkMenuItem.
        /// </summary>
        public System.Windows.Forms.ToolStripMenuItem AddToNetworkMenuItem;
        private System.Windows.Forms.ToolStripMenuItem availableNetworksPlaceholderToolStripMenuItem;
        public System.Windows.Forms.ToolStripMenuItem RemoveFromNetworkMenuItem;
        private System.Windows.Forms.ToolStripMenuItem currentNetworksPlaceholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem convertToTypeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem convertPlaceholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem createObjectFromThisToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem updateObjectPropertyDefaultsFromThisToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem updateDefinitionExternalViewFromThisToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setAsDefaultEntityToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem snapToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gridToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showObjectDataListToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem lockMovementToolStripMenuItem;
        private DevExpress.Utils.ToolTipController _toolTipController;
        private System.Windows.Forms.ToolStripMenuItem resizeInstanceToGraphicSizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem externallyVisibleToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem trackWithCameraToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem queueLineExternallyVisibleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem changeStartingNodeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem changeEndingNodeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripMenuItem addToNodeListToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addToNodeListPlaceholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripMenuItem createRouteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem createRoutePlaceholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addLinksToPlacedNodesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addLinkstoPlacedNodesPlaceholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
        private System.Windows.Forms.ToolStripMenuItem addToObjectListToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addToObjectListPlaceholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator15;
        private System.Windows.Forms.ToolStripMenuItem addToTransporterListToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addToTransporterListPlaceholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeFromListToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeFromListPlaceholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bindToNewExternalNodeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bindToNewExternalOutputNodeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator16;
        private System.Windows.Forms.ToolStripMenuItem removeNodeAndJoinLinksToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeNodeAndJoinLinksPlaceholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem applyExternalViewSymbolToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem listAnimationsOfActiveSymbolToolStripMenuItem;
        /// <summary>
        /// Public field; the constructor calls SetHostWindow on it with Facility3DView.
        /// </summary>
        public LibraryView LibraryView;
        private CommandBinder commandBinder;
        private DevExpress.XtraEditors.LabelControl labelControl1;
    }
}
