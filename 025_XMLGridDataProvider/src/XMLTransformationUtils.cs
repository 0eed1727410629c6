/*
 * Turns an XML file, or every parseable .xml file in a folder merged under the first file's root,
 * into a DataSet by running an XSLT stylesheet held in a string. It then reports the first table's
 * column names and types. GetColumnInfoForTable calls GetDataSetFromTransform, which loads both
 * stylesheet and input through GenerateStreamFromString, transforms into a memory stream and reads
 * that with DataSet.ReadXml. GetMergedXMLFromFolder uses IsValidXml to skip files that don't
 * parse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace XMLGridDataProvider
{
    public static class XMLTransformationUtils
    {
        /// <summary>
        /// As an iterator this does no work until enumerated. Tables[0] needs the transform output
        /// to produce at least one table, and the Clear at the end runs only after the caller has
        /// read every column.
        /// </summary>
        internal static IEnumerable<XMLColumnInfo> GetColumnInfoForTable(string stylesheet, string inputFileOrFolderName)
        {
            DataSet ds = GetDataSetFromTransform(stylesheet, inputFileOrFolderName);
            foreach (DataColumn schemaRow in ds.Tables[0].Columns)
            {
                string columnName = schemaRow.ColumnName;
                Type columnType = schemaRow.DataType;
                yield return new XMLColumnInfo() { Name = columnName, Type = columnType };
            }
            ds.Clear();

        }

        internal static Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            // Passing true for leaveOpen keeps the MemoryStream usable after the writer is
            // disposed, and UTF8Encoding(false) writes no byte-order mark ahead of the text.
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            {
                writer.Write(s);
                writer.Flush();
            }
            // Rewinding lets the caller read from the first byte rather than from the end of what
            // was written.
            stream.Position = 0;
            return stream;
        }

        internal static DataSet GetDataSetFromTransform(string stylesheet, string inputFileOrFolderName)
        {
            try
            {
                XslCompiledTransform transformation = new XslCompiledTransform();
                using (Stream strm = GenerateStreamFromString(stylesheet))
                {
                    XPathDocument stylesheetLoaded = new XPathDocument(strm);
                    transformation.Load(stylesheetLoaded);
                    using (MemoryStream stream = new MemoryStream())
                    {
                        using (Stream strm2 = GenerateStreamFromString(GetMergedXMLFromFolder(inputFileOrFolderName)))
                        {
                            XPathDocument XMLInputToTransform = new XPathDocument(strm2);
                            transformation.Transform(XMLInputToTransform, null, stream);
                            // The transform leaves the position at the end of its output, so it is
                            // reset before ReadXml, which infers tables and columns from the
                            // element structure.
                            stream.Position = 0;
                            DataSet ds = new DataSet();
                            ds.ReadXml(stream);
                            return ds;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        internal static string GetMergedXMLFromFolder(string FileFolderPath)
        {
            //If a folder, find all xml files and merge them
            //If a file just read in the file
            bool FolderIndicator = File.GetAttributes(FileFolderPath).HasFlag(FileAttributes.Directory);
            XElement fileToTransform = null;
            if (FolderIndicator)
            {
                foreach (var file in Directory.EnumerateFiles(FileFolderPath, "*.xml"))
                {
                    string currentFile = File.ReadAllText(file);
                    if (IsValidXml(currentFile) == true)
                    {
                        if (fileToTransform == null)
                        {
                            fileToTransform = XElement.Parse(currentFile);
                        }
                        else
                        {
                            var file1 = XElement.Parse(File.ReadAllText(file));
                            // Only the child elements of later files are appended; their own root
                            // element and its attributes are dropped, so roots <a><r/></a> then
                            // <b><s/></b> give <a><r/><s/></a>.
                            fileToTransform.Add(file1.Elements());
                        }
                    }
                }
                if (fileToTransform == null)
                {
                    return "No XML files found. Verify folder/file path.";
                }
                return fileToTransform.ToString();
            }
            else
            {
                // A single file is returned as read, without the IsValidXml check applied to
                // folder contents.
                return File.ReadAllText(FileFolderPath);
            }
        }

        /// <summary>
        /// Any parse failure from XDocument.Parse is caught and turned into false.
        /// </summary>
        internal static bool IsValidXml(string xml)
        {
            try
            {
                var doc = XDocument.Parse(xml);
                return true;
            }
            catch
            {
                //eat the exception because this isn't the right file parse
                return false;
            }
        }
    }

    internal struct XMLColumnInfo
    {
        public string Name;
        public Type Type;
    }
}
