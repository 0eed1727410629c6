namespace DdmrpCalculators
{
    using System.Reflection;

    using GalteZa.Extensions;

    /// <summary>
    /// The type of AverageDailyUsage calculation to perform.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum AduCalculationType
    {
        /// <summary>
        /// The None calculation.
        /// </summary>
        None = 0,

        /// <summary>
        /// The Past calculation.
        /// </summary>
        Past = 1,

        /// <summary>
        /// The Forward calculation.
        /// </summary>
        Forward = 2,

        /// <summary>
        /// The Blended calculation.
        /// </summary>
        Blended = 3,

        /// <summary>
        /// The Manual calculation: another name of None.
        /// </summary>
        Manual = None,
    }

    /// <summary>
    /// Table Types.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum TableType
    {
        /// <summary>
        /// Input table type.
        /// </summary>
        Input = 0,

        /// <summary>
        /// Output table type.
        /// </summary>
        Output = 1
    }

    /// <summary>
    /// Represents information about a data table required by a calculator.
    /// </summary>
    public struct TableInfo
    {
        /// <summary>
        /// The table name.
        /// </summary>
        public string TableName;

        /// <summary>
        /// The table type.
        /// </summary>
        public TableType TableType;

        /// <summary>
        /// The required table columns.
        /// </summary>
        public GridDataColumnInfo[] RequiredColumns;
    }
}
