/*
 * A filterable picker shown inside a popup. LoadItems keeps a null-free copy of the items and
 * fills the list box. Each change to the filter text rebuilds the list from that copy, using
 * case-insensitive substring matches, and tries to keep the current selection. Clicking the
 * selected row closes the enclosing popup form. Filtering reads allItems, so LoadItems should run
 * first.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Popup;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace App.Dashboards {
    internal partial class FilteredDropDownContent : XtraUserControl {

        private App.ResourceLogs.IPropertySource propertySource;

        /// <summary>
        /// The unfiltered items with nulls removed; every filter pass rebuilds the list box from
        /// this list.
        /// </summary>
        private List<object> allItems;

        private string filterText;

        public FilteredDropDownContent(App.ResourceLogs.IPropertySource repPropEditor) {
            InitializeComponent();
            this.propertySource = repPropEditor;
        }

        public object GetSelectedValue() {
            return this.itemsListBox.SelectedValue;
        }

        public void ClearFilter() {
            // Setting EditValue raises EditValueChanged, which refills the list with all items
            // before filterText is reset.
            this.filterTextEdit.EditValue = string.Empty;
            this.filterText = null;
        }

        public void LoadItems(object[] items, string selectedValue) {
            if (items != null) {
                this.allItems = new List<object>(items);
            } else {
                this.allItems = new List<object>();
            }

            // Nulls are dropped because MatchesFilter calls ToString on each item.
            this.allItems.RemoveAll(item => item == null);

            this.itemsListBox.Items.Clear();
            this.itemsListBox.Items.AddRange(this.allItems.ToArray());
            this.itemsListBox.SelectedValue = selectedValue;
        }

        private void FilterTextEdit_EditValueChanged(object sender, System.EventArgs e) {
            try {
                this.itemsListBox.BeginUpdate();

                this.filterText = this.filterTextEdit.EditValue.ToString();

                // The selection is captured before Items.Clear discards it.
                var selectedValue = this.itemsListBox.SelectedValue;
                var selectedIndex = this.itemsListBox.SelectedIndex;

                if (string.IsNullOrEmpty(this.filterText)) {
                    this.itemsListBox.Items.Clear();
                    this.itemsListBox.Items.AddRange(allItems.ToArray());
                } else {
                    var matches = allItems.FindAll(MatchesFilter).ToArray();
                    this.itemsListBox.Items.Clear();
                    this.itemsListBox.Items.AddRange(matches);
                }

                // The old item is reselected if it still appears; otherwise its old position is
                // kept when it exists, e.g. index 3 survives only if at least 4 matches remain.
                if (itemsListBox.Items.IndexOf(selectedValue) != -1) {
                    itemsListBox.SelectedValue = selectedValue;
                } else if (selectedIndex < itemsListBox.Items.Count) {
                    itemsListBox.SelectedIndex = selectedIndex;
                }
            } finally {
                itemsListBox.EndUpdate();
            }
        }

        private bool MatchesFilter(object item) {
            // A substring match that ignores case, e.g. filter "log" matches "EventLog".
            return item.ToString().IndexOf(filterText, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        private void ItemsListBox_MouseClick(object sender, MouseEventArgs e) {
            var clickedIndex = itemsListBox.IndexFromPoint(e.Location);

            // The popup closes only when the clicked row is the selected one; the popup form is
            // two parent levels up.
            if (itemsListBox.SelectedIndex == clickedIndex) {
                ((this.Parent as PopupContainerControl)?.Parent as PopupContainerForm)?.ClosePopup();
            }
        }

        private void FilteredDropDownContent_Load(object sender, EventArgs e) {
            // Focus starts on the list rather than the filter box.
            base.ActiveControl = this.itemsListBox;
        }
    }
}
