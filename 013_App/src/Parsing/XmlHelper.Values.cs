namespace Parsing
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Xml;
    using App.Memory;
    using Engine;

    /// <summary>
    /// The typed attribute readers and writers of XmlHelper. Values are written in the invariant
    /// culture (numbers round-trip, dates in the round-trip format, booleans as True/False, colours
    /// as their ARGB number, enums by name); a reader calls its setter only when the attribute is
    /// there and its text converts, so an absent or unreadable attribute leaves the default.
    /// The int and float readers take the number styles as an optional last parameter, so a
    /// setter that takes a double (which an int or a float would also convert to) picks the
    /// double reader.
    /// </summary>
    internal static partial class XmlHelper
    {
        private delegate bool Parser<T>(string text, out T value);

        /// <summary>Gives the value of the attribute to the setter; false when it is absent or does not convert.</summary>
        private static bool ReadAttributeValue<T>(XmlReader reader, string name, Action<T> setter, Parser<T> parse)
        {
            string text = reader?.GetAttribute(name);
            if (text == null || !parse(text, out T value))
                return false;
            setter(value);
            return true;
        }

        private static bool TryParse(string text, out string value)
        {
            value = text;
            return true;
        }

        private static bool TryParse(string text, out bool value)
        {
            text = text.Trim();
            if (bool.TryParse(text, out value))
                return true;
            if (text == "1" || text == "0")
            {
                value = text == "1";
                return true;
            }
            return false;
        }

        private static bool TryParse(string text, out double value) => double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);

        private static bool TryParse(string text, out DateTime value) => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value);

        private static bool TryParse(string text, out TimeSpan value) => TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out value);

        private static bool TryParse(string text, out Guid value) => Guid.TryParse(text, out value);

        private static bool TryParse(string text, out Location2 value) => Location2.TryParse(text, out value);

        /// <summary>A vector as its three numbers, the way DoubleVector3 writes itself.</summary>
        private static bool TryParse(string text, out DoubleVector3 value)
        {
            value = DoubleVector3.Zero;
            string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y)
                || !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double z))
                return false;
            value = new DoubleVector3(x, y, z);
            return true;
        }

        /// <summary>A colour as its ARGB number, or as a colour name.</summary>
        private static bool TryParse(string text, out Color value)
        {
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int argb))
            {
                value = Color.FromArgb(argb);
                return true;
            }
            value = Color.FromName(text.Trim());
            return value.IsKnownColor;
        }

        /// <summary>An enum by name (any case) or by number.</summary>
        private static bool TryParseEnum<TEnum>(string text, out TEnum value) where TEnum : struct, Enum => Enum.TryParse(text.Trim(), true, out value);

        private static string Format(string value) => value ?? string.Empty;

        private static string Format(bool value) => value ? "True" : "False";

        private static string Format(int value) => value.ToString(CultureInfo.InvariantCulture);

        private static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        private static string Format(float value) => value.ToString("R", CultureInfo.InvariantCulture);

        private static string Format(DateTime value) => value.ToString("o", CultureInfo.InvariantCulture);

        private static string Format(TimeSpan value) => value.ToString("c", CultureInfo.InvariantCulture);

        private static string Format(Guid value) => value.ToString("D");

        private static string Format(Color value) => value.ToArgb().ToString(CultureInfo.InvariantCulture);

        private static string Format(Location2 value) => value.ToString();

        private static string Format(DoubleVector3 value) => value.ToString();

        private static string Format<TEnum>(TEnum value) where TEnum : struct, Enum => value.ToString();

        public static bool A(XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool A(XmlReader reader, string name, Action<bool> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool A(XmlReader reader, string name, Action<int> setter, NumberStyles styles = NumberStyles.Integer)
            => ReadAttributeValue(reader, name, setter, (string text, out int value) => int.TryParse(text, styles, CultureInfo.InvariantCulture, out value));

        public static bool A(XmlReader reader, string name, Action<double> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool A(XmlReader reader, string name, Action<float> setter, NumberStyles styles = NumberStyles.Float | NumberStyles.AllowThousands)
            => ReadAttributeValue(reader, name, setter, (string text, out float value) => float.TryParse(text, styles, CultureInfo.InvariantCulture, out value));

        public static bool A(XmlReader reader, string name, Action<Color> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool A(XmlReader reader, string name, Action<DateTime> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool A(XmlReader reader, string name, Action<TimeSpan> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool A(XmlReader reader, string name, Action<Guid> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool A<TEnum>(XmlReader reader, string name, Action<TEnum> setter) where TEnum : struct, Enum => ReadAttributeValue(reader, name, setter, TryParseEnum);

        public static bool a(XmlReader reader, string name, Action<DateTime> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttribute(XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttribute(XmlReader reader, string name, Action<bool> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttribute(XmlReader reader, string name, Action<int> setter, NumberStyles styles = NumberStyles.Integer)
            => ReadAttributeValue(reader, name, setter, (string text, out int value) => int.TryParse(text, styles, CultureInfo.InvariantCulture, out value));

        public static bool ReadAttribute(XmlReader reader, string name, Action<double> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttribute(XmlReader reader, string name, Action<float> setter, NumberStyles styles = NumberStyles.Float | NumberStyles.AllowThousands)
            => ReadAttributeValue(reader, name, setter, (string text, out float value) => float.TryParse(text, styles, CultureInfo.InvariantCulture, out value));

        public static bool ReadAttribute(XmlReader reader, string name, Action<Color> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttribute(XmlReader reader, string name, Action<DateTime> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttribute(XmlReader reader, string name, Action<TimeSpan> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttribute<TEnum>(XmlReader reader, string name, Action<TEnum> setter) where TEnum : struct, Enum => ReadAttributeValue(reader, name, setter, TryParseEnum);

        public static bool ReadValue(XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadValue(XmlReader reader, string name, Action<bool> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadValue(XmlReader reader, string name, Action<int> setter, NumberStyles styles = NumberStyles.Integer)
            => ReadAttributeValue(reader, name, setter, (string text, out int value) => int.TryParse(text, styles, CultureInfo.InvariantCulture, out value));

        public static bool ReadValue(XmlReader reader, string name, Action<double> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadValue(XmlReader reader, string name, Action<Color> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadValue(XmlReader reader, string name, Action<DateTime> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadValue(XmlReader reader, string name, Action<Guid> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadValue<TEnum>(XmlReader reader, string name, Action<TEnum> setter) where TEnum : struct, Enum => ReadAttributeValue(reader, name, setter, TryParseEnum);

        public static bool ReadElement(XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadElement(XmlReader reader, string name, Action<bool> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadElement(XmlReader reader, string name, Action<int> setter, NumberStyles styles = NumberStyles.Integer)
            => ReadAttributeValue(reader, name, setter, (string text, out int value) => int.TryParse(text, styles, CultureInfo.InvariantCulture, out value));

        public static bool ReadElement(XmlReader reader, string name, Action<double> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadElement(XmlReader reader, string name, Action<DateTime> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadElement<TEnum>(XmlReader reader, string name, Action<TEnum> setter) where TEnum : struct, Enum => ReadAttributeValue(reader, name, setter, TryParseEnum);

        public static bool ReadValueElement(XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadValueElement(XmlReader reader, string name, Action<double> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadValueElement(XmlReader reader, string name, Action<DateTime> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadXmlElement(XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadStringElement(XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadString(XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadStringAttribute(XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttributeString(this XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttributeDouble(this XmlReader reader, string name, Action<double> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttributeEnum<TEnum>(this XmlReader reader, string name, Action<TEnum> setter) where TEnum : struct, Enum => ReadAttributeValue(reader, name, setter, TryParseEnum);

        public static bool TryLoadString(XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttributeArgb(XmlReader reader, string name, Action<Color> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttributeDateTime(XmlReader reader, string name, Action<DateTime> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadDateTimeAttribute(XmlReader reader, string name, Action<DateTime> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadAttributeNumber(XmlReader reader, string name, Action<int> setter, NumberStyles styles = NumberStyles.Integer)
            => ReadAttributeValue(reader, name, setter, (string text, out int value) => int.TryParse(text, styles, CultureInfo.InvariantCulture, out value));

        public static bool ReadAttributeNumber(XmlReader reader, string name, Action<double> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadDoubleAttribute(XmlReader reader, string name, Action<double> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadBool(XmlReader reader, string name, Action<bool> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadBoolAttribute(XmlReader reader, string name, Action<bool> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool TryLoadBool(XmlReader reader, string name, Action<bool> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadInt(XmlReader reader, string name, Action<int> setter, NumberStyles styles = NumberStyles.Integer)
            => ReadAttributeValue(reader, name, setter, (string text, out int value) => int.TryParse(text, styles, CultureInfo.InvariantCulture, out value));

        public static bool TryLoadInt(XmlReader reader, string name, Action<int> setter, NumberStyles styles = NumberStyles.Integer)
            => ReadAttributeValue(reader, name, setter, (string text, out int value) => int.TryParse(text, styles, CultureInfo.InvariantCulture, out value));

        public static bool ReadGuid(XmlReader reader, string name, Action<Guid> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool ReadEnumAttribute<TEnum>(XmlReader reader, string name, Action<TEnum> setter) where TEnum : struct, Enum => ReadAttributeValue(reader, name, setter, TryParseEnum);

        public static bool TryLoadEnum<TEnum>(XmlReader reader, string name, Action<TEnum> setter) where TEnum : struct, Enum => ReadAttributeValue(reader, name, setter, TryParseEnum);

        public static bool Read(XmlReader reader, string name, Action<string> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool Read(XmlReader reader, string name, Action<bool> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static void A(XmlWriter writer, string name, bool value) => writer.WriteAttributeString(name, Format(value));

        public static void A(XmlWriter writer, string name, int value) => writer.WriteAttributeString(name, Format(value));

        public static void A(XmlWriter writer, string name, float value) => writer.WriteAttributeString(name, Format(value));

        public static void A(XmlWriter writer, string name, Color value) => writer.WriteAttributeString(name, Format(value));

        public static void A(XmlWriter writer, string name, DateTime value) => writer.WriteAttributeString(name, Format(value));

        public static void A(XmlWriter writer, string name, TimeSpan value) => writer.WriteAttributeString(name, Format(value));

        public static void A(XmlWriter writer, string name, Guid value) => writer.WriteAttributeString(name, Format(value));

        public static void A<TEnum>(XmlWriter writer, string name, TEnum value) where TEnum : struct, Enum => writer.WriteAttributeString(name, Format(value));

        public static void a(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void a(XmlWriter writer, string name, bool value) => writer.WriteAttributeString(name, Format(value));

        public static void a(XmlWriter writer, string name, DateTime value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteAttribute(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteAttribute(XmlWriter writer, string name, bool value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteAttribute(XmlWriter writer, string name, float value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteAttribute(XmlWriter writer, string name, Color value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteAttribute(XmlWriter writer, string name, DateTime value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteAttribute(XmlWriter writer, string name, TimeSpan value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteAttribute<TEnum>(XmlWriter writer, string name, TEnum value) where TEnum : struct, Enum => writer.WriteAttributeString(name, Format(value));

        public static void WriteValue(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteValue(XmlWriter writer, string name, bool value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteValue(XmlWriter writer, string name, DateTime value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteValue<TEnum>(XmlWriter writer, string name, TEnum value) where TEnum : struct, Enum => writer.WriteAttributeString(name, Format(value));

        public static void WriteElement(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteElement(XmlWriter writer, string name, bool value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteElement(XmlWriter writer, string name, Color value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteElement(XmlWriter writer, string name, DateTime value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteElement(XmlWriter writer, string name, Guid value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteElement<TEnum>(XmlWriter writer, string name, TEnum value) where TEnum : struct, Enum => writer.WriteAttributeString(name, Format(value));

        public static void WriteString(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteStringAttribute(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteAttributeString(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteValueElement(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteXmlElement(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteStringElement(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteText(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteExpressionAttribute(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void StoreAttribute(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteReference(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void Write(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, Format(value));

        public static void Write(XmlWriter writer, string name, bool value) => writer.WriteAttributeString(name, Format(value));

        public static void Write(XmlWriter writer, string name, DateTime value) => writer.WriteAttributeString(name, Format(value));

        public static void Write(XmlWriter writer, string name, Guid value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteBool(XmlWriter writer, string name, bool value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteBoolAttribute(XmlWriter writer, string name, bool value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteColor(XmlWriter writer, string name, Color value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteAttributeArgb(XmlWriter writer, string name, Color value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteDateTimeAttribute(XmlWriter writer, string name, DateTime value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteFloatAttribute(XmlWriter writer, string name, float value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteGuid(XmlWriter writer, string name, Guid value) => writer.WriteAttributeString(name, Format(value));

        public static void WriteEnumAttribute<TEnum>(XmlWriter writer, string name, TEnum value) where TEnum : struct, Enum => writer.WriteAttributeString(name, Format(value));

        public static void WriteAttributeEnum<TEnum>(XmlWriter writer, string name, TEnum value) where TEnum : struct, Enum => writer.WriteAttributeString(name, Format(value));

        public static void WriteEnum<TEnum>(XmlWriter writer, string name, TEnum value) where TEnum : struct, Enum => writer.WriteAttributeString(name, Format(value));

        public static void A(XmlWriter writer, string name, int value, int defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void A(XmlWriter writer, string name, double value, double defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteAttribute(XmlWriter writer, string name, int value, int defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteAttribute(XmlWriter writer, string name, double value, double defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteValue(XmlWriter writer, string name, int value, int defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteValue(XmlWriter writer, string name, double value, double defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteElement(XmlWriter writer, string name, int value, int defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteElement(XmlWriter writer, string name, double value, double defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void Write(XmlWriter writer, string name, int value, int defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteInt(XmlWriter writer, string name, int value, int defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteAttributeNumber(XmlWriter writer, string name, int value, int defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteAttributeNumber(XmlWriter writer, string name, double value, double defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteNonDefaultAttribute(XmlWriter writer, string name, int value, int defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteNonDefaultAttribute(XmlWriter writer, string name, double value, double defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteAttributeDouble(XmlWriter writer, string name, double value, double defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteDoubleAttribute(XmlWriter writer, string name, double value, double defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteDoubleElement(XmlWriter writer, string name, double value, double defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteOptionalAttribute(XmlWriter writer, string name, int value, int defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteOptionalAttribute(XmlWriter writer, string name, double value, double defaultValue)
        {
            if (value != defaultValue)
                writer.WriteAttributeString(name, Format(value));
        }

        public static bool A(XmlReader reader, string name, Action<Location2> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static bool A(XmlReader reader, string name, Action<DoubleVector3> setter) => ReadAttributeValue(reader, name, setter, TryParse);

        public static void A(XmlWriter writer, string name, Location2 value) => writer.WriteAttributeString(name, Format(value));

        public static void A(XmlWriter writer, string name, DoubleVector3 value) => writer.WriteAttributeString(name, Format(value));

        /// <summary>Writes the attribute only when the value is not null.</summary>
        public static void B(XmlWriter writer, string name, string value)
        {
            if (value != null)
                writer.WriteAttributeString(name, value);
        }

        public static void WriteAttributeIfNotNull(XmlWriter writer, string name, string value) => B(writer, name, value);

        public static void WriteNonNullAttribute(XmlWriter writer, string name, string value) => B(writer, name, value);

        /// <summary>Writes the attribute only when the text is not empty.</summary>
        public static void WriteOptionalAttribute(XmlWriter writer, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                writer.WriteAttributeString(name, value);
        }

        /// <summary>Writes the flag only when it is set (an absent flag reads as false).</summary>
        public static void WriteOptionalAttribute(XmlWriter writer, string name, bool value)
        {
            if (value)
                writer.WriteAttributeString(name, Format(value));
        }

        public static void WriteOptionalElement(XmlWriter writer, string name, string value) => WriteOptionalAttribute(writer, name, value);

        /// <summary>Reads a time written in universal time (a time without a zone is taken as universal).</summary>
        public static bool ReadUtcAttribute(XmlReader reader, string name, Action<DateTime> setter)
        {
            return ReadAttributeValue(reader, name, setter, (string text, out DateTime value) =>
                DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value));
        }

        /// <summary>Writes an enum by its number.</summary>
        public static void WriteEnumValueAttribute<TEnum>(XmlWriter writer, string name, TEnum value) where TEnum : struct, Enum
            => writer.WriteAttributeString(name, Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));

        /// <summary>Reads an enum written by its number (or by name); numbers that name no value are refused.</summary>
        public static bool ReadEnumValueAttribute<TEnum>(XmlReader reader, string name, Action<TEnum> setter) where TEnum : struct, Enum
        {
            return ReadAttributeValue(reader, name, setter, (string text, out TEnum value) =>
                TryParseEnum(text, out value) && Enum.IsDefined(typeof(TEnum), value));
        }

        /// <summary>Reads an enum by name; when ignoreCase is false the name must match in case.</summary>
        public static bool A<TEnum>(XmlReader reader, string name, bool ignoreCase, Action<TEnum> setter) where TEnum : struct, Enum
        {
            return ReadAttributeValue(reader, name, setter, (string text, out TEnum value) => Enum.TryParse(text.Trim(), ignoreCase, out value));
        }
    }
}
