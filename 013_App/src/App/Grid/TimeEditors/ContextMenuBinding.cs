/*
 * Rebuilds a WinForms context menu from its command each time the menu opens. The command's
 * evaluated value, a list of IMenuItem entries, becomes separators and text items whose Tag holds
 * the entry's parameter. Each text item is handed to the command manager chain with its command
 * and recorded in _pendingButtons. On the next opening those recorded items are passed back to the
 * chain with the same command and forgotten before the list is cleared. The ProjectController
 * given to the constructor is notified after every opening.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

using Dorvetec.Subdermal;

using Commands;

namespace App.Grid.TimeEditors
{
    class ContextMenuBinding : ControlAdapter
    {
        ProjectController _expandOutHelper;

        public ContextMenuBinding(ProjectController expandOutHelper)
        {
            _expandOutHelper = expandOutHelper;
        }

        public override void InstanceAdded(object instance, CommandItem addInData)
        {
            ContextMenuStrip contextMenu = (ContextMenuStrip)instance;
            CancelEventHandler beforeOpeningHandler = BeforeOpening;
            // Detaching before attaching keeps one Opening handler per menu even if the same menu
            // is added again.
            contextMenu.Opening -= beforeOpeningHandler;
            contextMenu.Opening += beforeOpeningHandler;
            base.InstanceAdded(instance, addInData);
        }

        private void BeforeOpening(object sender, CancelEventArgs e) // sender is the ContextMenuStrip
        {
            ContextMenuStrip contextMenu = (ContextMenuStrip)sender;
            CommandItem data = GetCommand(contextMenu);
            // With no command or no value the existing items are left untouched, but the
            // state-change notification at the end still runs.
            if (data?.HasValue() == true)
            {
                foreach (ToolStripItem item in contextMenu.Items)
                {
                    if (_pendingButtons.TryGetValue(item, out var cancellingCommand))
                    {
                        data.GetCommandManager().GetCommands().A(cancellingCommand).A().a(item);
                        _pendingButtons.Remove(item);
                    }
                }
                contextMenu.Items.Clear();
                // A value of any other type leaves the menu empty after the clear.
                if (data.EvaluateValue() is IList<IMenuItem> command)
                {
                    foreach (var c in command)
                    {
                        if (c.IsSeparator)
                            contextMenu.Items.Add(new ToolStripSeparator());
                        else
                        {
                            ToolStripItem item = contextMenu.Items.Add(c.Text);
                            item.Tag = c.CommandParameter;
                            if (c.Icon != null)
                                item.Image = c.Icon;
                            data.GetCommandManager().GetCommands().A(c.Command).A().A(item);
                            _pendingButtons.Add(item, c.Command);
                        }
                    }
                }
            }
            _expandOutHelper.OnStateChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Need to track when we've added these since the Tag may be user defined
        /// </summary>
        readonly Dictionary<ToolStripItem, DorvetecCommand> _pendingButtons = new Dictionary<ToolStripItem, DorvetecCommand>();
    }
}
