/*
 * Keeps a property's XML verbatim: reading captures the element's whole markup as one string, and
 * writing emits that same text back, so the element round-trips without being parsed.
 */
namespace App.Properties
{
    internal class RawXmlElement : global::App.Model.PropertyInstance
    {
        private string rawXml;

        public RawXmlElement(PlaceholderPropertyDefinition definition, global::App.Model.TableRow row) : base(definition, row)
        {
        }

        public override void ReadFromXml(System.Xml.XmlReader reader, global::AddInContexts.LoadContext context)
        {
            // ReadOuterXml takes the element including its start and end tags and moves the reader
            // past it.
            rawXml = reader.ReadOuterXml();
        }

        public override void WriteToXml(System.Xml.XmlWriter writer, global::Parsing.XmlWriteContext context, System.Collections.Generic.HashSet<string> writtenNames)
        {
            // WriteRaw writes the stored text unescaped; writtenNames is not updated here.
            writer.WriteRaw(rawXml);
        }

        public override bool ShouldWriteOutToXMLUnder(global::App.Model.PropertyDefinitionSet definitions, global::Parsing.XmlWriteContext context)
        {
            // Always true, so the captured markup is written whatever the definitions or context.
            return true;
        }
    }
}
