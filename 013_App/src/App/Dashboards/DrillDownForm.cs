/*
 * Read-only window that lists replication numbers and their values in a grid.
 */
using System.Windows.Forms;
using Dorvetec.Containers;

namespace App.Dashboards {
	internal partial class DrillDownForm : Form
	{
		public DrillDownForm() {
			InitializeComponent();
		}
	}
}
