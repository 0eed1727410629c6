using System.Windows.Forms;
using App.Interop;
using Timeline;

namespace App.Elements2
{
    /// <summary>
    /// Maps the two licensing dialogs' results onto an ActivationResult.
    /// </summary>
    internal class LicenseTypeChooser : ActivationResults.ILicenseTypeSelector
    {
        public ActivationResults.ActivationResult ChooseType(ActivationResults licenseManager, bool isDorvetecAttached, bool floatingSelectable, ref string providedValue)
        {
            // Cleared first so every path except an OK from the key form leaves the caller with
            // null.
            providedValue = null;

            if (floatingSelectable)
            {
                // Need custom form to capture floating server as well
                using (AuthenticationKeyForm form = new AuthenticationKeyForm(licenseManager))
                {
                    DialogResult result = form.ShowDialog();
                    // Retry is the only result that falls through to the selector form below;
                    // every other non-OK result returns Unknown.
                    if (result == DialogResult.Cancel)
                    {
                        return ActivationResults.ActivationResult.Unknown;
                    }
                    else if (result == DialogResult.OK)
                    {
                        providedValue = form.LicenseKey;
                        return form.SelectedLicenseType;
                    }
                    else if (result != DialogResult.Retry)
                    {
                        return ActivationResults.ActivationResult.Unknown;
                    }
                }
            }

            // Show the popup form that will allow the user to select between License Server or Node Lock
            using (Dorvetec.Licensing.UI.LicensingSelectorForm form = new Dorvetec.Licensing.UI.LicensingSelectorForm(isDorvetecAttached, false))
            {
                DialogResult result = form.ShowDialog();
                // The selector form encodes its choices in DialogResult: No means cloud, OK local,
                // Retry error-code licensing.
                if (result == DialogResult.No)
                {
                    return ActivationResults.ActivationResult.SelectCloud;
                }
                else if (result == DialogResult.OK)
                {
                    return ActivationResults.ActivationResult.SelectLocal;
                }
                else if (result == DialogResult.Retry)
                {
                    return ActivationResults.ActivationResult.SelectLicenseViaErrorCode;
                }
            }

            // Reached when the selector closes with any other result, such as Cancel.
            return ActivationResults.ActivationResult.Unknown;
        }
    }
}
namespace Dorvetec.Licensing.UI
{
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;

    /// <summary>
    /// Asks how the program is to be licensed; the choice is the DialogResult, as
    /// LicenseTypeChooser reads it: No for the cloud, OK for a local licence, Retry for a licence
    /// by error code, Cancel for none.
    /// </summary>
    internal class LicensingSelectorForm : XtraForm
    {
        /// <param name="isDorvetecAttached">Whether the program's window is there to own the dialog; without it the dialog shows in the taskbar.</param>
        /// <param name="topMost">Whether the dialog stays above other windows.</param>
        public LicensingSelectorForm(bool isDorvetecAttached, bool topMost)
        {
            Text = "Select License Type";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = !isDorvetecAttached;
            TopMost = topMost;
            StartPosition = isDorvetecAttached ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 170);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Dock = DockStyle.Fill, Padding = new Padding(12) };
            buttons.Controls.Add(new SimpleButton { Text = "Cloud License", DialogResult = DialogResult.No, Width = 280 });
            buttons.Controls.Add(new SimpleButton { Text = "Local License", DialogResult = DialogResult.OK, Width = 280 });
            buttons.Controls.Add(new SimpleButton { Text = "License by Error Code", DialogResult = DialogResult.Retry, Width = 280 });
            var cancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 280 };
            buttons.Controls.Add(cancel);
            Controls.Add(buttons);
            CancelButton = cancel;
        }
    }
}
