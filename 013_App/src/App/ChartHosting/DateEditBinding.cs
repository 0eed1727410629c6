/*
 * Binds a date editor to a command. Its DateTime is pushed to the command both when the value
 * changes and when the editor loses focus, so one edit can execute the command twice.
 */
using System;
using DevExpress.XtraEditors;
using Commands;

namespace App.ChartHosting
{
	class DateEditBinding : ControlAdapter
	{
		bool _updatingValue = false;
		public override void InstanceAdded(object internalItem, CommandItem info)
		{
			var edit = (DateEdit)internalItem;
			edit.EditValueChanged += edit_EditValueChanged;
			edit.LostFocus += control_LostFocus;
			base.InstanceAdded(internalItem, info);
		}

		public override void Enable(object internalItem, bool enabled)
		{
			((DateEdit)internalItem).Enabled = enabled;
		}
		public override void Visible(object internalItem, bool visible)
		{
			((DateEdit)internalItem).Visible = visible;
		}

		public override void SetValue(object internalItem, object value)
		{
			var edit = (DateEdit)internalItem;
			// Null becomes DateTime.MinValue, so a cleared command value puts that minimum date in
			// the editor rather than leaving it blank.
			DateTime dt = value == null ? System.DateTime.MinValue : (DateTime)value;
			if (edit.DateTime == dt)
				return;
			try
			{
				_updatingValue = true;
				edit.DateTime = dt;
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
			var edit = (DateEdit)sender;
			info.SetCurrentValue(edit.DateTime);
			info.Execute();
		}

		void control_LostFocus(object sender, EventArgs e)
		{
			// Executes on every focus loss, even if the date has not changed since the last
			// EditValueChanged.
			if (_updatingValue)
				return;
			var info = GetCommand(sender);
			var edit = (DateEdit)sender;
			info.SetCurrentValue(edit.DateTime);
			info.Execute();
		}
	}
}
