/*
 * A grid data source that binds the host to an MES table, view or stored procedure. Its settings
 * (a name, plus whether that name is a stored procedure) travel as bytes through binary
 * serialization, with a binder that accepts only the settings type. GetDataSettings edits the
 * settings through a dialog. OpenData returns a records object, which opens a session, reads
 * column info on first use and runs the query each time it is enumerated, yielding one record per
 * row. Dispose ends the session. Field values are returned as invariant-culture text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GalteZa.Extensions;
using System.Drawing;
using System.Data;
using FactMES.API.Core;
using FactMES.Client.Common;







using System.Globalization;

using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;



namespace WonderwareMES
{
    /// <summary>
    /// Registered with the host by UniqueID; the settings bytes it hands out are passed back to
    /// OpenData and GetDataSummary.
    /// </summary>
    [Obsolete("Replaced by the AVEVA MES Data Importer")]
    public class WonderwareMESGridDataProviderImpl : IGridDataProvider
    {
        /// <summary>
        /// A fixed value, so the host sees the same provider id every time it loads.
        /// </summary>
        private static readonly Guid MY_ID = new Guid("03f5c227-c7b2-411b-a578-44c33a00c06d");

        #region IGridDataProvider Members

        public string Name
        {
            get { return "Wonderware MES"; }
        }

        public string Description
        {
            get { return "Reads data from Wonderware MES"; }
        }

        public System.Drawing.Image Icon
        {
            get { return WonderwareMES.Properties.Resources.Icon; }
        }

        public Guid UniqueID
        {
            get { return MY_ID; }
        }

        public byte[] GetDataSettings(byte[] existingSettings)
        {
            // Null bytes give null, so the first call starts from a new, empty settings object.
            WonderwareMESGridDataSettings settings = WonderwareMESGridDataSettings.FromBytes(existingSettings);

            if (settings == null)
            {
                settings = new WonderwareMESGridDataSettings();
            }
            WonderwareMESSettingsDialog dlg = new WonderwareMESSettingsDialog();
            dlg.SetSettings(settings);

            byte[] returnSettings;
            // On OK, the same object passed to SetSettings is serialized; no value is read back
            // from the dialog here.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                returnSettings = settings.ToBytes();
            }
            else
            {
                // On cancel, the input bytes are returned unchanged, and they may be null.
                returnSettings = existingSettings; // nothing changed
            }
            return returnSettings;
        }

        public IGridDataRecords OpenData(byte[] dataSettings, IGridDataOpenContext openContext)
        {
            WonderwareMESGridDataSettings settings = WonderwareMESGridDataSettings.FromBytes(dataSettings);
            // Without settings or a name there is nothing to query, so the host gets null.
            if (settings == null || settings.TableOrViewName == null)
            {
                return null;
            }

            return new WonderwareMESGridDataRecords(settings);
        }

        public string GetDataSummary(byte[] dataSettings)
        {
            WonderwareMESGridDataSettings settings = WonderwareMESGridDataSettings.FromBytes(dataSettings);
            if (settings == null || settings.TableOrViewName == null)
            {
                return null;
            }

            // The fixed prefix followed by the bound table, view or procedure name.
            return string.Format("Bound to Wonderware MES: {0}", settings.TableOrViewName);
        }

        /// <summary>
        /// The data comes from the MES and not from a file.
        /// </summary>
        public string GetFileNameIfAny(byte[] dataSettings)
        {
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Serialized through its two private fields, so renaming or removing them changes how stored
    /// bytes map onto this type.
    /// </summary>
    [Serializable]
    internal class WonderwareMESGridDataSettings
    {
        private string _tableOrViewName;
        private bool _isStoredProcedure;

        public string TableOrViewName
        {
            get { return _tableOrViewName; }
            set { _tableOrViewName = value; }
        }

        public bool IsStoredProcedure
        {
            get { return _isStoredProcedure; }
            set { _isStoredProcedure = value; }
        }

        /// <summary>
        /// Null returns null. Any other bytes must hold a serialized instance of this type; a
        /// different type name throws from the binder.
        /// </summary>
        public static WonderwareMESGridDataSettings FromBytes(byte[] settings)
        {
            if (settings == null)
                return null;

            var stream = new MemoryStream(settings);
            var formatter = new BinaryFormatter();
            formatter.Binder = new WonderwareMESGridDataSettingsSerializationBinder();
            WonderwareMESGridDataSettings deserialized = (WonderwareMESGridDataSettings)formatter.Deserialize(stream);
            return deserialized;
        }

        public byte[] ToBytes()
        {
            var stream = new MemoryStream();
            var formatter = new BinaryFormatter();
            formatter.Binder = new WonderwareMESGridDataSettingsSerializationBinder();
            formatter.Serialize(stream, this);
            return stream.ToArray();
        }

        /// <summary>
        /// Used on both serialize and deserialize. It maps any type name that is exactly the
        /// settings name, or ends in "." plus that name, to this type, whatever assembly the bytes
        /// name; every other name throws InvalidOperationException.
        /// </summary>
        private class WonderwareMESGridDataSettingsSerializationBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == "WonderwareMESGridDataSettings" || typeName.EndsWith(".WonderwareMESGridDataSettings"))
                {
                    Type type = typeof(WonderwareMESGridDataSettings);
                    return type;
                }

                throw new InvalidOperationException("Type name '" + typeName + "' not valid for deserializing " + "WonderwareMESGridDataSettings");
            }
        }
    }

    /// <summary>
    /// Opens an MES session as soon as it is constructed and holds it until Dispose.
    /// </summary>
    internal class WonderwareMESGridDataRecords : IGridDataRecords
    {
        private ClientSession _session;
        private WonderwareMESGridDataSettings _settings;
        private List<GridDataColumnInfo> _columnInfo;

        public WonderwareMESGridDataRecords(WonderwareMESGridDataSettings settings)
        {
            _settings = settings;
            _session = WonderwareMESUtils.GetSession();
        }

        /// <summary>
        /// Built on first access and cached, so the column query runs at most once per instance.
        /// Each DbColumnInfo name and type is copied into a GridDataColumnInfo.
        /// </summary>
        private List<GridDataColumnInfo> ColumnInfo
        {
            get
            {
                if (_columnInfo == null)
                {
                    _columnInfo = new List<GridDataColumnInfo>();
                    var columnInfo = WonderwareMESUtils.GetColumnInfoForTable(_session, _settings.TableOrViewName, _settings.IsStoredProcedure);
                    foreach (DbColumnInfo info in columnInfo)
                    {
                        _columnInfo.Add(new GridDataColumnInfo() { Name = info.Name, Type = info.Type });
                    }
                }
                return _columnInfo;
            }
        }

        public IEnumerable<GridDataColumnInfo> Columns
        {
            get
            {
                return ColumnInfo;
            }
        }

        /// <summary>
        /// An iterator: the query runs on the first MoveNext and again on every new enumeration.
        /// After Dispose the session is null, so nothing is yielded.
        /// </summary>
        public IEnumerator<IGridDataRecord> GetEnumerator()
        {
            if (_session != null)
            {
                DataSet ds;
                // Execute the stored procedure
                if (_settings.IsStoredProcedure)
                {
                    // The stored procedure path calls DirectAccess, not the held session.
                    ds = DirectAccess.GetDsBySp(_settings.TableOrViewName);
                }
                else // execute a simple SQL query for the table/view
                {
                    // For example, the name X gives "SELECT * FROM X".
                    string query = string.Format("SELECT * FROM {0}", _settings.TableOrViewName);
                    ds = _session.GetDSbySQL(query);
                }

                // Only the first result table is read.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    yield return new WonderwareMESGridDataRecord(row, ds.Tables[0].Columns.Count);
                }
                // Runs only if the caller enumerates to the end; a foreach that stops early skips
                // this line.
                ds.Clear();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Setting the field to null makes a second Dispose do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_session != null)
            {
                _session.EndSession();
                _session = null;
            }
        }
    }

    /// <summary>
    /// Wraps one DataRow; values are looked up by column position.
    /// </summary>
    internal class WonderwareMESGridDataRecord : IGridDataRecord
    {
        private readonly DataRow _dr;

        public WonderwareMESGridDataRecord(DataRow dr, int numberOfColumns)
        {
            _dr = dr;
        }

        public string this[int index]
        {
            get
            {
                // Invariant culture, so a decimal 1.5 reads as "1.5" on any locale; a DBNull field
                // gives an empty string.
                return String.Format(CultureInfo.InvariantCulture, "{0}", _dr[index]);
            }
        }
    }
}
