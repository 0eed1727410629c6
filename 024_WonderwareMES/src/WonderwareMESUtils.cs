using System.Collections.Generic;
using System.Data;
using FactMES.API.Core;
using FactMES.Client.Common;

namespace WonderwareMES
{
    /// <summary>
    /// Sessions with the MES server and the columns of what it serves.
    /// </summary>
    internal static class WonderwareMESUtils
    {
        /// <summary>
        /// A new session with the MES server; the caller ends it.
        /// </summary>
        public static ClientSession GetSession()
        {
            return new ClientSession();
        }

        /// <summary>
        /// The columns of a table or view, or of a stored procedure's result, read from the data it
        /// returns.
        /// </summary>
        public static IEnumerable<DbColumnInfo> GetColumnInfoForTable(ClientSession session, string tableOrViewName, bool isStoredProcedure)
        {
            DataSet ds = isStoredProcedure ? DirectAccess.GetDsBySp(tableOrViewName) : session.GetDSbySQL(string.Format("SELECT * FROM {0}", tableOrViewName));
            var columns = new List<DbColumnInfo>();
            foreach (DataColumn column in ds.Tables[0].Columns)
            {
                columns.Add(new DbColumnInfo { Name = column.ColumnName, Type = column.DataType });
            }
            ds.Clear();
            return columns;
        }
    }
}
