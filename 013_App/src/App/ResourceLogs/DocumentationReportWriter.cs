using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using App.Facility;
using App.Tables;
using Commands;
using Parsing;

namespace App.ResourceLogs
{
    /// <summary>
    /// Writes the documentation report of a model: its class with the items it owns, each written as
    /// the project's save writes it (its properties, states, events, elements, processes with their
    /// steps, placed objects with the values set on them, and its tables' schema), as the options
    /// choose; then the same content as one HTML page.
    /// </summary>
    internal class DocumentationReportWriter
    {
        private readonly FacilityModel _definition;
        private readonly ProjectController.DocumentationOptions _options;

        public DocumentationReportWriter(FacilityModel definition, ProjectController.DocumentationOptions options)
        {
            _definition = definition;
            _options = options;
        }

        /// <summary>The report XML, written through the given context.</summary>
        public XDocument WriteXml(XmlWriteContext context)
        {
            var document = new XDocument();
            using (XmlWriter writer = document.CreateWriter())
            {
                writer.WriteStartElement(_definition.MyObjectClass.ToString() + FacilityModel.Definition);
                context.WriteHeader(writer);
                XmlHelper.WriteAttribute(writer, "Name", _definition.Name);
                string description = ((App.Model.PropertyGridContext)_definition).Description;
                if (!string.IsNullOrEmpty(description))
                    XmlHelper.WriteAttribute(writer, "Description", description);
                _definition.Bw().WriteXml(writer, context, property => property.IsOwnedBy(_definition), false);
                _definition.GetStates().WriteXml(writer, context);
                WriteSection(writer, "Events", _definition.GetEvents().Cast<App.FunctionBases.EventDefinition>().Where(eventDefinition => ReferenceEquals(eventDefinition.doG, _definition.GetEvents())), eventDefinition => eventDefinition.WriteXml(writer));
                WriteSection(writer, "Elements", _definition.Elements3.Where(element => ReferenceEquals(element.Parent, _definition) && (_options.IncludeAutoCreatedElements || !element.AutoCreated)), element => element.WriteElementXml(writer, context));
                if (_options.IncludeProcesses)
                    WriteSection(writer, "Processes", _definition.Experiments2.Where(process => ReferenceEquals(process.Parent, _definition)), process => process.WriteXml3(writer, context));
                WriteSection(writer, FacilityModel.Objects, _definition.Elements2.Where(instance => ReferenceEquals(instance.Parent, _definition) && (_options.IncludeAutoCreatedObjects || !instance.AutoCreated)), instance => instance.WriteElementXml(writer, context));
                if (_options.IncludeTableSchema)
                {
                    WriteSection(writer, "Tables", _definition.GetTables().Cast<Table2>(), table =>
                    {
                        writer.WriteStartElement("Table");
                        XmlHelper.WriteAttribute(writer, "Name", table.Name);
                        table.GetScopeContext().A(writer, context);
                        writer.WriteEndElement();
                    });
                }
                writer.WriteEndElement();
            }
            return document;
        }

        /// <summary>The section's element holding each item as written; nothing when there is none.</summary>
        private static void WriteSection<T>(XmlWriter writer, string name, System.Collections.Generic.IEnumerable<T> items, System.Action<T> write)
        {
            var written = items.ToList();
            if (written.Count == 0)
                return;
            writer.WriteStartElement(name);
            written.ForEach(write);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The page of the report XML: the class as the title, each section under its heading, and
        /// each item as a line of its kind, attributes and text, with what it holds listed below it.
        /// </summary>
        public void WriteHtml(TextWriter writer, XDocument report)
        {
            writer.WriteLine("<!DOCTYPE html>");
            writer.WriteLine("<html>");
            writer.WriteLine("<head>");
            writer.WriteLine("<title>{0} Documentation</title>", WebUtility.HtmlEncode(_definition.Name));
            writer.WriteLine("</head>");
            writer.WriteLine("<body>");
            writer.WriteLine("<h1>{0}</h1>", Describe(report.Root));
            foreach (XElement section in report.Root.Elements())
            {
                writer.WriteLine("<h2>{0}</h2>", Describe(section));
                WriteList(writer, section);
            }
            writer.WriteLine("</body>");
            writer.WriteLine("</html>");
        }

        private static void WriteList(TextWriter writer, XElement parent)
        {
            if (!parent.HasElements)
                return;
            writer.WriteLine("<ul>");
            foreach (XElement item in parent.Elements())
            {
                writer.WriteLine("<li>{0}", Describe(item));
                WriteList(writer, item);
                writer.WriteLine("</li>");
            }
            writer.WriteLine("</ul>");
        }

        private static string Describe(XElement element)
        {
            var parts = new[] { element.Name.LocalName }.Concat(element.Attributes().Where(attribute => attribute.Value.Length > 0).Select(attribute => attribute.Name.LocalName + ": " + attribute.Value));
            if (!element.HasElements && !string.IsNullOrEmpty(element.Value))
                parts = parts.Concat(new[] { element.Value });
            return WebUtility.HtmlEncode(string.Join(", ", parts));
        }
    }
}
