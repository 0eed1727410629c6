using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using GalteZa.Extensions;

namespace ADOGridDataProvider
{
    /// <summary>
    /// Binds a table to a database table, or to the rows of a query, read through the connection
    /// factory of the chosen database kind.
    /// </summary>
    public class ADOGridDataProviderImpl : IGridDataProvider
    {
        private static readonly Guid MY_ID = new Guid("5b0f6a8e-3c1d-4f2a-9e57-8d2c41a7b6f3");

        internal static readonly IDatabaseConnectionFactory[] Factories = { new OracleConnectionFactory(), new PostgreSQLConnectionFactory() };

        /// <summary>
        /// The ADO.NET provider factories by invariant name; net48 reads no registration of Npgsql.
        /// </summary>
        private static readonly Dictionary<string, DbProviderFactory> ProviderFactories = new Dictionary<string, DbProviderFactory>
        {
            { "System.Data.OracleClient", System.Data.OracleClient.OracleClientFactory.Instance },
            { "Npgsql", Npgsql.NpgsqlFactory.Instance },
        };

        public string Name => "ADO Database";

        public string Description => "Reads a table or the rows of a query from an Oracle or PostgreSQL database";

        public System.Drawing.Image Icon => null;

        public Guid UniqueID => MY_ID;

        public byte[] GetDataSettings(byte[] existingSettings)
        {
            ADOGridDataSettings settings = ADOGridDataSettings.FromBytes(existingSettings) ?? new ADOGridDataSettings();
            using (var form = new Form { Text = Name, Width = 420, Height = 420, StartPosition = FormStartPosition.CenterParent })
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
            ADOGridDataSettings settings = ADOGridDataSettings.FromBytes(dataSettings);
            if (settings == null || (string.IsNullOrWhiteSpace(settings.TableName) && string.IsNullOrWhiteSpace(settings.Query)))
            {
                return null;
            }

            IDatabaseConnectionFactory factory = Factories.FirstOrDefault(f => f.Name == settings.DatabaseType)
                ?? throw new InvalidOperationException("Unknown database type '" + settings.DatabaseType + "'");
            DbProviderFactory providerFactory = ProviderFactories[factory.ProviderFactoryName];
            using (DbConnection connection = providerFactory.CreateConnection())
            using (DbDataAdapter adapter = providerFactory.CreateDataAdapter())
            {
                connection.ConnectionString = factory.GetConnectionString(settings);
                adapter.SelectCommand = connection.CreateCommand();
                // A query is read as written; a table is read whole.
                adapter.SelectCommand.CommandText = string.IsNullOrWhiteSpace(settings.Query)
                    ? "SELECT * FROM " + (factory.TableIdentifierSanitizer?.Invoke(settings.TableName) ?? settings.TableName)
                    : settings.Query;
                var table = new DataTable { Locale = CultureInfo.InvariantCulture };
                adapter.Fill(table);
                return new DataTableGridDataRecords(table);
            }
        }

        public string GetDataSummary(byte[] dataSettings)
        {
            ADOGridDataSettings settings = ADOGridDataSettings.FromBytes(dataSettings);
            if (settings == null)
            {
                return null;
            }

            return string.Format("Bound to {0} database {1}: {2}", settings.DatabaseType, settings.DbName,
                string.IsNullOrWhiteSpace(settings.Query) ? settings.TableName : settings.Query);
        }

        public string GetFileNameIfAny(byte[] dataSettings)
        {
            return null;
        }
    }

    /// <summary>
    /// The settings of one binding, kept as XML in the binding's bytes.
    /// </summary>
    public class ADOGridDataSettings : ConnectionInfo
    {
        [DisplayName("Database Type"), TypeConverter(typeof(DatabaseTypeConverter))]
        public string DatabaseType { get; set; } = "PostgreSQL";

        [DisplayName("Table Name"), Description("The table to read whole, when no query is given.")]
        public string TableName { get; set; }

        [Description("A query whose rows are read; it is used in place of the table name.")]
        public string Query { get; set; }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ADOGridDataSettings));

        internal static ADOGridDataSettings FromBytes(byte[] settings)
        {
            if (settings == null)
                return null;

            using (var stream = new MemoryStream(settings))
                return (ADOGridDataSettings)Serializer.Deserialize(stream);
        }

        internal byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, this);
                return stream.ToArray();
            }
        }

        private class DatabaseTypeConverter : StringConverter
        {
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) =>
                new StandardValuesCollection(ADOGridDataProviderImpl.Factories.Select(f => f.Name).ToArray());
        }
    }

    /// <summary>
    /// The rows of a filled table as grid data records; values are written with the invariant culture.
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
            _table.Dispose();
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
