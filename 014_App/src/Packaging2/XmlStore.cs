using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Parsing;

namespace Packaging2
{
    /// <summary>
    /// The stream store of an XML container: entries are kept in memory by name, and the store
    /// can be written into the container's XML and read back from it.
    /// </summary>
    internal class XmlStore : IArchive
    {
        private const string StreamElementName = "Stream";

        private readonly bool fullPathContainer;
        private readonly string temporaryDirectory;
        private readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> entryNames = new List<string>();

        public XmlStore(bool fullPathContainer, string temporaryDirectory)
        {
            this.fullPathContainer = fullPathContainer;
            this.temporaryDirectory = temporaryDirectory;
        }

        public IArchiveEntry CreateEntry(string streamName)
        {
            return new XmlStoreEntry(this, streamName);
        }

        public Stream OpenReadStream(string streamName)
        {
            // A missing entry yields null rather than an exception.
            byte[] content;
            if (this.entries.TryGetValue(streamName, out content))
            {
                return new MemoryStream(content, false);
            }
            return null;
        }

        public IEnumerable<string> AvailableStreams
        {
            get { return this.entryNames; }
        }

        /// <summary>
        /// Reads the Stream elements the reader stands on, each with its Name and base64 content.
        /// </summary>
        public bool PrepareFromXml(XmlReader reader)
        {
            bool read = false;
            while (reader.NodeType == XmlNodeType.Element && reader.Name == StreamElementName)
            {
                string name = reader.GetAttribute("Name");
                string content = reader.ReadElementContentAsString();
                if (!string.IsNullOrEmpty(name))
                {
                    this.Store(name, Convert.FromBase64String(content));
                    read = true;
                }
                reader.MoveToContent();
            }
            return read;
        }

        /// <summary>
        /// Writes one Stream element per entry, with its Name and base64 content.
        /// </summary>
        public void WriteToXml(XmlWriter writer)
        {
            foreach (string name in this.entryNames)
            {
                writer.WriteStartElement(StreamElementName);
                writer.WriteAttributeString("Name", name);
                writer.WriteString(Convert.ToBase64String(this.entries[name]));
                writer.WriteEndElement();
            }
        }

        private void Store(string name, byte[] content)
        {
            if (!this.entries.ContainsKey(name))
            {
                this.entryNames.Add(name);
            }
            this.entries[name] = content;
        }

        private class XmlStoreEntry : IArchiveEntry
        {
            private readonly XmlStore store;
            private readonly string name;

            public XmlStoreEntry(XmlStore store, string name)
            {
                this.store = store;
                this.name = name;
            }

            public string Name
            {
                get { return this.name; }
            }

            public Stream OpenWriteStream()
            {
                return new EntryStream(this.store, this.name);
            }
        }

        /// <summary>
        /// Keeps what is written and stores it under the entry's name when closed.
        /// </summary>
        private class EntryStream : MemoryStream
        {
            private readonly XmlStore store;
            private readonly string name;

            public EntryStream(XmlStore store, string name)
            {
                this.store = store;
                this.name = name;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    this.store.Store(this.name, this.ToArray());
                }
                base.Dispose(disposing);
            }
        }
    }
}
