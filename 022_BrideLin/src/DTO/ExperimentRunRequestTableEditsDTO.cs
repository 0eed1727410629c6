/*
 * Pairs a table name with the path of its edit data.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunRequestTableEditsDTO
    {
        public string TableName {get;set;}
        public string TableEditPath {get;set;}
    }
}
