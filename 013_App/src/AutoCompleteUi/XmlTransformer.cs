/*
 * Runs an XSLT stylesheet over XML text, writes the output to a temporary file, lets the caller
 * read that output through an optional callback, and then loads it into a DataSet. The string
 * overload only wraps its input in a StringReader and defers to the TextReader overload. Each
 * outcome is reported through TransformResult rather than by throwing. Missing input, or any
 * failure while loading the stylesheet, transforming or running the callback, sets ErrorMessage; a
 * failure to load the output as a DataSet sets StatusMessage; success sets DataSet.
 */
#nullable disable

using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace AutoCompleteUi {
    static class XmlTransformer {
        public static XmlTransformer.TransformResult Transform(string xml, string xslt, Action<Stream> processResult) {
            if(xml == null) {
                XmlTransformer.TransformResult result = new XmlTransformer.TransformResult();
                result.ErrorMessage = "No XML to process.";
                return result;
            }
            return Transform(new StringReader(xml), xslt, processResult);
        }
        public static XmlTransformer.TransformResult Transform(TextReader xml, string xslt, Action<Stream> processResult) {
            if(xml == null) {
                XmlTransformer.TransformResult result = new XmlTransformer.TransformResult();
                result.ErrorMessage = "No XML to process.";
                return result;
            }
            // A fresh random name under the temp folder keeps concurrent calls from writing to the
            // same file.
            string memStreamFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
            // This handle is held for the rest of the method to own the file; because it uses
            // DeleteOnClose, the file is removed when it closes on any return below. The later
            // opens pass FileShare.Delete so they can coexist with it.
            using(new FileStream(memStreamFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose)) {
                try {
                    XslCompiledTransform transform = new XslCompiledTransform();
                    using(StringReader xsltReader = new StringReader(xslt))
                        using(XmlReader xmlReader = XmlReader.Create(xsltReader)) {
                        transform.Load(xmlReader);
                    }
                    using(var outStream = new FileStream(memStreamFile, FileMode.Open, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, FileOptions.None)) {
                        using(XmlReader xmlReader = XmlReader.Create(xml)) {
                            // ConformanceLevel.Auto lets the writer accept output that is a
                            // fragment rather than a single-rooted document.
                            using(XmlWriter writer = XmlWriter.Create(outStream, new XmlWriterSettings() { ConformanceLevel = ConformanceLevel.Auto })) {
                                transform.Transform(xmlReader, writer);
                            }
                        }
                    }
                    // The callback gets a new stream positioned at the start of the output; it
                    // runs inside this try, so its exceptions are reported as XSLT errors.
                    if(processResult != null) {
                        using(var inStream = new FileStream(memStreamFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, FileOptions.None)) {
                            processResult.Invoke(inStream);
                        }
                    }
                }
                catch(Exception e) {
                    string exceptionMessage = "Error processing XSLT: " + e.Message;
                    // Inner messages are appended one per line; for an exception "A" wrapping "B"
                    // the result is "Error processing XSLT: A", a newline, then "B".
                    while(e.InnerException != null) {
                        exceptionMessage += Environment.NewLine + e.InnerException.Message;
                        e = e.InnerException;
                    }
                    XmlTransformer.TransformResult result = new XmlTransformer.TransformResult();
                    result.ErrorMessage = exceptionMessage;
                    return result;
                }
                try {
                    DataSet ds = new DataSet();
                    // The output is read again from its start, independent of any reading done by
                    // the callback.
                    using(var ms = new FileStream(memStreamFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, FileOptions.None)) {
                        using(var r = new StreamReader(ms)) {
                            ds.ReadXml(r);
                        }
                    }
                    XmlTransformer.TransformResult result = new XmlTransformer.TransformResult();
                    result.DataSet = ds;
                    return result;
                }
                catch(Exception e) {
                    string exceptionMessage = "Error processing XML for DataSet Table: " + e.Message;
                    while(e.InnerException != null) {
                        exceptionMessage += Environment.NewLine + e.InnerException.Message;
                        e = e.InnerException;
                    }
                    XmlTransformer.TransformResult result = new XmlTransformer.TransformResult();
                    // This path sets StatusMessage, not ErrorMessage, and leaves DataSet null, so
                    // a caller checking ErrorMessage alone sees no error.
                    result.StatusMessage = exceptionMessage;
                    return result;
                }
            }
        }
        /// <summary>
        /// Each return path of Transform sets exactly one of the three properties; the other two
        /// stay null.
        /// </summary>
        public class TransformResult {
            private DataSet dataSet;
            private string errorMessage;
            private string statusMessage;
            public DataSet DataSet {
                get { return dataSet; }
                set { dataSet = value; }
            }
            public string ErrorMessage {
                get { return errorMessage; }
                set { errorMessage = value; }
            }
            public string StatusMessage {
                get { return statusMessage; }
                set { statusMessage = value; }
            }
        }
    }
}
