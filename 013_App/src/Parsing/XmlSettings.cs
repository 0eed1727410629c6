/*
 * Shared XML settings: the reader skips comments, processing instructions and insignificant
 * whitespace, and both writers indent, one allowing fragments with any number of top-level
 * elements, the other enforcing a single-rooted document.
 */
using System.Xml;

namespace Parsing
{
    internal class XmlSettings
    {
        public static readonly XmlReaderSettings ReaderSettings = new XmlReaderSettings
        {
            IgnoreComments = true,
            IgnoreProcessingInstructions = true,
            IgnoreWhitespace = true
        };

        public static readonly XmlWriterSettings FragmentWriterSettings = new XmlWriterSettings
        {
            ConformanceLevel = ConformanceLevel.Fragment,
            Indent = true
        };

        public static readonly XmlWriterSettings DocumentWriterSettings = new XmlWriterSettings
        {
            ConformanceLevel = ConformanceLevel.Document,
            Indent = true
        };
    }
}
