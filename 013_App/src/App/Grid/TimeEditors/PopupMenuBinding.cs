/*
 * Fills a DevExpress popup menu from its command just before it opens. BeforePopup evaluates the
 * command's value. A list of IMenuItem entries becomes headers and buttons, and each button is
 * tied to its command through the command manager chain and recorded in _pendingButtons. A list of
 * IProcessInfo entries becomes buttons that set the process as the command's current value and
 * execute it. Buttons recorded on an earlier opening are passed back to the chain with their
 * command before the links are cleared. An empty result cancels the opening, and adjust_widths
 * then sizes each description from MeasureBalancedWidth and the ribbon's DPI.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraBars;

using Dorvetec.Subdermal;

using App.Commands;
using App.Dashboards;
using App.Editors;
using Commands;
using Presentation;
using App.Resources;

namespace App.Grid.TimeEditors
{
    class PopupMenuBinding : ControlAdapter
    {
        /// <summary>
        /// Optional static hook called on every command button as it is built, with the button, its
        /// command and its parameter, before the button is tied to the command chain.
        /// </summary>
        public static Action<BarButtonItem, DorvetecCommand, object> CommandAction { get; set; }

        public override void InstanceAdded(object instance, CommandItem addInData)
        {
            var popup = (PopupMenu)instance;
            CancelEventHandler beforePopupHandler = BeforePopup;
            popup.BeforePopup -= beforePopupHandler;
            popup.BeforePopup += beforePopupHandler;

            // A blank or whitespace caption keeps whatever caption the menu already has.
            if (!string.IsNullOrWhiteSpace(addInData.GetCaption())) // caption for the flyout
                popup.MenuCaption = addInData.GetCaption();

            base.InstanceAdded(instance, addInData);
        }

        /// <summary>
        /// Adds the items to the popup menu before it is opened
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BeforePopup(object sender, CancelEventArgs e) // Called in the UI thread with the PopupMenu (sender)
        {
            var p = (PopupMenu)sender;
            var data = GetCommand(sender);
            ItemClickEventHandler processClickHandler = null;

            // For this command the menu keeps its current links; only description widths are
            // recalculated, and the opening is never cancelled.
            if (data.GetCommand() == DorvetecCommand.NoneButStillExtend)
            {
                adjust_widths(p);
                return;
            }

            foreach (BarItemLink link in p.ItemLinks)
            {
                if (link.Item is BarButtonItem item && _pendingButtons.TryGetValue(item, out var cancellingCommand))
                {
                    data.GetCommandManager().GetCommands().A(cancellingCommand).A().a(item);
                    _pendingButtons.Remove(item);
                }
            }

            p.ItemLinks.Clear();

            var userData = data.EvaluateValue();

            if (userData is IList<IMenuItem> commands)
            {
                // A separator entry adds no link; it sets this flag so the next button starts a
                // new group. Headers leave the flag pending, consecutive separators collapse into
                // one, and a trailing separator is dropped.
                bool isSeparatorNext = false;

                foreach (var command in commands)
                {
                    if (command.IsSeparator)
                        isSeparatorNext = true;
                    else if ((command as CommandMenuItem).IsHeader)
                    {
                        p.ItemLinks.Add(new BarHeaderItem { Caption = command.Text });
                    }
                    else
                    {
                        // Ampersands are doubled so they show literally instead of marking a
                        // mnemonic.
                        var item = new BarButtonItem
                        {
                            Caption = command.Text.Replace("&", "&&"),
                            Tag = command.CommandParameter,
                            Description = command.Description,
                            CloseSubMenuOnClick = command.CloseMenuOnClick
                        };

                        if (command.IsCheckBox)
                        {
                            item.ButtonStyle = BarButtonStyle.Check;
                            item.Down = command.Checked;
                        }
                        if (command.Icon is not null)
                            item.Glyph = command.Icon;

                        CommandAction?.Invoke(item,
                                    command.Command,
                                    command.CommandParameter);

                        data.GetCommandManager().GetCommands().A(command.Command).A().A(item);

                        ToolTipHelper.ApplyToolTip(item, command.ShortDescription, command.Description);

                        p.ItemLinks.Add(item, isSeparatorNext);
                        isSeparatorNext = false;

                        _pendingButtons.Add(item, command.Command);
                    }
                }
            }
            else if (userData is IList<IProcessInfo> processes)
            {
                foreach (var process in processes)
                {
                    BarButtonItem item = new BarButtonItem { Caption = process.Name, Tag = process, Enabled = process.Enabled };
                    // One handler is created lazily and shared by every process button; it reads
                    // the process back from the clicked item's Tag. These buttons are not tracked
                    // in _pendingButtons.
                    item.ItemClick += processClickHandler ?? (processClickHandler = (itemSender, itemArgs) => { data.SetCurrentValue(itemArgs.Item.Tag); data.Execute(); });
                    item.Glyph = process.IsInterfaceProcess ? ImageResources.InterfaceProcess : ImageResources.UserProcess;
                    p.ItemLinks.Add(item);
                }
            }

            if (p.ItemLinks.Count == 0)
            {
                e.Cancel = true; // Not showing the flyout as there is no content
            }

            adjust_widths(p);
        }

        private void adjust_widths(PopupMenu p)
        {
            // Widths are measured at 96 DPI and then scaled. At 144 DPI the scale is 1.5, so a
            // measured 200 becomes (200 + 74) * 1.5 = 411.
            float scale = p.Ribbon.DeviceDpi / 96f;
            foreach (BarItemLink link in p.ItemLinks)
            {
                BarItem item = link.Item;
                if (item.Description is not null)
                {
                    int width = MeasureBalancedWidth(item.Description, item.ItemAppearance.Normal.GetFont());

                    width += 74;
                    item.DescriptionMaxWidth = (int)(width * scale);
                }
            }
        }

        public override void Caption(object instance, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                ((PopupMenu)instance).MenuCaption = text;
            }
            base.Caption(instance, text);
        }

        /// <summary>
        /// Need to track when we've added these since the Tag may be user defined
        /// </summary>
        Dictionary<BarButtonItem, DorvetecCommand> _pendingButtons = new Dictionary<BarButtonItem, DorvetecCommand>();

        /// <summary>
        /// Finds the smallest width over which the words of the text can be split into two lines
        /// </summary>
        /// <param name="s"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        internal static int MeasureBalancedWidth(string s, Font font)
        {
            // Each split point i puts the first i words on one line and the rest on another, and
            // the wider half is the width needed for that split; the minimum over all splits is
            // kept. For example, if splitting after the first word gives halves of 30 and 60
            // pixels and splitting after the second gives 70 and 25, the result is 60.
            var terms = s.Split(' ');

            var firstEven = int.MaxValue;
            for (int i = 1; i < terms.Length; ++i)
            {
                string lhs = string.Join(" ", terms, 0, i);
                string rhs = string.Join(" ", terms, i, terms.Length - i);
                var wi1 = TextRenderer.MeasureText(lhs, font).Width;
                var wi2 = TextRenderer.MeasureText(rhs, font).Width;

                int maxW = Math.Max(wi1, wi2);
                if (maxW < firstEven)
                    firstEven = maxW;
            }

            // Text with a single word has no split point and returns its whole width.
            return firstEven == int.MaxValue ? TextRenderer.MeasureText(s, font).Width : firstEven;
        }
    }
}
