using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Dorvetec
{
    /// <summary>
    /// The backstage page of recent projects beside recent places; each list fills its own panel.
    /// </summary>
    internal class RecentItemsControl : XtraUserControl
    {
        public RecentItemsControl()
        {
            RecentFoldersControl = new PanelControl { Dock = DockStyle.Right, Width = 300 };
            RecentFilesControl = new PanelControl { Dock = DockStyle.Fill };
            Controls.Add(RecentFilesControl);
            Controls.Add(RecentFoldersControl);
        }

        /// <summary>
        /// The panel the recent project files are listed in.
        /// </summary>
        public PanelControl RecentFilesControl { get; }

        /// <summary>
        /// The panel the recent project folders are listed in.
        /// </summary>
        public PanelControl RecentFoldersControl { get; }
    }
}
