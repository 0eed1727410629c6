/*
 * Reads theme colors from the DevExpress default look and feel so callers get colors that match
 * the active skin. Nothing is cached: each call fetches the look and feel and the skin again, so
 * it returns the colors of whatever skin is active at that moment. The highlight color is the
 * system highlight color mapped through the skin.
 */
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using System.Drawing;

namespace App.Dashboards
{
    internal static class SkinColors
    {
        private static UserLookAndFeel GetLookAndFeel() => UserLookAndFeel.Default;

        public static Skin GetSkin() => CommonSkins.GetSkin(GetLookAndFeel());

        public static Color GetControlTextColor() => GetSkin().Colors.GetColor(CommonColors.ControlText);

        public static Color GetInformationColor() => CommonColors.GetInformationColor(GetLookAndFeel());

        public static Color GetQuestionColor() => CommonColors.GetQuestionColor(GetLookAndFeel());

        public static Color GetWarningColor() => CommonColors.GetWarningColor(GetLookAndFeel());

        public static Color GetCriticalColor() => CommonColors.GetCriticalColor(GetLookAndFeel());

        public static Color GetHighlightColor() => GetSkin().TranslateColor(SystemColors.Highlight);
    }    

}
