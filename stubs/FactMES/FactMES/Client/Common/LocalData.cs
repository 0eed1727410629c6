// Stand-in for the MES server behind the FactMES client: its tables, views and stored procedure results are kept on this machine.
using System;
using System.Data;
using System.IO;

namespace FactMES.Client.Common
{
    /// <summary>
    /// The local data the stand-in serves: one DataSet XML file (with its schema) per table, view or
    /// stored procedure result, named &lt;name&gt;.xml, in the folder that the FACTMES_DATA setting
    /// names (by default FactMES under the local application data folder); commands sent are appended
    /// to commands.log there.
    /// </summary>
    internal static class LocalData
    {
        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("FACTMES_DATA");
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FactMES")
                    : folder;
            }
        }

        /// <summary>
        /// A copy of the named table in a DataSet of its own; a missing table is an error, as on the server.
        /// </summary>
        internal static DataSet ReadTable(string name)
        {
            string file = Path.Combine(Folder, name.Trim('[', ']') + ".xml");
            if (!File.Exists(file))
            {
                throw new InvalidOperationException("Invalid object name '" + name + "' (no " + file + ")");
            }

            var dataSet = new DataSet();
            dataSet.ReadXml(file, XmlReadMode.ReadSchema);
            return dataSet;
        }

        internal static void AppendCommand(string xml)
        {
            Directory.CreateDirectory(Folder);
            File.AppendAllText(Path.Combine(Folder, "commands.log"), xml + Environment.NewLine);
        }
    }
}
