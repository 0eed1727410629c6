namespace Parsing
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Text;
    using System.Xml;
    using AddInContexts;

    /// <summary>
    /// Reads and writes the elements of a project's XML: an element is matched by name, its
    /// attributes are read first, then each child is handed to a handler (what no handler takes
    /// is skipped). The typed attribute readers and writers are in XmlHelper.Values.cs.
    /// </summary>
    internal static partial class XmlHelper
    {
        /// <summary>Reads the attributes of the element the reader is on.</summary>
        public delegate void ElementReadAction(XmlReader reader);

        /// <summary>Called once the attributes are read, before the children; what it returns (or null) is disposed when the children are read.</summary>
        public delegate IDisposable ElementStarter(XmlReader reader);

        /// <summary>Reads one child (an element or the text of the element); true when it was consumed.</summary>
        public delegate bool ElementHandler(XmlReader reader);

        /// <summary>Called after the last child, before the reader leaves the element.</summary>
        public delegate void ElementEnder(XmlReader reader);

        /// <summary>
        /// Reads the element named elementName when the reader is on it: readAttributes with the
        /// reader on the element, then started, each child through readChild (a child it does not
        /// consume is skipped), then what started returned is disposed and ended is called; the
        /// reader ends after the element. False, and the reader is left where it was, when the
        /// reader is not on that element.
        /// </summary>
        public static bool A(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementStarter started, ElementHandler readChild, ElementEnder ended)
        {
            if (reader == null || reader.NodeType != XmlNodeType.Element || (reader.Name != elementName && reader.LocalName != elementName))
                return false;
            readAttributes?.Invoke(reader);
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                started?.Invoke(reader)?.Dispose();
                ended?.Invoke(reader);
                reader.Read();
                return true;
            }
            int depth = reader.Depth;
            using (started?.Invoke(reader))
            {
                reader.Read();
                while (!reader.EOF && reader.Depth > depth)
                {
                    bool content = reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA;
                    if (!content)
                    {
                        reader.Read();
                        continue;
                    }
                    if (readChild == null || !readChild(reader))
                        reader.Skip();
                }
            }
            ended?.Invoke(reader);
            if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                reader.Read();
            return true;
        }

        public static bool A(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
            => A(reader, elementName, readAttributes, null, readChild, null);

        /// <summary>
        /// The steps of reading one element, kept in a struct of their own state (a table's row
        /// reader): its attributes, the scope its body is read in, each child, and the end of an
        /// empty or a full body.
        /// </summary>
        public interface IElementReadSteps
        {
            void ReadAttributesAction(XmlReader reader);

            IDisposable ReadBeginBodyAction(XmlReader reader);

            bool ReadBodyAction(XmlReader reader);

            void ReadEmptyBodyAction(XmlReader reader);

            void ReadEndBodyAction(XmlReader reader);
        }

        /// <summary>
        /// Reads the element named elementName through the steps of the reader given: as A with
        /// delegates, an empty element getting ReadEmptyBodyAction in place of the body's steps.
        /// </summary>
        public static bool A<T>(XmlReader reader, string elementName, in T steps) where T : struct, IElementReadSteps
        {
            if (reader == null || reader.NodeType != XmlNodeType.Element || (reader.Name != elementName && reader.LocalName != elementName))
                return false;
            steps.ReadAttributesAction(reader);
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                steps.ReadEmptyBodyAction(reader);
                reader.Read();
                return true;
            }
            T handler = steps;
            return A(reader, elementName, null, handler.ReadBeginBodyAction, handler.ReadBodyAction, handler.ReadEndBodyAction);
        }

        public static bool A(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementStarter started, ElementHandler readChild)
            => A(reader, elementName, readAttributes, started, readChild, null);

        public static bool ReadElement(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
            => A(reader, elementName, readAttributes, null, readChild, null);

        public static bool ReadElement(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementStarter started, ElementHandler readChild)
            => A(reader, elementName, readAttributes, started, readChild, null);

        public static bool ReadElements(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
            => A(reader, elementName, readAttributes, null, readChild, null);

        public static bool ReadObject(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
            => A(reader, elementName, readAttributes, null, readChild, null);

        public static bool ReadContainer(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
            => A(reader, elementName, readAttributes, null, readChild, null);

        public static bool ReadCollection(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
            => A(reader, elementName, readAttributes, null, readChild, null);

        public static bool ReadChildElements(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
            => A(reader, elementName, readAttributes, null, readChild, null);

        public static bool ReadIfMatchingElement(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
            => A(reader, elementName, readAttributes, null, readChild, null);

        public static bool ReadToMatchingElementWithAttributes(this XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
            => A(reader, elementName, readAttributes, null, readChild, null);

        public static bool HandleElement(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
            => A(reader, elementName, readAttributes, null, readChild, null);

        public static bool Read(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
            => A(reader, elementName, readAttributes, null, readChild, null);

        public static bool ReadBlock(XmlReader reader, string elementName, ElementReadAction startElementAction, ElementHandler innerElementAction)
            => A(reader, elementName, startElementAction, null, innerElementAction, null);

        /// <summary>As ReadElement, but the qualified name must match exactly (a local name alone does not).</summary>
        public static bool ReadElementIfExactNameMatches(XmlReader reader, string elementName, ElementReadAction readAttributes, ElementHandler readChild)
        {
            if (reader == null || reader.NodeType != XmlNodeType.Element || reader.Name != elementName)
                return false;
            return A(reader, elementName, readAttributes, null, readChild, null);
        }

        /// <summary>
        /// Reads the text the reader is on (a child handed to an element's handler); false when the
        /// reader is not on text.
        /// </summary>
        public static bool A(XmlReader reader, Action<string> setter)
        {
            if (reader == null || (reader.NodeType != XmlNodeType.Text && reader.NodeType != XmlNodeType.CDATA))
                return false;
            string text = reader.Value;
            reader.Read();
            setter(text);
            return true;
        }

        public static bool ReadContent(XmlReader reader, Action<string> setter) => A(reader, setter);

        /// <summary>Reads base-64 text the reader is on (written by WriteBytes).</summary>
        public static bool ReadBase64(XmlReader reader, Action<byte[]> setter)
        {
            byte[] bytes = null;
            if (!A(reader, text => bytes = Convert.FromBase64String(text.Trim())))
                return false;
            setter(bytes);
            return true;
        }

        public static bool ReadBytes(XmlReader reader, Action<byte[]> setter) => ReadBase64(reader, setter);

        /// <summary>Writes bytes as base-64 text of the current element.</summary>
        public static void WriteBytes(XmlWriter writer, byte[] bytes)
        {
            if (bytes != null)
                writer.WriteBase64(bytes, 0, bytes.Length);
        }
    
        /// <summary>
        /// Writes text as base-64 content of the current element: a zip holding one entry,
        /// entryName, with the text.
        /// </summary>
        public static void WriteBase64Zip(XmlWriter writer, XmlWriteContext context, string entryName, string text)
        {
            var data = new MemoryStream();
            using (var zip = new ZipArchive(data, ZipArchiveMode.Create, true))
            using (var entryWriter = new StreamWriter(zip.CreateEntry(entryName).Open(), new UTF8Encoding(false)))
            {
                entryWriter.Write(text ?? string.Empty);
            }
            WriteBytes(writer, data.ToArray());
        }

        /// <summary>Reads text written by WriteBase64Zip (the reader on the content); false when it is not a zip with an entry.</summary>
        public static bool TryLoadBase64Zip(XmlReader reader, LoadContext context, Action<string> setter)
        {
            byte[] bytes = null;
            if (!ReadBase64(reader, value => bytes = value))
                return false;
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                {
                    if (zip.Entries.Count == 0)
                        return false;
                    using (var entryReader = new StreamReader(zip.Entries[0].Open(), Encoding.UTF8))
                    {
                        setter(entryReader.ReadToEnd());
                    }
                }
                return true;
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }
    }
}
