using System;
using System.Windows.Forms;
using Commands;

namespace App.ChartHosting
{

	/// <summary>
	/// Binds a TextEdit; the text reaches the command only when focus is lost, not on each
	/// keystroke.
	/// </summary>
	class TextEditBinding : ControlAdapter
	{
		private bool _updatingValue;

		public override void InstanceAdded(object internalItem, CommandItem info)
		{
			var edit = (DevExpress.XtraEditors.TextEdit)internalItem;
			edit.LostFocus += control_LostFocus;
			base.InstanceAdded(internalItem, info);
		}

		public override void Enable(object internalItem, bool enabled)
		{
			((DevExpress.XtraEditors.TextEdit)internalItem).Enabled = enabled;
		}

		public override void Visible(object internalItem, bool visible)
		{
			((DevExpress.XtraEditors.TextEdit)internalItem).Visible = visible;
		}

		public override void SetValue(object internalItem, object value)
		{
			var edit = (DevExpress.XtraEditors.TextEdit)internalItem;
			// A non-string value makes this cast throw.
			if (edit.Text == (string)value)
				return;
			// If the textbox is active, delay setting the value until the box becomes inactive
			//	The theory for this fix is that when the cell is active/editable and a new value
			//	is programmatically injected, the control hangs on to some old value that is stored
			//	and once the control becomes inactive and re-evaluates, the old value gets pushed
			//	back in.
			if (edit.IsEditorActive)
			{
				return;
			}
			try
			{
				_updatingValue = true;
				edit.Text = (string)value;
			}
			finally
			{
				_updatingValue = false;
			}
		}

		private void control_LostFocus(object sender, EventArgs e)
		{
			if (_updatingValue)
				return;
			var info = GetCommand(sender);
			var edit = (DevExpress.XtraEditors.TextEdit)sender;
			info.SetCurrentValue(edit.Text);
			info.Execute();
		}
	}
}
