using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using GalteZa.Extensions;

namespace XMLGridDataProvider
{
    /// <summary>
    /// Binds a table to the first table that an XSLT stylesheet makes of an XML file, or of all the
    /// XML files of a folder merged.
    /// </summary>
    public class XMLGridDataProviderImpl : IGridDataProvider
    {
        private static readonly Guid MY_ID = new Guid("9d3e7c15-6a2b-4f80-b1c4-2e5f8a9d0c37");

        public string Name => "XML Transformation";

        public string Description => "Reads the table an XSLT stylesheet makes of an XML file or of a folder of XML files";

        public System.Drawing.Image Icon => null;

        public Guid UniqueID => MY_ID;

        public byte[] GetDataSettings(byte[] existingSettings)
        {
            XMLGridDataSettings settings = XMLGridDataSettings.FromBytes(existingSettings) ?? new XMLGridDataSettings();
            using (var form = new Form { Text = Name, Width = 420, Height = 300, StartPosition = FormStartPosition.CenterParent })
            {
                var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = settings, ToolbarVisible = false };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(grid);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                return form.ShowDialog() == DialogResult.OK ? settings.ToBytes() : existingSettings;
            }
        }

        public IGridDataRecords OpenData(byte[] dataSettings, IGridDataOpenContext openContext)
        {
            XMLGridDataSettings settings = XMLGridDataSettings.FromBytes(dataSettings);
            if (settings == null || string.IsNullOrWhiteSpace(settings.InputFileOrFolderName) || string.IsNullOrWhiteSpace(settings.StylesheetFileName))
            {
                return null;
            }

            DataSet dataSet = XMLTransformationUtils.GetDataSetFromTransform(File.ReadAllText(settings.StylesheetFileName), settings.InputFileOrFolderName);
            return new DataTableGridDataRecords(dataSet.Tables[0]);
        }

        public string GetDataSummary(byte[] dataSettings)
        {
            XMLGridDataSettings settings = XMLGridDataSettings.FromBytes(dataSettings);
            if (settings == null || settings.InputFileOrFolderName == null)
            {
                return null;
            }

            return string.Format("Bound to XML: {0}, transformed by {1}", settings.InputFileOrFolderName, settings.StylesheetFileName);
        }

        public string GetFileNameIfAny(byte[] dataSettings)
        {
            return XMLGridDataSettings.FromBytes(dataSettings)?.InputFileOrFolderName;
        }
    }

    /// <summary>
    /// The settings of one binding, kept as XML in the binding's bytes.
    /// </summary>
    public class XMLGridDataSettings
    {
        [DisplayName("Input File Or Folder"), Description("An XML file, or a folder whose XML files are merged under the root of the first.")]
        public string InputFileOrFolderName { get; set; }

        [DisplayName("Stylesheet File"), Description("The XSLT stylesheet that turns the input into rows.")]
        public string StylesheetFileName { get; set; }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(XMLGridDataSettings));

        internal static XMLGridDataSettings FromBytes(byte[] settings)
        {
            if (settings == null)
                return null;

            using (var stream = new MemoryStream(settings))
                return (XMLGridDataSettings)Serializer.Deserialize(stream);
        }

        internal byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, this);
                return stream.ToArray();
            }
        }
    }

    /// <summary>
    /// The rows of a table as grid data records; values are written with the invariant culture.
    /// </summary>
    internal class DataTableGridDataRecords : IGridDataRecords
    {
        private readonly DataTable _table;

        public DataTableGridDataRecords(DataTable table)
        {
            _table = table;
        }

        public IEnumerable<GridDataColumnInfo> Columns =>
            _table.Columns.Cast<DataColumn>().Select(column => new GridDataColumnInfo { Name = column.ColumnName, Type = column.DataType });

        public IEnumerator<IGridDataRecord> GetEnumerator()
        {
            foreach (DataRow row in _table.Rows)
            {
                yield return new DataRowGridDataRecord(row);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            _table.DataSet?.Dispose();
        }

        private class DataRowGridDataRecord : IGridDataRecord
        {
            private readonly DataRow _row;

            public DataRowGridDataRecord(DataRow row)
            {
                _row = row;
            }

            public string this[int index] => Convert.ToString(_row[index], CultureInfo.InvariantCulture);
        }
    }
}
