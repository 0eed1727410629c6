/*
 * Binds DevExpress ribbon static items to commands so they act like links: a click executes the
 * command, and a MouseMove handler on the whole ribbon shows a hand cursor over any static item.
 * SetValue updates the item's glyph, caption and text color from a tuple, or its caption alone
 * from a plain value. The five colors live in static fields shared by every instance and are set
 * through SetColors.
 */
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraBars.Ribbon.ViewInfo;

using DevExpress.LookAndFeel;

using AutoCompleteUi;
using Commands;

namespace App.Grid.TimeEditors
{
    class RibbonStaticItemBinding : ControlAdapter
    {
        RibbonControl _ribbonControl;

        public RibbonStaticItemBinding(RibbonControl ribbonControl)
        {
            _ribbonControl = ribbonControl;
            // The ribbon hook is installed once per binding instance, not per item, and covers
            // every BarStaticItem under the pointer, bound or not.
            _ribbonControl.MouseMove += behavesLikeLinkLabel;
        }

        public override void InstanceAdded(object instance, CommandItem addInData)
        {
            ((BarStaticItem)instance).ItemClick += C_ItemClick;
            
            base.InstanceAdded(instance, addInData);
        }

        void behavesLikeLinkLabel(object sender, MouseEventArgs e)
        {
            RibbonHitInfo hi = _ribbonControl.CalcHitInfo(e.Location);

            // Anywhere else, including gaps between items, the cursor override is cleared.
            _ribbonControl.Cursor = hi.InItem && hi.Item is not null && hi.Item.Item is BarStaticItem ? Cursors.Hand : null;
        }

        private void C_ItemClick(object sender, ItemClickEventArgs e)
        {
            GetCommand(e.Item).Execute();
        }

        public override void Enable(object instance, bool value)
        {
            ((BarStaticItem)instance).Enabled = value;
        }

        public override void Visible(object instance, bool value)
        {
            ((BarStaticItem)instance).Visibility = value ? BarItemVisibility.Always : BarItemVisibility.Never;
        }

        /// <summary>
        /// Currently used for static item glyph and caption updates
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="value"></param>
        public override void SetValue(object instance, object value)
        {
            // Tuple layout: [0] is the glyph Image or null, [1] is the caption, where null becomes
            // empty, and an optional [2] is a NotificationKind choosing the text color. Any
            // non-array value becomes the caption after TextWrapper.StripTagsAndWrap.
            if (value is object[])
            {
                var dirty = false;
                object[] tuple = (object[])value;
                var staticItem = (BarStaticItem)instance;
                var glyphImage = (Image)tuple[0];
                // The glyph comparison is by reference, so a different Image object counts as a
                // change even if it looks the same.
                if (staticItem.Glyph != glyphImage)
                {
                    staticItem.Glyph = glyphImage;
                    dirty = true;
                }
                var oldCaption = staticItem.Caption;
                staticItem.Caption = tuple[1] == null ? string.Empty : tuple[1].ToString();
                if (oldCaption != staticItem.Caption)
                {
                    dirty = true;
                }
                // Kinds not listed in the switch keep the current fore color.
                if (tuple.Length > 2 && tuple[2] is NotificationKind)
                {
                    var color = (NotificationKind)tuple[2];
                    var foreColor = staticItem.Appearance.ForeColor;
                    switch (color)
                    {
                        case NotificationKind.Normal:
                            foreColor = _blackColor;
                            break;
                        case NotificationKind.Option1:
                            foreColor = _blueColor;
                            break;
                        case NotificationKind.Option2:
                            foreColor = _grayColor;
                            break;
                        case NotificationKind.Option3:
                            foreColor = _greenColor;
                            break;
                        case NotificationKind.Option4:
                            foreColor = _redColor;
                            break;
                    }
                    if (staticItem.Appearance.ForeColor != foreColor)
                    {
                        staticItem.Appearance.ForeColor = foreColor;
                        dirty = true;
                    }
                }
                // Refresh runs only when the glyph, caption or color actually changed, avoiding a
                // refresh on repeated identical updates.
                if (dirty)
                {
                    staticItem.Refresh();
                }
            }
            else
            {
                ((BarStaticItem)instance).Caption = TextWrapper.StripTagsAndWrap(value == null ? string.Empty : value.ToString());
            }
        }

        /// <summary>
        /// Until SetColors is called these hold default(Color), the empty color.
        /// </summary>
        private static System.Drawing.Color _blackColor;
        private static System.Drawing.Color _blueColor;
        private static System.Drawing.Color _grayColor;
        private static System.Drawing.Color _greenColor;
        private static System.Drawing.Color _redColor;

        /// <summary>
        /// Sets the fore colors used for the static item states.
        /// </summary>
        /// <param name="colorBlack"></param>
        /// <param name="colorBlue"></param>
        /// <param name="colorGray"></param>
        /// <param name="colorGreen"></param>
        /// <param name="colorRed"></param>
        public static void SetColors(Color colorBlack, Color colorBlue, Color colorGray, Color colorGreen, Color colorRed)
        {
            _blackColor = colorBlack;
            _blueColor = colorBlue;
            _grayColor = colorGray;
            _greenColor = colorGreen;
            _redColor = colorRed;
        }

    }
}
