/*
 * Wraps a read-only, auto-columned BandedGridHost that fills the control, and forwards the grid's
 * item requests to the subscribers registered through AddChangedHandler. It also adds a watch
 * toggle to row context menus. That item appears only when the StateProvider's session options
 * enable it and the clicked row is a TravelingEntity. Clicking the item flips the entity's
 * connector state and activates the watch view. DataSource and StateProvider simply pass values
 * through, so they must be assigned before the grid shows data or offers the menu item.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Utils.Menu;
using App.Containers;
using App.Editors;
using App.Support2;
using Timeline;
using App.Resources;
using ElementListModel = Editing.ElementListModel;

namespace App.Dashboards
{
    internal class EntityStatesGrid : XtraUserControl
    {
        private BandedGridHost dataGridView;
        private ElementListModel stateProvider = null;
        private Action<object> objectRequested;
        private System.ComponentModel.IContainer components;

        public EntityStatesGrid()
        {
            this.InitializeComponent();
            // Both handlers are attached after InitializeComponent, because the grid host does not
            // exist before it runs.
            dataGridView.AddItemRequestedHandler(this.OnObjectRequest);
            dataGridView.AddPopupMenuShowingHandler(this.OnPopupMenuShowing);
        }

        private void OnObjectRequest(object sender, BandedGridHost.ItemArgs e)
        {
            this.RaiseObjectRequest(e.GetItem());
        }

        private void OnPopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            if (e.Menu != null && e.MenuType == GridMenuType.Row)
            {
                // The null-conditional chain makes a missing provider or session count as false,
                // so no menu item is added and nothing below can hit a null provider.
                if (stateProvider?.GetSession()?.Options().Use50pt2WatchWindow() ?? false)
                {
                    var entity = dataGridView.GetRow(e.HitInfo.RowHandle) as TravelingEntity;
                    if (entity != null)
                    {
                        // The current state is read once, when the menu is built, and captured by
                        // the click handler, which writes the opposite value; for example, a
                        // watched entity shows a checked item and becomes unwatched when it is
                        // clicked.
                        var watch = stateProvider.ContainsConnector(entity);

                        var menuItem = new DXMenuCheckItem(ImageResources.grid_ContextMenu_Watch, watch, ImageResources.ToggleWatchForObjectSmall,
                            (menuSender, args) =>
                            {
                                stateProvider.SetConnector(entity, !watch);
                                stateProvider.GetSession().ProjectTab().StaticViewContainer.ActivateWatchView(false);
                            });
                        ((DXSubMenuItem)e.Menu).Items.Add(menuItem);
                    }
                }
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataGridView = new BandedGridHost();
            this.SuspendLayout();
            // 
            // dorvetecDataGridView1
            // 
            this.dataGridView.AllowEditing = false;
            this.dataGridView.AutoFitColumns = true;
            this.dataGridView.AutoGenerateColumns = true;
            this.dataGridView.BoundDataSource = null;
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.FullRowSelect = true;
            this.dataGridView.Location = new System.Drawing.Point(0, 0);
            this.dataGridView.Name = "dorvetecDataGridView1";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.ShowEditingIcon = false;
            this.dataGridView.Size = new System.Drawing.Size(947, 226);
            this.dataGridView.TabIndex = 0;
            // 
            // EntityStatesGridView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView);
            this.Name = "EntityStatesGridView";
            this.Size = new System.Drawing.Size(947, 226);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Hidden from designer serialization so the bound data is never written into
        /// designer-generated code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object DataSource
        {
            get
            {
                return this.dataGridView.BoundDataSource;
            }
            set
            {
                this.dataGridView.BoundDataSource = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ElementListModel StateProvider
        {
            get
            {
                return this.stateProvider;
            }
            set
            {
                this.stateProvider = value;
            }
        }

        public void AddChangedHandler(Action<object> value)
        {
            // Lock-free subscribe: combine the delegate seen last, then install it only if the
            // field still holds that delegate; if another thread changed it in between,
            // CompareExchange returns the newer value and the loop retries, so concurrent
            // additions are not lost.
            Action<object> value2 = this.objectRequested;
            Action<object> value3;
            do
            {
                value3 = value2;
                Action<object> value4 = (Action<object>)Delegate.Combine(value3, value);
                value2 = System.Threading.Interlocked.CompareExchange(ref objectRequested, value4, value3);
            }
            while (value2 != value3);
        }

        /// <summary>
        /// Same retry loop as AddChangedHandler; Delegate.Remove leaves the list unchanged when the
        /// handler was never added.
        /// </summary>
        public void RemoveChangedHandler(Action<object> value)
        {
            Action<object> value2 = this.objectRequested;
            Action<object> value3;
            do
            {
                value3 = value2;
                Action<object> value4 = (Action<object>)Delegate.Remove(value3, value);
                value2 = System.Threading.Interlocked.CompareExchange(ref objectRequested, value4, value3);
            }
            while (value2 != value3);
        }

        private void RaiseObjectRequest(object request)
        {
            // Copy to a temporary variable to be thread-safe.
            var objectRequest = objectRequested;
            // With no subscribers the request is simply dropped.
            if (objectRequest != null)
                objectRequest(request);
        }
    }

}
