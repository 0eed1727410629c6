/*
 * Names a table and a row in it. TableName starts as an empty string rather than null.
 */
namespace BrideLin.DTO
{
    public class TableRowPairDTO
    {
        public string TableName { get; set; } = string.Empty;
        public int Row { get; set; }
    }
}
