/*
 * A modal settings form: Ok sets the OK result and closes it, Cancel closes it with Cancel, and
 * callers read the public routing type combo.
 */
using System;
using System.Windows.Forms;
using GalteZa;
using GalteZa.Extensions;
using FactMES.API.Core;
using FactMES.Client.Common;
using Fact.Common;

namespace WonderwareMES
{
    public partial class SettingsDialog : Form
    {
        public SettingsDialog()
        {
            InitializeComponent();

        }
        private void okButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
