// Stand-in for DevExpress LookAndFeel: UserLookAndFeel (the skin name and palette a control or the whole program
// is painted with; here it is kept and reported, WinForms paints natively) and DefaultLookAndFeel.
using System;
using System.ComponentModel;

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }

    public class UserLookAndFeel : IDisposable
    {
        private static readonly UserLookAndFeel defaultLookAndFeel = new UserLookAndFeel(null);
        private string skinName = "DevExpress Style";
        private string paletteName = string.Empty;
        private bool useDefaultLookAndFeel = true;

        public UserLookAndFeel(object owner)
        {
            Owner = owner;
        }

        public static UserLookAndFeel Default => defaultLookAndFeel;

        public event EventHandler StyleChanged;

        public object Owner { get; }
        public LookAndFeelStyle Style { get; set; } = LookAndFeelStyle.Skin;
        public bool UseWindowsXPTheme { get; set; }

        public bool UseDefaultLookAndFeel
        {
            get => useDefaultLookAndFeel;
            set { useDefaultLookAndFeel = value; OnStyleChanged(); }
        }

        /// <summary>The look-and-feel in force: this one, or the program's default when this one follows it.</summary>
        public UserLookAndFeel ActiveLookAndFeel => useDefaultLookAndFeel && this != defaultLookAndFeel ? defaultLookAndFeel : this;

        public string SkinName
        {
            get => skinName;
            set
            {
                if (skinName == value)
                    return;
                skinName = value;
                useDefaultLookAndFeel = this == defaultLookAndFeel && useDefaultLookAndFeel;
                OnStyleChanged();
            }
        }

        public string ActiveSkinName => ActiveLookAndFeel.skinName;

        public string ActiveSvgPaletteName => ActiveLookAndFeel.paletteName;

        public void SetSkinStyle(string skinName) => SetSkinStyle(skinName, string.Empty);

        public void SetSkinStyle(string skinName, string paletteName)
        {
            this.skinName = skinName;
            this.paletteName = paletteName ?? string.Empty;
            Style = LookAndFeelStyle.Skin;
            OnStyleChanged();
        }

        public void SetDefaultStyle()
        {
            useDefaultLookAndFeel = true;
            OnStyleChanged();
        }

        public void Assign(UserLookAndFeel source)
        {
            skinName = source.skinName;
            paletteName = source.paletteName;
            Style = source.Style;
            useDefaultLookAndFeel = source.useDefaultLookAndFeel;
            OnStyleChanged();
        }

        protected virtual void OnStyleChanged()
        {
            StyleChanged?.Invoke(this, EventArgs.Empty);
            if (this == defaultLookAndFeel)
                DefaultStyleChanged?.Invoke(this, EventArgs.Empty);
        }

        internal static event EventHandler DefaultStyleChanged;

        public void Dispose() { }
    }

    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel() { }

        public DefaultLookAndFeel(IContainer container) : this()
        {
            container?.Add(this);
        }

        public UserLookAndFeel LookAndFeel => UserLookAndFeel.Default;
    }

    public interface ISupportLookAndFeel
    {
        bool IgnoreChildren { get; }

        UserLookAndFeel LookAndFeel { get; }
    }
}
