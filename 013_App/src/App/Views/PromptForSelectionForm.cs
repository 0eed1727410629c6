/*
 * Holds the selection dialog's controls, built by InitializeComponent; callers fill the public
 * combo box and label directly, and OK or Cancel closes with its dialog result.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraLayout;



namespace App.Views
{
    partial class PromptForSelectionForm : DevExpress.XtraEditors.XtraForm
    {
        public PromptForSelectionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Text editing is disabled, so only items the caller adds can be chosen.
        /// </summary>
        public ComboBoxEdit SelectionComboBox;
        public LabelControl PromptLabel;
        private SimpleButton okButton_;
        private SimpleButton cancelButton_;
        private LayoutControlGroup Root;
        private LayoutControlItem selectionComboBoxitem;
        private LayoutControlItem okButtonitem;
        private LayoutControlItem cancelButtonitem;
        private EmptySpaceItem emptySpaceItem1;
        private LayoutControlItem layoutControlItem1;
    }
}
