// Stand-in for FactMES.API.Core.DirectAccess of the FactMES client: direct reads from the MES database, here over local data.
using System.Data;
using FactMES.Client.Common;

namespace FactMES.API.Core
{
    public static class DirectAccess
    {
        /// <summary>
        /// Runs a stored procedure; the stand-in reads its result from the local table of the same name.
        /// </summary>
        public static DataSet GetDsBySp(string storedProcedureName)
        {
            return LocalData.ReadTable(storedProcedureName);
        }
    }
}
