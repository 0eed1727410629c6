namespace BrideLin.DTO
{
    /// <summary>
    /// Data type of each output column definition in a TableQuery
    /// </summary>
    public enum TableColumnDataType
    {
        String,
        Real,

        /// <summary>Value may be an integer value or the special infinity character</summary>
        IntegerOrInfinity,
        DateTime,
        Boolean,
        Color
    }
}
