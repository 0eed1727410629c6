/*
 * Serializable record holding an input file's name and its path.
 */
using System.Runtime.Serialization;

namespace FenleVio
{
    [DataContract]
    public class RunReplicationExternalInputs
    {
        [DataMember] public string InputFileName;
        [DataMember] public string InputFilePath;
    }
}
