namespace Parsing
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.IO.Compression;
    using System.Xml;
    using AddInContexts;

    /// <summary>
    /// The rest of XmlHelper: what is saved as an entry of the project's archive beside the XML
    /// (a document, a stream, a file or an image), with a FileRef element naming the entry where
    /// it would stand; reading follows the FileRef back to the entry.
    /// </summary>
    internal static partial class XmlHelper
    {
        private const string FileRefElementName = "FileRef";

        /// <summary>Writes the FileRef element naming an archive entry.</summary>
        private static void WriteFileRef(XmlWriter writer, string entryName)
        {
            writer.WriteStartElement(FileRefElementName);
            writer.WriteAttributeString("Name", entryName);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Opens the archive entry that the FileRef element the reader is on names, and leaves the
        /// reader after the element; null (the reader left where it was) when the reader is not on a
        /// FileRef, and null when the archive has no such entry.
        /// </summary>
        private static Stream OpenFileRef(XmlReader reader, LoadContext context, out string entryName)
        {
            entryName = null;
            if (reader == null || reader.NodeType != XmlNodeType.Element || reader.Name != FileRefElementName)
                return null;
            entryName = reader.GetAttribute("Name");
            reader.Skip();
            return string.IsNullOrEmpty(entryName) ? null : context.GetArchive().OpenReadStream(entryName);
        }

        /// <summary>Writes a document into the archive entry entryName, and a FileRef to it.</summary>
        public static void A(XmlWriter writer, XmlWriteContext context, string entryName, Action<XmlWriter, XmlWriteContext> write)
        {
            IArchiveEntry entry = context.GetArchive().CreateEntry(entryName);
            using (Stream stream = entry.OpenWriteStream())
            using (XmlWriter entryWriter = XmlWriter.Create(stream, XmlSettings.FragmentWriterSettings))
            {
                write(entryWriter, context);
            }
            WriteFileRef(writer, entry.Name);
        }

        /// <summary>Writes raw data into the archive entry entryName, and a FileRef to it.</summary>
        public static void A(XmlWriter writer, XmlWriteContext context, string entryName, Action<Stream> write)
        {
            IArchiveEntry entry = context.GetArchive().CreateEntry(entryName);
            using (Stream stream = entry.OpenWriteStream())
            {
                write(stream);
            }
            WriteFileRef(writer, entry.Name);
        }

        /// <summary>
        /// Follows the FileRef the reader is on and reads the document of its entry: its root
        /// element (or, with eachChild, each child of the root) goes to read. False when the reader
        /// is not on a FileRef or the entry is missing; else what read returned (with eachChild,
        /// whether it took any child).
        /// </summary>
        public static bool A(XmlReader reader, LoadContext context, Func<XmlReader, LoadContext, bool> read, bool eachChild)
        {
            using (Stream stream = OpenFileRef(reader, context, out _))
            {
                if (stream == null)
                    return false;
                XmlReaderSettings settings = XmlSettings.ReaderSettings.Clone();
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                using (XmlReader entryReader = XmlReader.Create(stream, settings))
                {
                    entryReader.MoveToContent();
                    if (!eachChild)
                        return read(entryReader, context);
                    bool any = false;
                    while (!entryReader.EOF)
                    {
                        if (entryReader.NodeType != XmlNodeType.Element)
                        {
                            entryReader.Read();
                            continue;
                        }
                        any |= A(entryReader, entryReader.Name, null, null, child =>
                        {
                            bool taken = read(child, context);
                            any |= taken;
                            return taken;
                        }, null);
                    }
                    return any;
                }
            }
        }

        /// <summary>Follows the FileRef the reader is on and gives the entry's name and data to read; false when there is none.</summary>
        public static bool A(XmlReader reader, LoadContext context, Action<string, Stream> read)
        {
            using (Stream stream = OpenFileRef(reader, context, out string entryName))
            {
                if (stream == null)
                    return false;
                read(entryName, stream);
                return true;
            }
        }

        /// <summary>
        /// Writes a file (when thumbnailFilename names one) or else the image as PNG into the
        /// archive entry streamStorePath (with the file's extension, or extension), and a FileRef
        /// to it.
        /// </summary>
        public static void A(XmlWriter writer, XmlWriteContext context, string thumbnailFilename, Image image, string streamStorePath)
            => A(writer, context, thumbnailFilename, image, streamStorePath, ".png");

        public static void A(XmlWriter writer, XmlWriteContext context, string thumbnailFilename, Image image, string streamStorePath, string extension)
        {
            if (!string.IsNullOrEmpty(thumbnailFilename) && File.Exists(thumbnailFilename))
            {
                A(writer, context, streamStorePath + Path.GetExtension(thumbnailFilename), stream =>
                {
                    using (FileStream file = File.OpenRead(thumbnailFilename))
                        file.CopyTo(stream);
                });
            }
            else if (image != null)
            {
                A(writer, context, streamStorePath + extension, stream => image.Save(stream, ImageFormat.Png));
            }
        }

        public static void WriteImage(XmlWriter writer, XmlWriteContext context, string fileName, Image image, string entryPath, string extension)
            => A(writer, context, fileName, image, entryPath, extension);

        /// <summary>As WriteImage, the entry's data compressed with GZip.</summary>
        public static void WriteGZippedImage(XmlWriter writer, XmlWriteContext context, string fileName, Image image, string entryPath, string extension)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                A(writer, context, entryPath + Path.GetExtension(fileName), stream =>
                {
                    using (var zipped = new GZipStream(stream, CompressionMode.Compress, true))
                    using (FileStream file = File.OpenRead(fileName))
                        file.CopyTo(zipped);
                });
            }
            else if (image != null)
            {
                A(writer, context, entryPath + extension, stream =>
                {
                    using (var zipped = new GZipStream(stream, CompressionMode.Compress, true))
                        image.Save(zipped, ImageFormat.Png);
                });
            }
        }

        /// <summary>
        /// Follows the FileRef the reader is on to an image: fileBytes gets the entry's data and the
        /// setter the image made from it; false when there is no entry.
        /// </summary>
        public static bool A(XmlReader reader, LoadContext context, out byte[] fileBytes, Action<Image> setter)
        {
            return ReadImage(reader, context, false, out fileBytes, setter);
        }

        public static bool ReadGZippedImage(XmlReader reader, LoadContext context, out byte[] fileBytes, Action<Image> setter)
        {
            return ReadImage(reader, context, true, out fileBytes, setter);
        }

        /// <summary>
        /// Follows the FileRef the reader is on to its entry in the archive and hands the entry's
        /// data (unzipped when zipped is set) and the entry's name to read; false when there is no
        /// entry.
        /// </summary>
        public static bool A(XmlReader reader, IArchive archive, bool zipped, Action<(Stream, string)> read)
        {
            if (reader == null || reader.NodeType != XmlNodeType.Element || reader.Name != FileRefElementName)
                return false;
            string entryName = reader.GetAttribute("Name");
            reader.Skip();
            if (string.IsNullOrEmpty(entryName))
                return false;
            using (Stream stream = archive.OpenReadStream(entryName))
            {
                if (stream == null)
                    return false;
                if (zipped)
                {
                    using (var unzipped = new GZipStream(stream, CompressionMode.Decompress))
                        read((unzipped, entryName));
                }
                else
                {
                    read((stream, entryName));
                }
            }
            return true;
        }

        private static bool ReadImage(XmlReader reader, LoadContext context, bool zipped, out byte[] fileBytes, Action<Image> setter)
        {
            fileBytes = null;
            using (Stream stream = OpenFileRef(reader, context, out _))
            {
                if (stream == null)
                    return false;
                var data = new MemoryStream();
                if (zipped)
                {
                    using (var unzipped = new GZipStream(stream, CompressionMode.Decompress))
                        unzipped.CopyTo(data);
                }
                else
                {
                    stream.CopyTo(data);
                }
                fileBytes = data.ToArray();
            }
            setter(Image.FromStream(new MemoryStream(fileBytes)));
            return true;
        }
    }
}
