/*
 * Value types for table state entries; String is 0 and thus the default.
 */
namespace BrideLin.DTO
{
    public enum TableStateDataType
    {
        String,
        Real,
        Integer,
        DateTime,
        Boolean
    }
}
