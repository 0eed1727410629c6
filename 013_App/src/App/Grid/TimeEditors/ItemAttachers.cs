/*
 * Adapters that bind command items to specific WinForms and DevExpress controls. Each one
 * overrides only the ControlAdapter callbacks its control supports, such as value, enabled state,
 * visibility, availability, caption and descriptions. Most cast the target with as and do nothing
 * when it is some other type. Click-style adapters subscribe in InstanceAdded, look up the owning
 * command with GetCommand when the event fires, and either execute it directly or first push a
 * selected value into it. RecentItemsBinding rebuilds a recent-items panel from a command's menu
 * item list each time the panel is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Commands;
using DevExpress.Utils;
using DevExpress.Utils.Taskbar;
using DevExpress.Utils.Taskbar.Core;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraNavBar;
using DevExpress.XtraTab.Buttons;
using Dorvetec.Subdermal;
using Timeline;

namespace App.Grid.TimeEditors
{
    internal class SplitterPanelBinding : ControlAdapter
    {
        public override void Enable(object target, bool enabled)
        {
            SplitterPanel panel = target as SplitterPanel;
            if (panel != null)
            {
                panel.Enabled = enabled;
            }
        }

        /// <summary>
        /// Hiding a SplitterPanel collapses its side of the parent SplitContainer rather than
        /// setting the panel's Visible property.
        /// </summary>
        public override void Visible(object target, bool visible)
        {
            SplitterPanel panel = target as SplitterPanel;
            if (panel != null)
            {
                SplitContainer container = panel.GetContainerControl() as SplitContainer;
                if (container != null)
                {
                    // Any panel other than Panel1 is treated as Panel2. A panel whose container is
                    // not a SplitContainer is left as it is.
                    if (panel == container.Panel1)
                    {
                        container.Panel1Collapsed = !visible;
                        return;
                    }
                    container.Panel2Collapsed = !visible;
                }
            }
        }
    }

    internal class ReadOnlyFlagBinding : ControlAdapter
    {
        public override void Enable(object target, bool enabled)
        {
            GridHost host = target as GridHost;
            if (host != null)
            {
                // Enabling clears ReadOnly and disabling sets it, so "disabled" means "not
                // editable" on a grid host.
                host.ReadOnly = !enabled;
            }
        }
    }

    internal class NavBarBinding : ControlAdapter
    {
        public override void SetValue(object target, object value)
        {
            NavBarControl navBar = target as NavBarControl;
            // Only the first group shows the value. A bar with no groups is skipped, null becomes
            // an empty caption, and an unchanged caption is not reassigned.
            if (navBar != null && navBar.Groups.Count > 0)
            {
                string caption = value == null ? string.Empty : value.ToString();
                if (navBar.Groups[0].Caption != caption)
                {
                    navBar.Groups[0].Caption = caption;
                }
            }
        }

        public override void Enable(object target, bool enabled)
        {
            NavBarControl navBar = target as NavBarControl;
            if (navBar != null)
            {
                navBar.Enabled = enabled;
            }
        }

        public override void Visible(object target, bool visible)
        {
            NavBarControl navBar = target as NavBarControl;
            if (navBar != null)
            {
                navBar.Visible = visible;
            }
        }
    }

    internal class DropDownTextBinding : ControlAdapter
    {
        public override void SetValue(object target, object value)
        {
            DropDownButton button = target as DropDownButton;
            if (button != null)
            {
                button.Text = value == null ? string.Empty : value.ToString();
            }
        }
    }

    internal class GroupCaptionBinding : ControlAdapter
    {
        public override void SetValue(object target, object value)
        {
            GroupControl group = target as GroupControl;
            if (group != null)
            {
                string text = value == null ? string.Empty : value.ToString();
                // Ampersands are doubled so a value such as "R&D" is stored as "R&&D" and shown
                // with its ampersand rather than as a mnemonic prefix.
                text = text.Replace("&", "&&");
                group.Text = text;
            }
        }

        public override void Available(object target, bool available)
        {
            // If the target is not a GroupControl, the cast yields null; the resulting exception,
            // like any other thrown here, is swallowed, so availability changes never propagate an
            // error.
            try
            {
                (target as GroupControl).Visible = available;
            }
            catch
            {
            }
        }
    }

    internal class ListBoxItemsBinding : ControlAdapter
    {
        public override void InstanceAdded(object target, CommandItem command)
        {
            // A direct cast: a target that is not a ListBoxControl throws here, before any handler
            // is subscribed.
            ListBoxControl listBox = (ListBoxControl)target;
            listBox.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            listBox.VisibleChanged += new EventHandler(OnVisibleChanged);
            base.InstanceAdded(target, command);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            ListBoxControl listBox = (ListBoxControl)sender;
            CommandItem command = GetCommand(sender);
            if (command != null)
            {
                // The selected index becomes the command's current value before it executes, so
                // the command sees which row was chosen.
                command.SetCurrentValue(listBox.SelectedIndex);
                command.Execute();
            }
        }

        public override void Enable(object target, bool enabled)
        {
            ListBoxControl listBox = target as ListBoxControl;
            if (listBox != null)
            {
                listBox.Enabled = enabled;
            }
        }

        private void OnVisibleChanged(object sender, EventArgs e)
        {
            ListBoxControl listBox = sender as ListBoxControl;
            if (listBox != null)
            {
                // Items are refilled from the command's evaluated value on every visibility
                // change, whether shown or hidden. No command, or a value that is not an
                // ICollection, leaves the list empty.
                CommandItem command = GetCommand(listBox);
                ICollection values = command != null ? command.EvaluateValue() as ICollection : null;
                // BeginUpdate and EndUpdate suppress repainting while the list is cleared and
                // refilled.
                listBox.BeginUpdate();
                listBox.Items.Clear();
                if (values != null)
                {
                    foreach (object value in values)
                    {
                        listBox.Items.Add(value);
                    }
                }
                listBox.EndUpdate();
            }
        }
    }

    internal class LabelBinding : ControlAdapter
    {
        public override void InstanceAdded(object target, CommandItem command)
        {
            LabelControl label = target as LabelControl;
            if (label != null)
            {
                label.Click += new EventHandler(OnClick);
                // A super tooltip is built only when the command has a long description, and it is
                // titled with the label's text as it stands at attach time.
                if (!string.IsNullOrEmpty(command.GetLongDescription()))
                {
                    ToolTipTitleItem title = new ToolTipTitleItem() { Text = label.Text };
                    ToolTipItem item = new ToolTipItem();
                    item.Text = command.GetLongDescription();
                    SuperToolTip toolTip = new SuperToolTip();
                    toolTip.Items.Add(title);
                    toolTip.Items.Add(item);
                    toolTip.AllowHtmlText = DefaultBoolean.True;
                    label.SuperTip = toolTip;
                }
            }
            base.InstanceAdded(target, command);
        }

        public override void InstanceRemoved(object target)
        {
            LabelControl label = target as LabelControl;
            if (label != null)
            {
                label.Click -= new EventHandler(OnClick);
            }
            base.InstanceRemoved(target);
        }

        private void OnClick(object sender, EventArgs e)
        {
            CommandItem command = GetCommand(sender);
            // A command that carries a value makes its label display-only: clicks do nothing, and
            // SetValue below also leaves the text alone.
            if (command.HasValue())
            {
                return;
            }
            command.Execute();
        }

        public override void SetValue(object target, object value)
        {
            CommandItem command = GetCommand(target);
            // Text is pushed only to labels with no command or whose command reports no value,
            // mirroring the click rule in OnClick.
            if (command != null && command.HasValue())
            {
                return;
            }
            LabelControl label = target as LabelControl;
            if (label != null)
            {
                label.Text = value == null ? string.Empty : value.ToString();
            }
        }

        public override void Visible(object target, bool visible)
        {
            LabelControl label = target as LabelControl;
            if (label != null)
            {
                label.Visible = visible;
            }
        }

        public override void Enable(object target, bool enabled)
        {
            LabelControl label = target as LabelControl;
            if (label != null)
            {
                label.Enabled = enabled;
            }
        }
    }

    internal class SplitterVisibilityBinding : ControlAdapter
    {
        public override void Visible(object target, bool visible)
        {
            SplitterControl splitter = target as SplitterControl;
            // Visible is assigned only when it actually changes.
            if (splitter != null && splitter.Visible != visible)
            {
                splitter.Visible = visible;
            }
        }
    }

    internal class PanelVisibilityBinding : ControlAdapter
    {
        public override void Visible(object target, bool visible)
        {
            PanelControl panel = target as PanelControl;
            if (panel != null)
            {
                panel.Visible = visible;
            }
        }
    }

    internal class BackstageButtonBinding : ControlAdapter
    {
        public override void InstanceAdded(object target, CommandItem command)
        {
            BackstageViewButtonItem button = target as BackstageViewButtonItem;
            if (button != null)
            {
                button.ItemClick += new BackstageViewItemEventHandler(OnItemClick);
            }
            base.InstanceAdded(target, command);
        }

        private async void OnItemClick(object sender, BackstageViewItemEventArgs e)
        {
            // The handler is async void, so it returns to the click dispatch at the first await
            // while the command continues on the UI context.
            await GetCommand(sender).ExecuteAsync();
        }

        public override void Enable(object target, bool enabled)
        {
            (target as BackstageViewButtonItem).Enabled = enabled;
        }

        /// <summary>
        /// Availability is expressed through the item's Visible property, since backstage buttons
        /// are hidden rather than removed.
        /// </summary>
        public override void Available(object target, bool available)
        {
            (target as BackstageViewButtonItem).Visible = available;
        }
    }

    internal class BackstageTabVisibilityBinding : ControlAdapter
    {
        public override void Visible(object target, bool visible)
        {
            (target as BackstageViewTabItem).Visible = visible;
        }
    }

    internal class TaskbarProgressBinding : ControlAdapter
    {
        public override void SetValue(object target, object value)
        {
            TaskbarAssistant assistant = target as TaskbarAssistant;
            // Only a ProjectController.PercentageSetting is handled; any other value leaves the
            // taskbar progress untouched.
            if (value is ProjectController.PercentageSetting)
            {
                ProjectController.PercentageSetting setting = (ProjectController.PercentageSetting)value;
                try
                {
                    TaskbarButtonProgressMode mode = assistant.ProgressMode;
                    switch (setting.GetMode())
                    {
                        case ProjectController.DisplayMode.Indeterminate:
                            mode = TaskbarButtonProgressMode.Indeterminate;
                            break;
                        case ProjectController.DisplayMode.Complete:
                            mode = TaskbarButtonProgressMode.Normal;
                            break;
                        case ProjectController.DisplayMode.Running:
                            mode = TaskbarButtonProgressMode.Paused;
                            break;
                        case ProjectController.DisplayMode.Paused:
                            mode = TaskbarButtonProgressMode.Error;
                            break;
                        default:
                            mode = TaskbarButtonProgressMode.NoProgress;
                            break;
                    }
                    // Mode and current value are written only when they differ from what the
                    // assistant already holds, and the percent is converted to long when stored.
                    if (assistant.ProgressMode != mode)
                    {
                        assistant.ProgressMode = mode;
                    }
                    if (assistant.ProgressCurrentValue != setting.GetPercent())
                    {
                        assistant.ProgressCurrentValue = (long)setting.GetPercent();
                    }
                }
                catch (FileNotFoundException)
                {
                }
            }
        }
    }

    internal class RecentItemsBinding : ControlAdapter
    {
        /// <summary>
        /// Maps each pin item this adapter created to the command it was registered with, so the
        /// next rebuild removes exactly those items and leaves any others in the panel.
        /// </summary>
        private readonly Dictionary<RecentPinItem, DorvetecCommand> commandsByItem = new Dictionary<RecentPinItem, DorvetecCommand>();

        public override void InstanceAdded(object target, CommandItem command)
        {
            (target as RecentItemControl).VisibleChanged += new EventHandler(OnVisibleChanged);
            base.InstanceAdded(target, command);
        }

        private void OnVisibleChanged(object sender, EventArgs e)
        {
            RecentItemControl control = sender as RecentItemControl;
            // The panel is rebuilt only when it becomes visible and only if its command has a
            // value; hiding it changes nothing.
            if (!control.Visible)
            {
                return;
            }
            CommandItem command = GetCommand(sender);
            if (command.HasValue())
            {
                control.SuspendLayout();
                try
                {
                    // Items to remove are collected first and removed after the loop, because
                    // changing MainPanel.Items while enumerating it would break the enumeration.
                    List<RecentPinItem> removedItems = new List<RecentPinItem>();
                    IList<IMenuItem> menuItems;
                    foreach (object element in control.MainPanel.Items)
                    {
                        RecentPinItem pinItem = element as RecentPinItem;
                        DorvetecCommand itemCommand;
                        if (pinItem != null && commandsByItem.TryGetValue(pinItem, out itemCommand))
                        {
                            // Each old item is removed from its command's instance list before it
                            // leaves the panel, so that command no longer drives an item that is
                            // gone.
                            command.GetCommandManager().GetCommands().Find(itemCommand).GetInstances().Remove(pinItem);
                            commandsByItem.Remove(pinItem);
                            removedItems.Add(pinItem);
                        }
                    }
                    foreach (RecentPinItem pinItem in removedItems)
                    {
                        control.MainPanel.Items.Remove(pinItem);
                    }
                    // A value that is not an IList<IMenuItem> leaves the panel holding only items
                    // this adapter did not create.
                    menuItems = command.EvaluateValue() as IList<IMenuItem>;
                    if (menuItems != null)
                    {
                        foreach (IMenuItem menuItem in menuItems)
                        {
                            RecentPinItem pinItem = new RecentPinItem();
                            pinItem.ImageOptions.ItemNormal.Image = menuItem.Icon;
                            pinItem.Caption = menuItem.Text;
                            pinItem.Description = menuItem.Description;
                            pinItem.ShowDescription = true;
                            pinItem.PinButtonVisibility = RecentPinButtonVisibility.Never;
                            pinItem.GlyphAlignment = RecentPinItemGlyphAlignment.Center;
                            // The Tag carries the menu item's command parameter;
                            // RecentPinItemBinding passes a pin item's Tag to its command on
                            // click.
                            pinItem.Tag = menuItem.CommandParameter;
                            control.MainPanel.Items.Add(pinItem);
                            // Each new item is registered as an instance of the menu item's own
                            // command, not the panel's command, and recorded in commandsByItem for
                            // the next rebuild.
                            command.GetCommandManager().GetCommands().Find(menuItem.Command).GetInstances().Add(pinItem);
                            commandsByItem.Add(pinItem, menuItem.Command);
                        }
                    }
                }
                finally
                {
                    // ResumeLayout runs in finally so layout resumes even if a lookup or
                    // registration throws partway through.
                    control.ResumeLayout();
                }
            }
        }
    }

    internal class RecentPinItemBinding : ControlAdapter
    {
        public override void InstanceAdded(object target, CommandItem command)
        {
            RecentPinItem pinItem = target as RecentPinItem;
            if (pinItem != null)
            {
                pinItem.ItemClick += new RecentItemEventHandler(OnItemClick);
            }
            base.InstanceAdded(target, command);
        }

        private async void OnItemClick(object sender, RecentItemEventArgs e)
        {
            CommandItem command = GetCommand(sender);
            RecentPinItem pinItem = sender as RecentPinItem;
            // The Tag becomes the command's current value. The backstage view two parents above
            // the recent control is then closed, and DoEvents pumps pending messages so it
            // disappears before the command runs.
            command.SetCurrentValue(pinItem.Tag);
            (pinItem.RecentControl?.Parent?.Parent as BackstageViewControl).Close();
            Application.DoEvents();
            await command.ExecuteAsync();
        }

        public override void Caption(object target, string caption)
        {
            (target as RecentPinItem).Caption = caption;
        }

        public override void ShortDescription(object target, string description)
        {
            (target as RecentPinItem).Description = description;
        }

        public override void Available(object target, bool available)
        {
            (target as RecentPinItem).Visible = available;
        }
    }

    internal class HeaderButtonBinding : ControlAdapter
    {
        public override void InstanceAdded(object target, CommandItem command)
        {
            (target as CustomHeaderButton).Click += new EventHandler(OnClick);
            (target as CustomHeaderButton).ToolTip = command.GetLongDescription();
            base.InstanceAdded(target, command);
        }

        public override void InstanceRemoved(object target)
        {
            (target as CustomHeaderButton).Click -= new EventHandler(OnClick);
            base.InstanceRemoved(target);
        }

        private void OnClick(object sender, EventArgs e)
        {
            CommandItem command = GetCommand(sender);
            // Clicks on a button with no command are ignored.
            if (command != null)
            {
                command.Execute();
            }
        }

        public override void Visible(object target, bool visible)
        {
            (target as CustomHeaderButton).Visible = visible;
        }

        public override void Enable(object target, bool enabled)
        {
            (target as CustomHeaderButton).Enabled = enabled;
        }

        public override void Caption(object target, string caption)
        {
            (target as CustomHeaderButton).Caption = caption;
        }

        public override void LongDescription(object target, string description)
        {
            (target as CustomHeaderButton).ToolTip = description;
        }
    }
}
