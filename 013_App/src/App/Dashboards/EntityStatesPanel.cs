/*
 * Shows the entity states of the current selection in an EntityStatesGrid. The grid is bound to a
 * SelectionSynchronizer's filtered items, and the grid is shown and enabled or hidden and disabled
 * as the synchronizer's model host raises selected and deselected events. Object requests from the
 * grid become SelectObject calls on the synchronizer, so picking a row changes the shared
 * selection. Assigning StatesSource moves the event subscriptions from the old synchronizer to the
 * new one, and Dispose removes those of the current one. SetStateProvider only hands the model on
 * to the grid.
 */
using DevExpress.XtraEditors;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.ListViews;
using App.Support2;
using ElementListModel = Editing.ElementListModel;

namespace App.Dashboards
{
    internal class EntityStatesPanel : XtraUserControl
    {
        private SelectionSynchronizer selection;
        private System.ComponentModel.IContainer components;
        private EntityStatesGrid entityStatesGridView1;

        public EntityStatesPanel()
        {
            this.InitializeComponents();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SelectionSynchronizer StatesSource
        {
            get
            {
                return this.selection;
            }
            set
            {
                // Detaching from the previous host first stops it from calling this panel after
                // the source is replaced, and avoids double subscriptions when the same source is
                // assigned again.
                if (this.selection != null)
                {
                    selection.ModelHost().RemoveSelectedHandler(this.OnSelected);
                    selection.ModelHost().RemoveDeselectedHandler(this.OnDeselected);
                }

                this.selection = value;
                // A null source clears the grid but leaves Enabled and Visible as they were.
                if (this.selection == null)
                {
                    this.entityStatesGridView1.DataSource = null;
                    return;
                }
                this.selection.ModelHost().AddSelectedHandler(this.OnSelected);
                this.selection.ModelHost().AddDeselectedHandler(this.OnDeselected);

                this.entityStatesGridView1.DataSource = this.selection.FilteredItems();
                // Sets the starting state from whether a Facade exists now; after that, only the
                // selected and deselected handlers change it.
                this.Enabled = this.entityStatesGridView1.Visible = this.selection.ModelHost().Facade != null;
            }
        }

        public void SetStateProvider(ElementListModel stateProvider)
        {
            this.entityStatesGridView1.StateProvider = stateProvider;
        }

        private void OnSelected(object sender, EventArgs e)
        {
            this.entityStatesGridView1.Visible = true;
            this.Enabled = true;
        }

        private void OnDeselected(object sender, EventArgs e)
        {
            this.entityStatesGridView1.Visible = false;
            this.Enabled = false;
        }

        private void OnObjectRequest(object request)
        {
            // Requests that arrive before a source is assigned are ignored.
            if(this.selection != null)
                this.selection.SelectObject(request);
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing here keeps the longer-lived model host from holding a reference to a
            // disposed panel.
            if (disposing && this.selection != null)
            {
                this.selection.ModelHost().RemoveSelectedHandler(this.OnSelected);
                this.selection.ModelHost().RemoveDeselectedHandler(this.OnDeselected);
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponents()
        {
            this.entityStatesGridView1 = new EntityStatesGrid();
            this.SuspendLayout();
            // 
            // entityStatesGridView1
            // 
            this.entityStatesGridView1.Dock = DockStyle.Fill;
            this.entityStatesGridView1.Location = new Point(0, 0);
            this.entityStatesGridView1.Name = "entityStatesGridView1";
            this.entityStatesGridView1.Size = new Size(696, 270);
            this.entityStatesGridView1.TabIndex = 0;
            // Routes row requests from the grid into the selection, through OnObjectRequest.
            this.entityStatesGridView1.AddChangedHandler(this.OnObjectRequest);
            // 
            // EntityStatesView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.entityStatesGridView1);
            this.Name = "EntityStatesView";
            this.Size = new Size(696, 270);
            this.ResumeLayout(false);
        }
    }
}
