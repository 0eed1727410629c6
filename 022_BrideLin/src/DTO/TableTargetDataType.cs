namespace BrideLin.DTO
{
    /// <summary>
    /// Data type of each row a TableQuery
    /// </summary>
    public enum TableTargetDataType
    {
        /// <summary>
        /// Numbers follow declaration order, so Real is zero and Boolean is three.
        /// </summary>
        Real,
        Integer,
        DateTime,
        Boolean
    }
}
