/*
 * Serializable record pairing a table name with the path to its data.
 */
using System.Runtime.Serialization;

namespace FenleVio
{
    [DataContract]
    public class RunReplicationTableEdits
    {
        [DataMember] public string TableName;
        [DataMember] public string TableDataPath;
    }
}
