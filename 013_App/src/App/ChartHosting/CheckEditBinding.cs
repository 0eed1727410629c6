/*
 * Keeps a standalone check box and its command in sync. SetValue writes the command's value into
 * Checked under the _updatingValue guard, and a user edit stores Checked as the command's current
 * value and executes it.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Commands;

namespace App.ChartHosting
{
	class CheckEditBinding : ControlAdapter
	{
		bool _updatingValue = false;

		public override void InstanceAdded(object internalItem, CommandItem info)
		{
			var edit = (DevExpress.XtraEditors.CheckEdit)internalItem;
			edit.EditValueChanged += edit_EditValueChanged;
			base.InstanceAdded(internalItem, info);
		}

		public override void Enable(object internalItem, bool enabled)
		{
			((CheckEdit)internalItem).Enabled = enabled;
		}

		public override void Visible(object internalItem, bool visible)
		{
			((CheckEdit)internalItem).Visible = visible;
		}

		public override void SetValue(object internalItem, object value)
		{
			var edit = (CheckEdit)internalItem;
			// Null maps to unchecked; a non-bool value throws InvalidCastException.
			bool ckvalue = value == null ? false : (bool)value;
			if (edit.Checked == ckvalue)
				return;
			try
			{
				_updatingValue = true;
				edit.Checked = ckvalue;
			}
			finally
			{
				_updatingValue = false;
			}
		}

		private void edit_EditValueChanged(object sender, EventArgs e)
		{
			// Skips the change event raised by SetValue's own assignment.
			if (_updatingValue)
				return;
			var info = GetCommand(sender);
			var edit = (CheckEdit)sender;
			info.SetCurrentValue(edit.Checked);
			info.Execute();
		}
	}
}
