/*
 * Adjusts a saved dashboard XML document in place before it is loaded. Each object data source, at
 * top level or inside an extract file source, has its existing Type attribute replaced with the
 * assembly-qualified name of System.Object. On Windows, a JPEG title image stored as base64 is
 * re-encoded as PNG. Two string helpers handle extract file names and table-name prefixes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Xml.Linq;
using System.Xml.XPath;

namespace App.Dashboards
{
    internal static class DashboardDocumentUpgrader
    {
        #region Static fields
        /// <summary>
        /// AssemblyQualifiedName is nullable in the type system, so an empty string stands in to
        /// keep the field non-null.
        /// </summary>
        static readonly string objectTypeName = typeof(object).AssemblyQualifiedName ?? string.Empty;
        #endregion

        static string DataSourceTypeName => objectTypeName;

        public static void UpgradeDocument(XDocument document)
        {
            foreach (var key in new[] { "/Dashboard/DataSources/ObjectDataSource/DataSource", "/Dashboard/DataSources/ExtractFileDataSource/ExtractSource/ObjectDataSource/DataSource" })
            {
                foreach (var dataSource in document.XPathSelectElements(key))
                {
                    SetDataSourceType(dataSource);
                }
            }
            // The check keeps the System.Drawing calls inside a Windows-only path, as the platform
            // attribute on the converter requires.
            if (OperatingSystem.IsWindows())
            {
                ConvertJpegImageToPng(document.XPathSelectElement("/Dashboard/Title/ImageData"));
            }
        }

        [SupportedOSPlatform("windows")]
        static void ConvertJpegImageToPng(XElement? imageData)
        {
            // A missing element or an empty value is left alone.
            if (!string.IsNullOrWhiteSpace(imageData?.Value))
            {
                // Invalid base64 or undecodable image data throws; the catch swallows it and
                // leaves the original value unchanged.
                try
                {
                    using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(imageData.Value))))
                    {
                        // Images that are not JPEG keep their original bytes.
                        if (image.RawFormat.Guid == ImageFormat.Jpeg.Guid)
                        {
                            using (var bitmap = new Bitmap(image, image.Size))
                            {
                                var pngStream = new MemoryStream();
                                bitmap.Save(pngStream, ImageFormat.Png);
                                var base64 = Convert.ToBase64String(pngStream.ToArray());
                                imageData.Value = base64;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Only an existing Type attribute is rewritten; none is added when it is absent.
        /// </summary>
        static void SetDataSourceType(XElement dataSource)
        {
            XAttribute? typeAttribute = dataSource.Attribute("Type");
            if (typeAttribute != null)
            {
                typeAttribute.Value = DataSourceTypeName;
            }
        }

        public static string ToExtractFileName(string name)
        {
            // For example, "Sales" becomes "Sales.dxextract".
            return name + ".dxextract";
        }

        public static bool IsTableName(string name)
        {
            // Case-insensitive prefix check, so "table.Orders" is true while "Table" without the
            // dot is false.
            return name.StartsWith("Table.", StringComparison.OrdinalIgnoreCase);
        }
    }
}
