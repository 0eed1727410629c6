/*
 * Pairs a table name with a row-data path and converts whole lists of these pairs to and from JSON
 * using Newtonsoft.Json.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BradeLor
{
    public class ExternalTableInputRowData
    {
        public string TableName { get; set; }
        public string RowDataPath { get; set; }

        public ExternalTableInputRowData(string _TableName, string _RowDataPath)
        {
            this.TableName = _TableName;
            this.RowDataPath = _RowDataPath;
        }

        /// <summary>
        /// Serializes the list as one JSON array, and FromJsonToObject reads such an array back
        /// into a list.
        /// </summary>
        public static string ToJsonString( List<ExternalTableInputRowData> obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static List<ExternalTableInputRowData> FromJsonToObject(string jsonString)
        {
            return JsonConvert.DeserializeObject<List<ExternalTableInputRowData>>(jsonString);
        }
    }
}
