// Stand-in for DevExpress Utils: SuperToolTip, a tooltip of several rows (title, text, separators), and its rows.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DevExpress.Utils
{
    public abstract class BaseToolTipItem
    {
        public DefaultBoolean AllowHtmlText { get; set; }

        public abstract string GetText();
    }

    public class ToolTipItem : BaseToolTipItem
    {
        public string Text { get; set; } = string.Empty;
        public Image Image { get; set; }
        public int LeftIndent { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public override string GetText() => Text;
    }

    public class ToolTipTitleItem : ToolTipItem
    {
    }

    public class ToolTipSeparatorItem : BaseToolTipItem
    {
        public override string GetText() => new string('-', 20);
    }

    public class ToolTipItemCollection : List<BaseToolTipItem>
    {
    }

    public class SuperToolTip
    {
        public ToolTipItemCollection Items { get; } = new ToolTipItemCollection();
        public DefaultBoolean AllowHtmlText { get; set; }
        public int MaxWidth { get; set; }

        public bool IsEmpty => Items.Count == 0;

        /// <summary>The rows as plain text, one per line, as a plain tooltip shows them.</summary>
        public override string ToString() => string.Join("\n", Items.Select(item => item.GetText()).Where(text => !string.IsNullOrEmpty(text)));
    }
}
