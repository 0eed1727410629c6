// Stand-in for DevExpress XtraTab.Buttons: the custom buttons in a tab header or panel caption, and their click event.
using System;
using System.Collections.ObjectModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraTab.Buttons
{
    public class CustomHeaderButton : EditorButton
    {
        public CustomHeaderButton() { }

        public CustomHeaderButton(ButtonPredefines kind) : base(kind) { }

        public CustomHeaderButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, EditorButtonImageOptions imageOptions, AppearanceObject appearance, SuperToolTip superTip, object tag, string toolTip) : base(kind, caption)
        {
            Width = width;
            Enabled = enabled;
            Visible = visible;
            Image = imageOptions?.Image;
            SuperTip = superTip;
            Tag = tag;
            ToolTip = toolTip;
        }

        /// <summary>The button's settings as the header button panel reads them.</summary>
        public CustomHeaderButton Properties => this;

        public DevExpress.XtraBars.Docking2010.ButtonStyle Style { get; set; }
    }

    public class CustomHeaderButtonCollection : Collection<CustomHeaderButton>
    {
        public event EventHandler CollectionChanged;

        public void AddRange(CustomHeaderButton[] buttons)
        {
            foreach (var button in buttons)
                Add(button);
        }

        protected override void InsertItem(int index, CustomHeaderButton item)
        {
            base.InsertItem(index, item);
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
