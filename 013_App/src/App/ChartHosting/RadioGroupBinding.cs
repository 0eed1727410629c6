/*
 * Binds a radio group's EditValue to a command, copying values in both directions, with
 * _updatingValue suppressing the change event raised by SetValue's own write.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Commands;

namespace App.ChartHosting
{
	class RadioGroupBinding : ControlAdapter
	{
		bool _updatingValue = false;
		public override void InstanceAdded(object internalItem, CommandItem info)
		{
			var edit = (RadioGroup)internalItem;
			edit.EditValueChanged += edit_EditValueChanged;
			base.InstanceAdded(internalItem, info);
		}

		public override void Enable(object internalItem, bool enabled)
		{
			((RadioGroup)internalItem).Enabled = enabled;
		}
		public override void Visible(object internalItem, bool visible)
		{
			((RadioGroup)internalItem).Visible = visible;
		}

		public override void SetValue(object internalItem, object value)
		{
			var area = (RadioGroup)internalItem;
			// This compares object references, so equal boxed values such as two separately boxed
			// ints still differ and fall through to the assignment, whose event the guard then
			// ignores.
			if (area.EditValue == value)
				return;
			try
			{
				_updatingValue = true;
				area.EditValue = value;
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
			var edit = (RadioGroup)sender;
			info.SetCurrentValue(edit.EditValue);
			info.Execute();
		}
	}
}
