// Stand-in for DevExpress XtraEditors.Popup: PopupContainerForm, the borderless form a popup-container editor drops
// down its control in.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.Popup
{
    public class PopupContainerForm : Form
    {
        private bool closing;

        public PopupContainerForm(PopupBaseEdit ownerEdit)
        {
            OwnerEdit = ownerEdit;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
            KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                    ClosePopup();
            };
            Deactivate += (sender, e) => ClosePopup();
        }

        public PopupBaseEdit OwnerEdit { get; }

        /// <summary>Closes the popup and tells its editor that it closed.</summary>
        public void ClosePopup()
        {
            if (closing || IsDisposed)
                return;
            closing = true;
            Hide();
            OwnerEdit?.OnPopupFormClosed(this);
        }
    }
}
