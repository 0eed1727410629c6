/*
 * Binds a combo box to a command whose evaluated value supplies the item list and whose current
 * value is the selection. The list is rebuilt when the item is added and again each time the
 * drop-down is about to open, so it follows changes in the command's data. A user selection is
 * stored on the command and executed, while the selection made by SetValue is suppressed by
 * _updatingValue.
 */
using System;
using DevExpress.XtraEditors;
using Commands;

namespace App.ChartHosting
{
	class ComboBoxEditBinding : ControlAdapter
	{
		bool _updatingValue = false;
		public override void InstanceAdded(object internalItem, CommandItem info)
		{
			var edit = (ComboBoxEdit)internalItem;
			edit.QueryPopUp += edit_QueryPopUp;
			edit.SelectedValueChanged += edit_EditValueChanged;
			base.InstanceAdded(internalItem, info);
			PopulateComboBox(edit);
		}

		private void edit_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
		{
			PopulateComboBox((ComboBoxEdit)sender);
		}

		private void PopulateComboBox(ComboBoxEdit edit)
		{
			// Repopulate the items based on the C# callback the wrapper is hosting
			edit.Properties.Items.Clear();
			// Only an object[] result fills the list; any other type, or null, leaves the list
			// empty because it was cleared just above.
			var items = GetCommand(edit).EvaluateValue() as object[];
			if (items != null)
				edit.Properties.Items.AddRange(items);
		}

		public override void Enable(object internalItem, bool enabled)
		{
			((ComboBoxEdit)internalItem).Enabled = enabled;
		}
		public override void Visible(object internalItem, bool visible)
		{
			((ComboBoxEdit)internalItem).Visible = visible;
		}

		public override void SetValue(object internalItem, object value)
		{
			var edit = (ComboBoxEdit)internalItem;
			// Infragistics programmatically changing the value also fires the event, so we are protecting against that
			if ((edit.SelectedItem == value) || (Object.Equals(edit.SelectedItem, value)))
			{
				return;
			}
			try
			{
				_updatingValue = true;
				edit.SelectedItem = value;
			}
			finally
			{
				_updatingValue = false;
			}
		}

		void edit_EditValueChanged(object sender, EventArgs e)
		{
			if (_updatingValue)
				return;
			var info = GetCommand(sender);
			var edit = (ComboBoxEdit)sender;
			info.SetCurrentValue(edit.SelectedItem);
			info.Execute();
		}
	}
}
