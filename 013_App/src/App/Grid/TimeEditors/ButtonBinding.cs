/*
 * Adapts a DevExpress bar button to a command. InstanceAdded applies the tooltip and hooks clicks.
 * A click pushes the button's Tag into the command and awaits its execution. The other overrides
 * map enabled state, availability (as Visibility), check state, caption and tooltip text onto the
 * button. Identifier sets the visible caption, while the Caption override sets only the tooltip
 * title.
 */
using DevExpress.XtraBars;
using Commands;
using App.Dashboards;

namespace App.Grid.TimeEditors
{
    class ButtonBinding : ControlAdapter
    {
        public override void InstanceAdded(object instance, CommandItem addInData)
        {
            BarButtonItem button = (BarButtonItem)instance;
            ToolTipHelper.ApplyToolTip(button, addInData.GetShortDescription(), addInData.GetLongDescription());

            // Buttons whose drop-down part is active get no click hook; every other style runs the
            // command on click. Removing the handler before adding it keeps a repeated
            // InstanceAdded on the same button from running the command twice.
            if (button.ButtonStyle != BarButtonStyle.DropDown || !button.ActAsDropDown)
            {
                ItemClickEventHandler clickHandler = OnButtonItemClick;
                button.ItemClick -= clickHandler;
                button.ItemClick += clickHandler;
            }

            base.InstanceAdded(instance, addInData);
        }

        private async void OnButtonItemClick(object sender, ItemClickEventArgs e) // We're in the UI thread here
        {
            CommandItem c = GetCommand(e.Item);
            c.SetCurrentValue(e.Item.Tag);
            // The command is marked suppressed when the click event carries no link, and the flag
            // is reset only after the awaited execution finishes.
            c.SetSuppressed(e.Link == null);

            await c.ExecuteAsync();

            c.SetSuppressed(false);
        }

        public override void Enable(object instance, bool value)
        {
            try
            {
                ((BarButtonItem)instance).Enabled = value;
            }
            catch { }
        }

        public override void Available(object instance, bool value)
        {
            try
            {
                ((BarButtonItem)instance).Visibility = value ? BarItemVisibility.Always : BarItemVisibility.Never;
            }
            catch { }
        }

        public override void SetValue(object instance, object value)
        {
            try
            {
                BarButtonItem item = (BarButtonItem)instance;
                // Check state is written only for bool values on Check or CheckDropDown buttons;
                // anything else is ignored, and a failed cast is swallowed as in the other
                // setters.
                if (value is bool && (item.ButtonStyle == BarButtonStyle.Check ||
                                      item.ButtonStyle == BarButtonStyle.CheckDropDown))
                    item.Down = (bool)value;
            }
            catch { }
        }

        public override void Identifier(object instance, string identifier)
        {
            try
            {
                ((BarButtonItem)instance).Caption = identifier;
            }
            catch { }
        }


        public override void ShortDescription(object instance, string description)
        {
            try
            {
                ((BarButtonItem)instance).Description = description;
            }
            catch { }
        }


        public override void LongDescription(object instance, string description)
        {
            ToolTipHelper.SetToolTipText(instance, description);
        }


        public override void Caption(object instance, string caption)
        {
            ToolTipHelper.SetToolTipTitle(instance, caption);
        }
    }
}
