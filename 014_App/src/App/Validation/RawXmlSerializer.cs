/*
 * Keeps an element's XML verbatim: reading captures the whole current element, markup included, as
 * one string, and writing emits that string unescaped, so the content round-trips without being
 * parsed.
 */
using Packaging;
using Bindings2;
using System.Collections.Generic;
using System.Xml;
namespace App.Validation
{
    internal class RawXmlSerializer : ErrorDetail
    {
        #region Constructors

        public RawXmlSerializer(ElementSettings settings, ProcessItem item) : base(settings, item)
        {
        }

        #endregion

        #region Public Methods

        public override void ReadFromXml(XmlReader reader, ItemReaderBase context)
        {
            // ReadOuterXml also moves the reader past this element's end, so the caller continues
            // at the next sibling.
            _condition = reader.ReadOuterXml();
        }

        public override void WriteToXml(XmlWriter writer, ItemWriterBase context, HashSet<string> writtenNames)
        {
            writer.WriteRaw(_condition);
        }

        public override bool ShouldWriteOutToXMLUnder(PropertyTarget target, ItemWriterBase context)
        {
            // Always true, so the stored XML is written under every target.
            return true;
        }

        #endregion

        #region Private Variables

        private string _condition;

        #endregion
    }
}
