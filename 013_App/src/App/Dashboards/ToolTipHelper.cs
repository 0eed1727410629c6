using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace App.Dashboards
{
    /// <summary>
    /// Builds the two-row super tooltip, with the title in row 0 and the text in row 1. The setters
    /// below rely on that layout.
    /// </summary>
    class ToolTipHelper
    {
		// Since CaptionChanged and DescriptionChanged apply to all the controls, center that logic here
		static public void SetToolTipText(object selectedObject, string text)
		{
			// The cast throws unless the item is a BarItem.
			var control = (BarItem)selectedObject;
			SuperToolTip tip = control.SuperTip;
			// Items without a long description never get a SuperTip, so updates to them are
			// ignored.
			if ((tip != null) && (tip.Items.Count >= 2))
			{
				var textTip = tip.Items[1] as ToolTipItem;
				if (textTip != null)
					textTip.Text = text;
			}
		}

		static public void SetToolTipTitle(object selectedObject, string title)
		{
			var item = (BarItem)selectedObject;
			SuperToolTip tip = item.SuperTip;
			if ((tip != null) && (tip.Items.Count >= 1))
			{
				var toolTipItem = tip.Items[0] as ToolTipTitleItem;
				if (toolTipItem != null)
					toolTipItem.Text = title;
			}
		}

		static public void ApplyToolTip(BarItem barItem, string shortDescription, string longDescription)
		{
			// Empty descriptions leave the existing values untouched.
			if (!string.IsNullOrEmpty(shortDescription))
			{
				barItem.Description = shortDescription;
			}
			if (!string.IsNullOrEmpty(longDescription))
			{
				// Row 0 text uses the caption (less training for the user to parse this)
				var superTip1 = new ToolTipTitleItem();
				superTip1.Text = barItem.Caption;
				// caption typically ends in ":" but we don't want that to show here.
				if (superTip1.Text.EndsWith(":"))
					superTip1.Text = superTip1.Text.Remove(superTip1.Text.Length - 1);
				if ((barItem.ItemShortcut != null) && barItem.ItemShortcut != BarShortcut.Empty)
					superTip1.Text = superTip1.Text + " (" + barItem.ItemShortcut + ")";
				// Get glyph image if available; glyph can be null if image contained in large glyph
				var image = (barItem.LargeGlyph == null ? barItem.Glyph : barItem.LargeGlyph);

				var superTip2 = new ToolTipItem();
				superTip2.Appearance.Image = image;
				superTip2.Appearance.Options.UseImage = true;
            
				superTip2.Image = image;
				superTip2.LeftIndent = 6;
				superTip2.Text = longDescription;
				var newTip = new SuperToolTip();
				newTip.Items.Add(superTip1);
				newTip.Items.Add(superTip2);
				// HTML is allowed, so tags in the long description are rendered as formatting.
				newTip.AllowHtmlText = DefaultBoolean.True;
				barItem.SuperTip = newTip;
			}
		}
    }
}
