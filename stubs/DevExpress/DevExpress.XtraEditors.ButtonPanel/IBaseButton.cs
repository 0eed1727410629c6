// Stand-in for DevExpress XtraEditors.ButtonPanel / ButtonsPanelControl and XtraBars.Docking2010's button types:
// the header buttons of group boxes and layout groups, and their click event.
using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DevExpress.XtraBars.Docking2010
{
    public enum ButtonStyle { PushButton, CheckButton, Separator }

    public class BaseButtonEventArgs : EventArgs
    {
        public BaseButtonEventArgs(DevExpress.XtraEditors.ButtonPanel.IBaseButton button)
        {
            Button = button;
        }

        public DevExpress.XtraEditors.ButtonPanel.IBaseButton Button { get; }
    }

    public delegate void BaseButtonEventHandler(object sender, BaseButtonEventArgs e);
}

namespace DevExpress.XtraEditors.ButtonPanel
{
    public interface IBaseButton
    {
        IButtonProperties Properties { get; }
    }

    public interface IButtonProperties
    {
        string Caption { get; set; }
        bool Visible { get; set; }
        bool Enabled { get; set; }
        object Tag { get; set; }
        string ToolTip { get; set; }
        DevExpress.XtraBars.Docking2010.ButtonStyle Style { get; set; }
        Image Image { get; set; }
        bool Checked { get; set; }
    }

    public class BaseButtonProperties : IButtonProperties
    {
        public string Caption { get; set; } = string.Empty;
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public object Tag { get; set; }
        public string ToolTip { get; set; }
        public DevExpress.XtraBars.Docking2010.ButtonStyle Style { get; set; }
        public Image Image { get; set; }
        public bool Checked { get; set; }
    }
}

namespace DevExpress.XtraEditors.ButtonsPanelControl
{
    public class ButtonImageOptions
    {
        public Image Image { get; set; }
        public Utils.Svg.SvgImage SvgImage { get; set; }
    }

    public class GroupBoxButton : ButtonPanel.IBaseButton
    {
        public GroupBoxButton() { }

        public GroupBoxButton(string caption, bool useCaption, ButtonImageOptions imageOptions, DevExpress.XtraBars.Docking2010.ButtonStyle style, string toolTip, int width, bool enabled, DevExpress.Utils.SuperToolTip superTip, bool visible, bool isChecked, bool useImage, object tag, int groupIndex)
        {
            Properties.Caption = caption;
            Properties.Image = imageOptions?.Image;
            Properties.Style = style;
            Properties.ToolTip = toolTip;
            Properties.Enabled = enabled;
            Properties.Visible = visible;
            Properties.Checked = isChecked;
            Properties.Tag = tag;
        }

        public ButtonPanel.IButtonProperties Properties { get; } = new ButtonPanel.BaseButtonProperties();
        public string Caption { get => Properties.Caption; set => Properties.Caption = value; }
        public bool Visible { get => Properties.Visible; set => Properties.Visible = value; }
        public bool Enabled { get => Properties.Enabled; set => Properties.Enabled = value; }
    }

    public class GroupBoxButtonCollection : Collection<ButtonPanel.IBaseButton>
    {
        public void AddRange(ButtonPanel.IBaseButton[] buttons)
        {
            foreach (var button in buttons)
                Add(button);
        }
    }
}
