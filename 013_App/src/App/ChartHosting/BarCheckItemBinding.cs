/*
 * Binds a ribbon check item to a command in both directions. SetValue pushes the command's value
 * onto the item, and a user toggle stores the item's state in the command and runs it. The
 * _updatingValue flag is set only while SetValue writes Checked, so the CheckedChanged event that
 * write raises is not echoed back and does not execute the command again.
 */
using DevExpress.XtraBars;
using App.Dashboards;
using Commands;

namespace App.ChartHosting
{
	class BarCheckItemBinding : ControlAdapter
	{
		bool _updatingValue = false;
		public override void InstanceAdded(object internalItem, CommandItem info)
		{
			var item = (BarCheckItem)internalItem;
			ToolTipHelper.ApplyToolTip(item, info.GetShortDescription(), info.GetLongDescription());
			item.CheckedChanged += item_CheckedChanged;
			base.InstanceAdded(internalItem, info);
		}

		public override void Enable(object internalItem, bool enabled)
		{
			((BarCheckItem)internalItem).Enabled = enabled;
		}
		public override void Available(object internalItem, bool visible) // Sets Item's Visibility
		{
			// Need try/catch because sometimes this is called during initialization (Availabel=false), when control does not appear yet in ribbon.
			try
			{
				var check = (BarCheckItem)internalItem;
				check.Visibility = visible ? BarItemVisibility.Always : BarItemVisibility.Never;
			}
			catch
			{
			}
		}

		public override void SetValue(object internalItem, object value)
		{
			var button = (BarCheckItem)internalItem;
			// A null value unchecks the item; a non-bool value throws on the cast.
			bool bValue = value == null ? false : (bool)value;
			// Returning early when the state already matches means no CheckedChanged is raised at
			// all.
			if (button.Checked == bValue)
				return;
			try
			{
				_updatingValue = true;
				button.Checked = bValue;
			}
			finally
			{
				_updatingValue = false;
			}
		}

		public override void LongDescription(object internalItem, string value)
		{
			ToolTipHelper.SetToolTipText(internalItem, value);
		}

		public override void Caption(object internalItem, string value)
		{
			ToolTipHelper.SetToolTipTitle(internalItem, value);
		}

		private void item_CheckedChanged(object sender, ItemClickEventArgs e)
		{
			if (_updatingValue)
				return;
			var info = GetCommand(sender);
			var edit = (BarCheckItem)sender;
			info.SetCurrentValue(edit.Checked);
			info.Execute();
		}
	}
}
