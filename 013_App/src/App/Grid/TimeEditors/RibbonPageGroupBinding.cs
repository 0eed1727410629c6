/*
 * Binds a DevExpress ribbon page group to a command. Its caption button executes the command,
 * Visible toggles the group, and a bool value from SetValue shows or hides the caption button.
 */
using DevExpress.Utils;
using DevExpress.XtraBars.Ribbon;
using Commands;

namespace App.Grid.TimeEditors
{
    class RibbonPageGroupBinding : ControlAdapter
    {
        /// <summary>
        /// Hooks the group's caption button click
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="addInData"></param>
        public override void InstanceAdded(object instance, CommandItem addInData)
        {
            RibbonPageGroup group = instance as RibbonPageGroup;
            // The click handler is attached when the caption button is shown or left at its
            // default visibility; detaching first keeps one handler per group.
            if (group.ShowCaptionButton || group.CaptionButtonVisible == DefaultBoolean.Default)
            {
                RibbonPageGroupEventHandler captionButtonClickHandler = CaptionButtonClicked;
                group.CaptionButtonClick -= captionButtonClickHandler;
                group.CaptionButtonClick += captionButtonClickHandler;
            }
            base.InstanceAdded(instance, addInData);
        }

        /// <summary>
        /// Group caption button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CaptionButtonClicked(object sender, RibbonPageGroupEventArgs e)
        {
            if (e.PageGroup is not null)
            {
                CommandItem groupData = GetCommand(e.PageGroup);
                // A group with no command found does nothing on click.
                groupData?.Execute();
            }
        }

        /// <summary>
        /// Group visibility
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="value"></param>
        public override void Visible(object instance, bool value)
        {
            RibbonPageGroup group = instance as RibbonPageGroup;
            if (group is not null && group.Visible != value)
            {
                // Hiding always applies; showing needs a page that is itself visible, so a group
                // on a hidden page stays hidden.
                if (!value || (group.Page is not null && group.Page.Visible))
                {
                    group.Visible = value;
                }
            }
        }

        /// <summary>
        /// Group caption button visibility
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="value"></param>
        public override void SetValue(object instance, object value)
        {
            RibbonPageGroup group = instance as RibbonPageGroup;
            if (group is not null && value is bool)
            {
                var on = (bool)value;
                if (on)
                {
                    // Turning the button on attaches the handler for groups that were skipped in
                    // InstanceAdded; turning it off leaves the handler in place and only hides the
                    // button. Non-bool values are ignored.
                    RibbonPageGroupEventHandler captionButtonClickHandler = CaptionButtonClicked;
                    group.CaptionButtonClick -= captionButtonClickHandler;
                    group.CaptionButtonClick += captionButtonClickHandler;
                }
                group.CaptionButtonVisible = on ? DefaultBoolean.True : DefaultBoolean.False;
            }
        }
    }
}
