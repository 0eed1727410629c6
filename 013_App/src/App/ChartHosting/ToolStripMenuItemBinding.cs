/*
 * Binds a WinForms menu item to a command in the same way as the DevExpress menu binding. A click
 * executes the command, passing Tag as its value when set, and opening the drop-down rebuilds the
 * children from the command's evaluated list of menu entries. Before each rebuild, children
 * recorded in the dictionary get their command's OnClosed callback and are removed from it; new
 * children get OnOpened and are recorded. The tooltip comes from the long description with tags
 * stripped and text wrapped, both when the item is added and on later description changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AutoCompleteUi;
using Commands;
using Dorvetec.Subdermal;

namespace App.ChartHosting
{
	class ToolStripMenuItemBinding : ControlAdapter
	{
		/// <summary>
		/// Maps only children created by the drop-down rebuild to their command, so items from the
		/// previous build can be closed out before the list is cleared.
		/// </summary>
		private Dictionary<ToolStripItem, DorvetecCommand> _commandToolStipItemDictionary = new Dictionary<ToolStripItem, DorvetecCommand>();
		public override void InstanceAdded(object internalItem, CommandItem info)
		{
			var barSubItem = (ToolStripMenuItem)internalItem;
			barSubItem.Click += barSubItem_Click;
			barSubItem.DropDownOpening += barSubItem_DropDownOpening;
			barSubItem.ToolTipText = TextWrapper.StripTagsAndWrap(info.GetLongDescription());

			base.InstanceAdded(internalItem, info);
		}

		public override void InstanceRemoved(object internalItem)
		{
			var barSubItem = (ToolStripMenuItem)internalItem;
			barSubItem.Click -= barSubItem_Click;
			barSubItem.DropDownOpening -= barSubItem_DropDownOpening;
			base.InstanceRemoved(internalItem);
		}

		private void barSubItem_DropDownOpening(object sender, EventArgs e)
		{
			var menuItem = sender as ToolStripMenuItem;
			var info = GetCommand(sender);
			if (info.HasValue())
			{
				foreach (var toolStripItem in menuItem.DropDownItems)
				{
					DorvetecCommand command;
					if (_commandToolStipItemDictionary.TryGetValue((ToolStripItem)toolStripItem, out command))
					{
						info.GetCommandManager().GetCommandSet().Get(command).GetMenuCallbacks().OnClosed(toolStripItem);
						_commandToolStipItemDictionary.Remove((ToolStripItem)toolStripItem);
					}
				}

				menuItem.DropDownItems.Clear();

				var commands = info.EvaluateValue() as IList<IMenuItem>;
				if (commands != null)
				{
					foreach (var commandInfo in commands)
					{
						// Unlike the DevExpress menu, separators become real ToolStripSeparator
						// items, so leading, trailing or repeated separators all show.
						if (commandInfo.IsSeparator)
						{
							menuItem.DropDownItems.Add(new ToolStripSeparator());
						}
						else
						{
							// Add(string) returns the new ToolStripItem, which is the key stored
							// in the dictionary below.
							var child = menuItem.DropDownItems.Add(commandInfo.Text);
							child.Tag = commandInfo.CommandParameter;
							if (commandInfo.Icon != null)
								child.Image = commandInfo.Icon;
							info.GetCommandManager().GetCommandSet().Get(commandInfo.Command).GetMenuCallbacks().OnOpened(child);
							_commandToolStipItemDictionary.Add(child, commandInfo.Command);
						}
					}
				}

			}
		}

		private void barSubItem_Click(object sender, EventArgs e)
		{
			var menuItem = sender as ToolStripMenuItem;
			var info = GetCommand(sender);
			if (menuItem.Tag != null)
				info.SetCurrentValue(menuItem.Tag);
			info.Execute();
		}

		public override void Enable(object internalItem, bool enabled)
		{
			((ToolStripMenuItem)internalItem).Enabled = enabled;
		}

		public override void Visible(object internalItem, bool visible)
		{
			((ToolStripMenuItem)internalItem).Visible = visible;
		}

		public override void Caption(object internalItem, string value)
		{
			// The Infragistics-based one throws an exception if the value is empty but the Dorvetec-based one doesn't
			if (!string.IsNullOrWhiteSpace(value))
			{
				((ToolStripMenuItem)internalItem).Text = value;
			}

			base.Caption(internalItem, value);
		}

		public override void LongDescription(object internalItem, string value)
		{
			((ToolStripMenuItem)internalItem).ToolTipText = TextWrapper.StripTagsAndWrap(value);
		}

		public override void SetValue(object internalItem, object value)
		{
			var menuItem = (ToolStripMenuItem)internalItem;
			// A bool value sets the check mark; every value, bool or not, is still passed to the
			// base.
			if (value is bool)
			{
				menuItem.Checked = (bool)value;
			}
			base.SetValue(internalItem, value);
		}
	}


}
