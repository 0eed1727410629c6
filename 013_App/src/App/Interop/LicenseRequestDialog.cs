using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Timeline;

namespace App.Interop;

/// <summary>
/// Asks for the licence server to use: its host name and port, or a cloud connection line. The
/// caller writes what was entered into the licence files; the dialog itself changes nothing.
/// </summary>
internal class LicenseRequestDialog : XtraForm
{
    private const int DefaultServerPort = 5053;

    private readonly TextEdit serverTextEdit = new TextEdit();
    private readonly SpinEdit portSpinEdit = new SpinEdit();
    private readonly TextEdit serverInfoTextEdit = new TextEdit();
    private readonly SimpleButton okButton = new SimpleButton();
    private readonly SimpleButton cancelButton = new SimpleButton();

    /// <summary>
    /// An address given as "port@host" or "host:port" fills in the host and port; any other
    /// address leaves the boxes empty with the default port.
    /// </summary>
    public LicenseRequestDialog(LicenseManager licenseManager, string address)
    {
        InitializeComponent();
        portSpinEdit.Value = DefaultServerPort;
        if (!string.IsNullOrWhiteSpace(address) && licenseManager != null && licenseManager.TryParseEndpoint(address, out string host, out uint port))
        {
            serverTextEdit.Text = host;
            portSpinEdit.Value = port;
        }
    }

    /// <summary>The host name of the licence server entered; empty when none.</summary>
    public string LicenseServer => serverTextEdit.Text?.Trim() ?? string.Empty;

    /// <summary>The cloud connection line entered; empty when none.</summary>
    public string LicenseServerInfo => serverInfoTextEdit.Text?.Trim() ?? string.Empty;

    public int GetLicenseServerPort() => (int)portSpinEdit.Value;

    private void InitializeComponent()
    {
        Text = "License Server";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(420, 170);

        AddRow("Server:", serverTextEdit, 12);
        AddRow("Port:", portSpinEdit, 44);
        portSpinEdit.Properties.MinValue = 1;
        portSpinEdit.Properties.MaxValue = 65535;
        portSpinEdit.Properties.IsFloatValue = false;
        AddRow("Cloud connection:", serverInfoTextEdit, 76);

        okButton.Text = "OK";
        okButton.DialogResult = DialogResult.OK;
        okButton.SetBounds(ClientSize.Width - 180, 124, 80, 28);
        cancelButton.Text = "Cancel";
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.SetBounds(ClientSize.Width - 92, 124, 80, 28);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        AcceptButton = okButton;
        CancelButton = cancelButton;
    }

    private void AddRow(string caption, Control editor, int top)
    {
        LabelControl label = new LabelControl { Text = caption };
        label.SetBounds(12, top + 4, 110, 20);
        editor.SetBounds(128, top, ClientSize.Width - 140, 24);
        Controls.Add(label);
        Controls.Add(editor);
    }
}
