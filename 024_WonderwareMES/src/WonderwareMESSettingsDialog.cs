using System.Windows.Forms;

namespace WonderwareMES
{
    /// <summary>
    /// Edits the MES table, view or stored procedure a binding reads; the settings change only on OK.
    /// </summary>
    internal class WonderwareMESSettingsDialog : Form
    {
        private readonly TextBox tableOrViewNameText = new TextBox { Left = 12, Top = 28, Width = 260 };
        private readonly CheckBox storedProcedureCheck = new CheckBox { Left = 12, Top = 58, Width = 260, Text = "Stored procedure" };
        private WonderwareMESGridDataSettings settings;

        public WonderwareMESSettingsDialog()
        {
            Text = "Wonderware MES";
            ClientSize = new System.Drawing.Size(284, 124);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            var okButton = new Button { Text = "OK", Left = 116, Top = 90, DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Cancel", Left = 197, Top = 90, DialogResult = DialogResult.Cancel };
            okButton.Click += (sender, e) =>
            {
                settings.TableOrViewName = tableOrViewNameText.Text.Trim();
                settings.IsStoredProcedure = storedProcedureCheck.Checked;
            };
            Controls.AddRange(new Control[] { new Label { Left = 12, Top = 9, Width = 260, Text = "Table, view or stored procedure" }, tableOrViewNameText, storedProcedureCheck, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public void SetSettings(WonderwareMESGridDataSettings settings)
        {
            this.settings = settings;
            tableOrViewNameText.Text = settings.TableOrViewName;
            storedProcedureCheck.Checked = settings.IsStoredProcedure;
        }
    }
}
