/*
 * Keeps an XML element verbatim: reading stores the whole element, tags included, as a string, and
 * writing emits that string unchanged.
 */
using AddInContexts;
using System.Collections.Generic;
using System.Xml;
using Outflow;
using Dorvetec.Packaging;
using Attachment = App.Model.PropertyInstance;

namespace ParameterGrid
{
    internal class RawXmlBlock : Attachment
    {
        private string rawXml;

        public RawXmlBlock(NodeSettings settings, ElementOwner owner) : base(settings, owner)
        {
        }

        public override void ReadFromXml(XmlReader reader, LoadContext context)
        {
            // ReadOuterXml consumes this element with its children and moves the reader past it.
            rawXml = reader.ReadOuterXml();
        }

        public override void WriteToXml(XmlWriter writer, XmlWriteState state, HashSet<string> writtenNames)
        {
            writer.WriteRaw(rawXml);
        }

        public override bool ShouldWriteOutToXMLUnder(ChildWriteScope scope, XmlWriteState state)
        {
            // Returns true in every scope and state, so the stored block is always written out.
            return true;
        }
    }
}
