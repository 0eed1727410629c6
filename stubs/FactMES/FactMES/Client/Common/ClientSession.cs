// Stand-in for FactMES.Client.Common.ClientSession of the FactMES client: a session with the MES server, here over local data.
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace FactMES.Client.Common
{
    public class ClientSession
    {
        private static readonly Regex SelectAll = new Regex(@"^\s*select\s+\*\s+from\s+([\w.\[\]]+)(?:\s+order\s+by\s+(.+?))?\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private bool _ended;

        public static UIPlatformType UIPlatform { get; set; }

        public string SessionId { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Runs a query. The stand-in reads the forms SELECT * FROM name [ORDER BY columns] from the
        /// local tables and refuses any other.
        /// </summary>
        public DataSet GetDSbySQL(string sql)
        {
            CheckActive();
            Match match = SelectAll.Match(sql);
            if (!match.Success)
            {
                throw new NotSupportedException("The local MES data answers only SELECT * FROM <name> [ORDER BY <columns>]: " + sql);
            }

            DataSet dataSet = LocalData.ReadTable(match.Groups[1].Value);
            if (match.Groups[2].Success)
            {
                DataTable sorted = new DataView(dataSet.Tables[0]) { Sort = match.Groups[2].Value }.ToTable();
                dataSet.Tables.Clear();
                dataSet.Tables.Add(sorted);
            }
            return dataSet;
        }

        /// <summary>
        /// Sends a command built by XMLExecBuilder; the stand-in keeps it in the local command log.
        /// </summary>
        public void SendXMLCmd(string xml)
        {
            CheckActive();
            LocalData.AppendCommand(xml);
        }

        public void EndSession()
        {
            _ended = true;
        }

        private void CheckActive()
        {
            if (_ended)
            {
                throw new InvalidOperationException("The session has ended");
            }
        }
    }
}
