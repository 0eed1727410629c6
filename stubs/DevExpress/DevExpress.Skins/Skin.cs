// Stand-in for DevExpress Skins: the skins that paint the suite's controls (per skin name and product, elements with
// an image, colours, border and margins, and a colour table); kept here as data that callers can read and change,
// with system colours as the defaults since WinForms paints the controls itself.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;

namespace DevExpress.Skins
{
    public enum SkinProductId { Common, Editors, Bars, Ribbon, Grid, Docking, Navigation, Tab, Form, Reports, Dashboard, Charts, Gauges, TreeList, Layout }

    public enum SkinCategory { Unknown, Standard, Dark, Light, FunctionalDark, FunctionalLight, HighContrast, Bonus, Theme, Office }

    public class SkinImage
    {
        public Image Image { get; private set; }
        public Color TransparentColor { get; private set; }

        public void SetImage(Image image, Color transparentColor)
        {
            Image = image;
            TransparentColor = transparentColor;
        }
    }

    public class SkinColor
    {
        public Color BackColor { get; set; } = Color.Empty;
        public Color BackColor2 { get; set; } = Color.Empty;
        public Color ForeColor { get; set; } = Color.Empty;
        public Color SolidImageCenterColor { get; set; } = Color.Empty;
    }

    public class SkinBorder
    {
        public Color All { get; private set; } = Color.Empty;
        public int Thin { get; set; } = 1;

        public void SetBorderColor(Color color) => All = color;
    }

    public class SkinPaddingEdges
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }
    }

    public class SkinElement
    {
        private Image actualImage;

        internal SkinElement(string name)
        {
            ElementName = name;
        }

        public string ElementName { get; }
        public SkinImage Image { get; } = new SkinImage();
        public SkinImage Glyph { get; } = new SkinImage();
        public SkinColor Color { get; } = new SkinColor();
        public SkinBorder Border { get; } = new SkinBorder();
        public SkinPaddingEdges ContentMargins { get; } = new SkinPaddingEdges();
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>The element's image: the one set, or a plain image of the element's colour.</summary>
        public Image GetActualImage()
        {
            if (actualImage != null)
                return actualImage;
            if (Image.Image != null)
                return Image.Image;
            var bitmap = new Bitmap(32, 8);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(Color.BackColor.IsEmpty ? SystemColors.Control : Color.BackColor))
                graphics.FillRectangle(brush, 0, 0, bitmap.Width, bitmap.Height);
            actualImage = bitmap;
            return actualImage;
        }

        public void SetActualImage(Image image, bool updateImage)
        {
            actualImage = image;
            if (updateImage)
                Image.SetImage(image, System.Drawing.Color.Empty);
        }
    }

    public class SkinColors
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Color GetColor(string name) => GetColor(name, Color.Empty);

        public Color GetColor(string name, Color defaultColor)
        {
            if (colors.TryGetValue(name, out var color))
                return color;
            return CommonColors.SystemColorFor(name, defaultColor);
        }

        public void SetColor(string name, Color color) => colors[name] = color;

        public Color this[string name]
        {
            get => GetColor(name);
            set => colors[name] = value;
        }
    }

    public class SvgPalette
    {
        public string Name { get; set; }
    }

    public class Skin
    {
        private readonly Dictionary<string, SkinElement> elements = new Dictionary<string, SkinElement>();

        internal Skin(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public SkinColors Colors { get; } = new SkinColors();
        public Dictionary<string, SvgPalette> CustomSvgPalettes { get; } = new Dictionary<string, SvgPalette>();
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public SkinElement this[string elementName]
        {
            get
            {
                if (!elements.TryGetValue(elementName, out var element))
                    elements[elementName] = element = new SkinElement(elementName);
                return element;
            }
        }

        /// <summary>A system colour as this skin paints it (the skin's colour of that name, or the colour itself).</summary>
        public Color TranslateColor(Color color) => color.IsSystemColor ? Colors.GetColor(color.Name, color) : color;

        public Color GetSystemColor(Color color) => TranslateColor(color);
    }

    public static class SkinManager
    {
        private static readonly Dictionary<string, Skin> skins = new Dictionary<string, Skin>();

        public static SkinManager2 Default { get; } = new SkinManager2();

        internal static Skin GetSkin(SkinProductId product, UserLookAndFeel lookAndFeel)
        {
            var skinName = (lookAndFeel ?? UserLookAndFeel.Default).ActiveSkinName;
            if (!Default.Skins.Contains(skinName))
                Default.Skins.Add(skinName);
            var name = product + "/" + skinName;
            lock (skins)
            {
                if (!skins.TryGetValue(name, out var skin))
                    skins[name] = skin = new Skin(name);
                return skin;
            }
        }

        public static SkinElement GetSkinElement(SkinProductId product, UserLookAndFeel lookAndFeel, string elementName) => GetSkin(product, lookAndFeel)[elementName];

        public static void EnableFormSkins() { }

        public static void EnableMdiFormSkins() { }
    }

    /// <summary>The skin names in use so far (each name a look-and-feel has asked for).</summary>
    public class SkinManager2
    {
        public List<string> Skins { get; } = new List<string>();
    }

    public static class CommonColors
    {
        public const string Control = "Control";
        public const string ControlText = "ControlText";
        public const string Window = "Window";
        public const string WindowText = "WindowText";
        public const string Highlight = "Highlight";
        public const string HighlightText = "HighlightText";
        public const string HideSelection = "HideSelection";
        public const string InactiveCaptionText = "InactiveCaptionText";
        public const string DisabledText = "DisabledText";
        public const string Info = "Info";
        public const string InfoText = "InfoText";
        public const string Critical = "Critical";
        public const string Warning = "Warning";
        public const string Information = "Information";
        public const string Question = "Question";
        public const string Success = "Success";

        internal static Color SystemColorFor(string name, Color defaultColor)
        {
            switch (name)
            {
                case Control: return SystemColors.Control;
                case ControlText: return SystemColors.ControlText;
                case Window: return SystemColors.Window;
                case WindowText: return SystemColors.WindowText;
                case Highlight: return SystemColors.Highlight;
                case HighlightText: return SystemColors.HighlightText;
                case HideSelection: return SystemColors.InactiveCaption;
                case InactiveCaptionText: return SystemColors.InactiveCaptionText;
                case DisabledText: return SystemColors.GrayText;
                case Info: return SystemColors.Info;
                case InfoText: return SystemColors.InfoText;
                case Critical: return Color.FromArgb(0xE8, 0x11, 0x23);
                case Warning: return Color.FromArgb(0xFF, 0xB9, 0x00);
                case Information: return Color.FromArgb(0x00, 0x78, 0xD7);
                case Question: return Color.FromArgb(0x00, 0x78, 0xD7);
                case Success: return Color.FromArgb(0x10, 0x7C, 0x10);
                default:
                    var known = Color.FromName(name);
                    return known.IsKnownColor ? known : defaultColor;
            }
        }

        public static Color GetCriticalColor(UserLookAndFeel lookAndFeel) => CommonSkins.GetSkin(lookAndFeel).Colors.GetColor(Critical);

        public static Color GetWarningColor(UserLookAndFeel lookAndFeel) => CommonSkins.GetSkin(lookAndFeel).Colors.GetColor(Warning);

        public static Color GetInformationColor(UserLookAndFeel lookAndFeel) => CommonSkins.GetSkin(lookAndFeel).Colors.GetColor(Information);

        public static Color GetQuestionColor(UserLookAndFeel lookAndFeel) => CommonSkins.GetSkin(lookAndFeel).Colors.GetColor(Question);
    }

    public static class CommonSkins
    {
        public static Skin GetSkin(UserLookAndFeel lookAndFeel) => SkinManager.GetSkin(SkinProductId.Common, lookAndFeel);

        public static Skin GetSkin(ISupportLookAndFeel provider) => GetSkin(provider?.LookAndFeel);
    }

    public static class EditorsSkins
    {
        public static Skin GetSkin(UserLookAndFeel lookAndFeel) => SkinManager.GetSkin(SkinProductId.Editors, lookAndFeel);
    }

    public static class BarSkins
    {
        public const string SkinCategory = "Category";

        public static Skin GetSkin(UserLookAndFeel lookAndFeel) => SkinManager.GetSkin(SkinProductId.Bars, lookAndFeel);
    }

    public static class RibbonSkins
    {
        public const string SkinApplicationButton = "ApplicationButton";
        public const string SkinApplicationButton2010 = "ApplicationButton2010";
        public const string SkinContextTabCategory = "ContextTabCategory";

        public static Skin GetSkin(UserLookAndFeel lookAndFeel) => SkinManager.GetSkin(SkinProductId.Ribbon, lookAndFeel);
    }

    public static class GridSkins
    {
        public const string SkinWinExplorerViewItem = "WinExplorerViewItem";
        public const string SkinGridRow = "GridRow";

        public static Skin GetSkin(UserLookAndFeel lookAndFeel) => SkinManager.GetSkin(SkinProductId.Grid, lookAndFeel);

        public static Skin GetSkin(object view) => SkinManager.GetSkin(SkinProductId.Grid, (view as ISupportLookAndFeel)?.LookAndFeel);
    }
}
