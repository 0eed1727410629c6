// Stand-in for FactMES.API.Core.Ent of the FactMES client: the MES entities (work centres, machines), here over local data.
using System.Data;
using FactMES.Client.Common;

namespace FactMES.API.Core
{
    public static class Ent
    {
        /// <summary>
        /// The rows of the local ent table whose ent_name is the given name (ent_id among their
        /// columns); the second argument is not used by the stand-in.
        /// </summary>
        public static DataSet GetEntityId(string entName, object options)
        {
            DataSet entities = LocalData.ReadTable("ent");
            DataTable table = entities.Tables[0];
            DataTable matches = table.Clone();
            foreach (DataRow row in table.Rows)
            {
                if (string.Equals(row["ent_name"]?.ToString(), entName))
                {
                    matches.ImportRow(row);
                }
            }

            var result = new DataSet();
            result.Tables.Add(matches);
            return result;
        }
    }
}
