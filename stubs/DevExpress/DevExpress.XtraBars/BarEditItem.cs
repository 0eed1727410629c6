// Stand-in for DevExpress XtraBars: BarEditItem, an editor (made from its RepositoryItem) shown on a bar or ribbon.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public class BarEditItem : BarItem
    {
        private object editValue;
        private RepositoryItem edit;

        public BarEditItem() { }

        public BarEditItem(BarManager manager) : this()
        {
            manager?.Items.Add(this);
        }

        public BarEditItem(BarManager manager, RepositoryItem edit) : this(manager)
        {
            Edit = edit;
        }

        public event EventHandler EditValueChanged;
        public event ItemCancelEventHandler ShowingEditor;
        public event ItemClickEventHandler HiddenEditor;
        public event ItemClickEventHandler ShownEditor;

        public int EditWidth { get; set; } = 100;
        public int EditHeight { get; set; }
        public bool CanOpenEdit { get; set; } = true;
        public bool AutoFillWidth { get; set; }
        public bool AutoFillWidthInMenu { get; set; }
        public DevExpress.Utils.DefaultBoolean AutoHideEdit { get; set; }
        public DevExpress.Utils.Locations CaptionAlignment { get; set; }

        public RepositoryItem Edit
        {
            get => edit;
            set { edit = value; OnChanged(); }
        }

        public object EditValue
        {
            get => editValue;
            set
            {
                if (Equals(editValue, value))
                    return;
                editValue = value;
                OnChanged();
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            var editor = edit?.CreateEditor() ?? new TextEdit();
            if (edit != null)
                editor.Properties.Assign(edit);
            editor.EditValue = editValue;
            editor.Width = EditWidth > 0 ? EditWidth : 100;
            editor.Height = EditHeight > 0 ? EditHeight : 22;
            var syncing = false;
            editor.EditValueChanged += (sender, e) =>
            {
                if (syncing)
                    return;
                syncing = true;
                EditValue = editor.EditValue;
                syncing = false;
            };
            EventHandler changed = (sender, e) =>
            {
                if (syncing)
                    return;
                syncing = true;
                editor.EditValue = editValue;
                editor.Enabled = Enabled;
                syncing = false;
            };
            Changed += changed;
            editor.Enter += (sender, e) =>
            {
                var args = new ItemCancelEventArgs(this, link);
                ShowingEditor?.Invoke(this, args);
                if (args.Cancel)
                {
                    editor.Parent?.Parent?.Focus();
                    return;
                }
                if (edit != null)
                {
                    // The handler may have changed the item's editor settings (for example a combo box's list).
                    editor.Properties.BeginUpdate();
                    if (editor.Properties is DevExpress.XtraEditors.Repository.RepositoryItemComboBox combo && edit is DevExpress.XtraEditors.Repository.RepositoryItemComboBox source)
                    {
                        combo.Items.Clear();
                        foreach (var entry in source.Items)
                            combo.Items.Add(entry);
                    }
                    editor.Properties.EndUpdate();
                }
                ShownEditor?.Invoke(this, new ItemClickEventArgs(this, link));
            };
            editor.Leave += (sender, e) => HiddenEditor?.Invoke(this, new ItemClickEventArgs(this, link));
            var panel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, BackColor = Color.Transparent, Margin = Padding.Empty };
            if (!string.IsNullOrEmpty(Caption))
                panel.Controls.Add(new Label { Text = Caption, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 3, 0) });
            panel.Controls.Add(editor);
            var host = new ToolStripControlHost(panel) { AutoSize = true, Visible = IsVisible && (link == null || link.Visible), Enabled = Enabled, Text = string.Empty, DisplayStyle = ToolStripItemDisplayStyle.None };
            host.Disposed += (sender, e) => Changed -= changed;
            return host;
        }
    }
}
