// Stand-in for DevExpress XtraEditors.Mask: the input mask settings of a text editor (kept; the editor checks
// numeric and regular-expression masks when the user leaves it).
namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, Custom, TimeSpan }

    public class MaskProperties
    {
        public MaskType MaskType { get; set; }
        public string EditMask { get; set; } = string.Empty;
        public bool UseMaskAsDisplayFormat { get; set; }
        public bool IgnoreMaskBlank { get; set; } = true;
        public bool BeepOnError { get; set; }
        public bool SaveLiteral { get; set; } = true;
        public bool ShowPlaceHolders { get; set; } = true;
        public char PlaceHolder { get; set; } = '_';
        public DevExpress.Utils.DefaultBoolean AutoComplete { get; set; }
        public System.Globalization.CultureInfo Culture { get; set; }
    }

    public class MaskSettings
    {
        public string MaskExpression { get; set; } = string.Empty;
        public string MaskManagerType { get; set; }

        public void Set(string name, object value)
        {
            if (name == "mask")
                MaskExpression = value?.ToString() ?? string.Empty;
        }
    }
}
