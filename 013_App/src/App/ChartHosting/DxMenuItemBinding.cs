/*
 * Binds DevExpress menu items to commands. A click runs the item's command, first storing the
 * item's Tag as its value when one is set. For a submenu whose command has a value, the children
 * are rebuilt from that value each time it is about to pop up. Children from the last build get
 * their command's OnClosed callback and leave the map, then one item per entry is created, given
 * OnOpened and recorded in the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.Utils.Menu;
using Commands;
using Dorvetec.Subdermal;

namespace App.ChartHosting
{
	class DxMenuItemBinding : ControlAdapter
	{
		/// <summary>
		/// Holds only children created by sub_Opening; an entry is added when a child is built and
		/// removed on the next rebuild of the same submenu.
		/// </summary>
		private readonly Dictionary<DXMenuItem, DorvetecCommand> mapMenuToCommand = new Dictionary<DXMenuItem, DorvetecCommand>();

		public override void InstanceAdded(object internalItem, CommandItem info)
		{
			var item = (DXMenuItem)internalItem;
			item.Click += item_Click;
			var subItem = item as DXSubMenuItem;
			if (subItem != null)
			{
				subItem.BeforePopup += sub_Opening;
			}
			base.InstanceAdded(internalItem, info);
		}

		public override void InstanceRemoved(object internalItem)
		{
			var item = (DXMenuItem)internalItem;
			item.Click -= item_Click;
			var subItem = item as DXSubMenuItem;
			if (subItem != null)
			{
				subItem.BeforePopup -= sub_Opening;
			}
			base.InstanceRemoved(internalItem);
		}

		private void item_Click(object sender, EventArgs e)
		{
			var barItem = sender as DXMenuItem;
			var info = GetCommand(sender);
			// A null Tag leaves the command's current value as it was before Execute.
			if (barItem.Tag != null)
				info.SetCurrentValue(barItem.Tag);
			info.Execute();
		}

		private void sub_Opening(object sender, EventArgs e)
		{
			var barSubItem = sender as DXSubMenuItem;
			var info = GetCommand(sender);
			if (info.HasValue())
			{
				foreach (DXMenuItem childItem in barSubItem.Items)
				{
					DorvetecCommand command;
					if (mapMenuToCommand.TryGetValue(childItem, out command))
					{
						info.GetCommandManager().GetCommandSet().Get(command).GetMenuCallbacks().OnClosed(childItem);
						mapMenuToCommand.Remove(childItem);
					}
				}
				barSubItem.Items.Clear();

				var commands = info.EvaluateValue() as IList<IMenuItem>;
				if (commands != null)
				{
					// Separators never become items: a separator sets begin so the next real entry
					// gets BeginGroup. Entries A, separator, separator, B give two items, with B
					// starting a group; a trailing separator is dropped.
					bool begin = false;
					foreach (var commandInfo in commands)
					{
						if (commandInfo.IsSeparator)
							begin = true;
						else
						{
							DXMenuItem child = new DXMenuItem(commandInfo.Text);
							if (begin)
							{
								child.BeginGroup = true;
								begin = false;
							}
							barSubItem.Items.Add(child);
							child.Tag = commandInfo.CommandParameter;
							if (commandInfo.Icon != null)
								child.Image = commandInfo.Icon;
							info.GetCommandManager().GetCommandSet().Get(commandInfo.Command).GetMenuCallbacks().OnOpened(child);
							mapMenuToCommand.Add(child, commandInfo.Command);
						}
					}
				}
			}
		}

		public override void Enable(object internalItem, bool enabled)
		{
			((DXMenuItem)internalItem).Enabled = enabled;
		}

		public override void Visible(object internalItem, bool visible)
		{
			((DXMenuItem)internalItem).Visible = visible;
		}
		public override void Caption(object internalItem, string value)
		{
			// The Infragistics-based one throws an exception if the value is empty but the Dorvetec-based one doesn't
			if (!string.IsNullOrWhiteSpace(value))
			{
				((DXMenuItem)internalItem).Caption = value;
			}
			base.Caption(internalItem, value);
		}
		public override void LongDescription(object internalItem, string value)
		{
			var btn = (DXMenuItem)internalItem;
		}

		public override void SetValue(object internalItem, object value)
		{
			var menuItem = (DXMenuItem)internalItem;
			// Only a bool value on a check item changes its check mark; every value still goes on
			// to the base.
			if (value is bool)
			{
				var item = menuItem as DXMenuCheckItem;
				if (item != null)
				{
					item.Checked = (bool)value;
				}
			}
			base.SetValue(internalItem, value);
		}
	}
}
