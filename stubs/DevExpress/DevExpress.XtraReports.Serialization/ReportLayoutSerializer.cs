// Stand-in for the reporting library's layout readers and writer: reads a report class saved as code (the
// statements of its InitializeComponent) or an XML layout into a report, and writes a report as an XML layout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.Serialization
{
    internal static class ReportLayoutSerializer
    {
        private static readonly Regex Creation = new Regex(@"^this\.(\w+)\s*=\s*new\s+(?:global::)?([\w.]+)\s*\(", RegexOptions.Singleline);
        private static readonly Regex Assignment = new Regex(@"^this\.((?:\w+\.)*\w+)\s*=\s*(.+)$", RegexOptions.Singleline);
        private static readonly Regex CollectionAdd = new Regex(@"^this\.(?:(\w+)\.)?(\w+)\.(AddRange|Add)\s*\((.*)\)$", RegexOptions.Singleline);
        private static readonly Regex Member = new Regex(@"\bthis\.(\w+)\b");
        private static readonly Regex TypeOf = new Regex(@"^typeof\s*\(\s*(?:global::)?([\w.]+)\s*\)$");

        /// <summary>Reads the statements "this.X = new T()", "this.X.P = v", "this.P = v" and
        /// "this[.X].Bands/Controls/Parameters.AddRange(...)" of a report class.</summary>
        public static void ReadCodeDom(string source, XtraReport report)
        {
            Match reportClass = FileFormatDetector.ReportClass.Match(source);
            report.Name = reportClass.Groups[1].Value;
            report.ControlType = reportClass.Groups[1].Value;

            var objects = new Dictionary<string, object>();
            List<string> statements = SplitStatements(source);
            foreach (string statement in statements)
            {
                Match creation = Creation.Match(statement);
                if (creation.Success && IsReportElement(creation.Groups[2].Value))
                {
                    string typeName = creation.Groups[2].Value.Split('.').Last();
                    objects[creation.Groups[1].Value] = CreateElement(typeName, creation.Groups[1].Value);
                }
            }

            foreach (string statement in statements)
            {
                Match created = Creation.Match(statement);
                if (created.Success && objects.ContainsKey(created.Groups[1].Value))
                    continue;
                Match add = CollectionAdd.Match(statement);
                if (add.Success)
                {
                    object owner = add.Groups[1].Success ? Lookup(objects, add.Groups[1].Value) : report;
                    foreach (Match item in Member.Matches(add.Groups[4].Value))
                        AddTo(owner, add.Groups[2].Value, Lookup(objects, item.Groups[1].Value));
                    continue;
                }
                Match assignment = Assignment.Match(statement);
                if (assignment.Success)
                {
                    string[] path = assignment.Groups[1].Value.Split('.');
                    object value = ParseValue(assignment.Groups[2].Value.Trim());
                    if (path.Length > 1 && objects.TryGetValue(path[0], out object target))
                        SetProperty(target, string.Join(".", path.Skip(1)), value);
                    else if (!objects.ContainsKey(path[0]))
                        SetProperty(report, assignment.Groups[1].Value, value);
                }
            }
        }

        public static void ReadXml(string layout, XtraReport report)
        {
            XElement root = XDocument.Parse(layout).Root;
            if (root == null || root.Name.LocalName != "Report")
                throw new InvalidDataException("The XML is not a report layout.");
            ReadElement(root, report);
        }

        public static void WriteXml(XtraReport report, Stream stream)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                new XDocument(WriteElement("Report", report)).Save(writer);
            }
        }

        private static XElement WriteElement(string elementName, XRControl control)
        {
            var element = new XElement(elementName,
                new XAttribute("ControlType", control.ControlType),
                new XAttribute("Name", control.Name ?? string.Empty));
            if (control is XtraReportBase section)
            {
                element.Add(new XAttribute("FilterString", section.FilterString ?? string.Empty));
            }
            foreach (KeyValuePair<string, string> property in control.LayoutProperties)
                element.Add(new XElement("Property", new XAttribute("Name", property.Key), new XAttribute("Value", property.Value)));
            if (control is XtraReport report && report.Parameters.Count > 0)
            {
                element.Add(new XElement("Parameters", report.Parameters.Select(p => new XElement("Parameter",
                    new XAttribute("Name", p.Name ?? string.Empty),
                    new XAttribute("Description", p.Description ?? string.Empty),
                    new XAttribute("Type", p.Type?.FullName ?? string.Empty),
                    new XAttribute("Visible", p.Visible),
                    p.Value == null ? null : new XAttribute("Value", FormatValue(p.Value))))));
            }
            if (control is XtraReportBase withBands && withBands.Bands.Count > 0)
                element.Add(new XElement("Bands", withBands.Bands.Select(b => WriteElement("Band", b))));
            if (control.Controls.Count > 0)
                element.Add(new XElement("Controls", control.Controls.Select(c => WriteElement("Control", c))));
            return element;
        }

        private static void ReadElement(XElement element, XRControl control)
        {
            control.Name = (string)element.Attribute("Name");
            control.ControlType = (string)element.Attribute("ControlType");
            if (control is XtraReportBase section)
                section.FilterString = (string)element.Attribute("FilterString") ?? string.Empty;
            foreach (XElement property in element.Elements("Property"))
                control.SetLayoutProperty((string)property.Attribute("Name"), (string)property.Attribute("Value"));
            if (control is XtraReport report)
            {
                foreach (XElement item in element.Elements("Parameters").Elements("Parameter"))
                {
                    var parameter = new Parameter
                    {
                        Name = (string)item.Attribute("Name"),
                        Description = (string)item.Attribute("Description"),
                        Visible = (bool?)item.Attribute("Visible") ?? true,
                    };
                    string typeName = (string)item.Attribute("Type");
                    if (!string.IsNullOrEmpty(typeName))
                        parameter.Type = Type.GetType(typeName) ?? typeof(string);
                    string value = (string)item.Attribute("Value");
                    if (value != null)
                        parameter.Value = ConvertValue(value, parameter.Type);
                    report.Parameters.Add(parameter);
                }
            }
            if (control is XtraReportBase withBands)
            {
                foreach (XElement item in element.Elements("Bands").Elements("Band"))
                {
                    var band = (Band)CreateElement((string)item.Attribute("ControlType"), null);
                    ReadElement(item, band);
                    withBands.Bands.Add(band);
                }
            }
            foreach (XElement item in element.Elements("Controls").Elements("Control"))
            {
                var child = (XRControl)CreateElement((string)item.Attribute("ControlType"), null);
                ReadElement(item, child);
                control.Controls.Add(child);
            }
        }

        /// <summary>Report elements are the reporting library's types; "new" of any other type is a property value.</summary>
        private static bool IsReportElement(string typeName)
        {
            if (typeName.Contains("XtraReports."))
                return true;
            return !typeName.Contains(".") && (typeName.StartsWith("XR") || typeName.EndsWith("Band") || typeName == nameof(Parameter));
        }

        private static object CreateElement(string typeName, string name)
        {
            if (typeName == nameof(Parameter))
                return new Parameter { Name = name };
            XRControl control;
            if (typeName == nameof(DetailReportBand))
                control = new DetailReportBand();
            else if (typeName != null && typeName.EndsWith("Band"))
                control = new Band();
            else
                control = new XRControl();
            control.Name = name;
            control.ControlType = typeName;
            return control;
        }

        private static object Lookup(Dictionary<string, object> objects, string name)
        {
            if (!objects.TryGetValue(name, out object found))
                throw new InvalidDataException($"The layout uses '{name}', which it never creates.");
            return found;
        }

        private static void AddTo(object owner, string collection, object item)
        {
            if (collection == "Parameters" && owner is XtraReport report && item is Parameter parameter)
                report.Parameters.Add(parameter);
            else if (collection == "Bands" && owner is XtraReportBase section && item is Band band)
                section.Bands.Add(band);
            else if (owner is XRControl control && item is XRControl child)
                control.Controls.Add(child);
        }

        private static void SetProperty(object target, string property, object value)
        {
            if (target is Parameter parameter)
            {
                switch (property)
                {
                    case "Name": parameter.Name = value as string; return;
                    case "Description": parameter.Description = value as string; return;
                    case "Type": parameter.Type = value as Type ?? parameter.Type; return;
                    case "Visible": parameter.Visible = value as bool? ?? parameter.Visible; return;
                    case "Value": parameter.Value = value; return;
                }
                return;
            }
            var control = (XRControl)target;
            if (property == "Name")
                control.Name = value as string ?? control.Name;
            else if (property == "FilterString" && control is XtraReportBase section)
                section.FilterString = value as string ?? string.Empty;
            else
                control.SetLayoutProperty(property, FormatValue(value));
        }

        /// <summary>A string literal, true/false, typeof(T) or a whole number become their value; any other
        /// expression is kept as its text.</summary>
        private static object ParseValue(string expression)
        {
            if (expression.StartsWith("@\"") && expression.EndsWith("\""))
                return expression.Substring(2, expression.Length - 3).Replace("\"\"", "\"");
            if (expression.Length >= 2 && expression.StartsWith("\"") && expression.EndsWith("\""))
                return Regex.Unescape(expression.Substring(1, expression.Length - 2));
            if (expression == "true" || expression == "false")
                return expression == "true";
            if (int.TryParse(expression, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                return number;
            Match typeOf = TypeOf.Match(expression);
            if (typeOf.Success)
                return Type.GetType(typeOf.Groups[1].Value) ?? (object)typeOf.Groups[1].Value;
            return expression;
        }

        private static string FormatValue(object value)
        {
            switch (value)
            {
                case DateTime time: return time.ToString("o", CultureInfo.InvariantCulture);
                case bool flag: return flag ? "true" : "false";
                case Type type: return type.FullName;
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static object ConvertValue(string text, Type type)
        {
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            try
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException)
            {
                return text;
            }
        }

        /// <summary>Splits source text at each ';' and block brace outside strings, characters and comments, each piece starting
        /// at its first "this." (text before it, such as a method header or a brace, is dropped).</summary>
        private static List<string> SplitStatements(string source)
        {
            var statements = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (c == '/' && i + 1 < source.Length && source[i + 1] == '/')
                {
                    while (i < source.Length && source[i] != '\n')
                        i++;
                    current.Append(' ');
                    continue;
                }
                if (c == '/' && i + 1 < source.Length && source[i + 1] == '*')
                {
                    int end = source.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? source.Length : end + 1;
                    current.Append(' ');
                    continue;
                }
                if (c == '"' || c == '\'')
                {
                    bool verbatim = c == '"' && i > 0 && source[i - 1] == '@';
                    current.Append(c);
                    for (i++; i < source.Length; i++)
                    {
                        current.Append(source[i]);
                        if (!verbatim && source[i] == '\\' && i + 1 < source.Length)
                            current.Append(source[++i]);
                        else if (source[i] == c)
                        {
                            if (verbatim && i + 1 < source.Length && source[i + 1] == '"')
                                current.Append(source[++i]);
                            else
                                break;
                        }
                    }
                    continue;
                }
                if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                // A brace outside parentheses opens or closes a block; inside them it is an array initializer.
                if (c == ';' || (depth == 0 && (c == '{' || c == '}')))
                {
                    AddStatement(statements, current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            AddStatement(statements, current.ToString());
            return statements;
        }

        private static void AddStatement(List<string> statements, string text)
        {
            int start = text.IndexOf("this.", StringComparison.Ordinal);
            if (start >= 0)
                statements.Add(text.Substring(start).Trim());
        }
    }
}
