using System;
using System.Linq;

namespace BrideLin.DTO
{
    /// <summary>
    /// Data for the row
    /// </summary>
    public class TableRowDataDTO
    {
        /// <summary>
        /// The index in the basetable of the row as it went through planning and scenarios.
        /// </summary>
        public int RowIndex
        {
            // Index in the base table, which stays stable when planning reorders or filters the
            // rows.
            get;
            set;
        }

        /// <summary>
        /// Names and values of the properties in the current row.
        /// </summary>
        public TableRowDataPropertyValueDTO[] Properties
        {
            get;
            set;
        }

        /// <summary>
        /// Names and values of the inner join values in the current row.
        /// </summary>
        public TableRowDataPropertyValueDTO[] InnerJoinValues
        {
            // Same Name/Value shape as Properties, with columns taken from joined tables.
            get;
            set;
        }

        /// <summary>
        /// The states from the correlated table.
        /// </summary>
        /// <value>
        /// The states.
        /// </value>
        public TableRowDataStateValueDTO[] States
        {
            get;
            set;
        }

        /// <summary>
        /// The target values after the plan ran.
        /// If risk removed, the target values will have the PlanLowerBound, PlanUpperBound.
        /// If risk applied, the target value will have the RiskExpectedValue, RiskWithinBoundsProbability.
        /// </summary>
        public TableRowDataTargetValueDTO[] TargetValues
        {
            // Which optional fields are filled depends on the risk mode, as described above.
            get;
            set;
        }

        /// <summary>
        /// Rows in other (correlated) tables that have been selected as "details".  Details typically contain nicknames and description, and not part of the data being analyzed.  This column is synthesized by the planning engine.
        /// </summary>
        public TableRowDataDetailDTO[] Details
        {
            get;
            set;
        }

        /// <summary>
        /// Binding errors
        /// </summary>
        public TableRowDataErrorDTO[] Errors
        {
            // Per-column binding errors; ColumnType says which collection the column belongs to.
            get;
            set;
        }
    }

    /// <summary>
    /// Property value information
    /// </summary>
    public class TableRowDataPropertyValueDTO
    {
        /// <summary>
        /// Name of the property
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Value of the property (will potentially be converted to display format).
        /// </summary>
        public string Value {
            // Held as a string, already converted for display.
            get;
            set;
        }
    }

    /// <summary>
    /// State information
    /// </summary>
    public class TableRowDataStateValueDTO
    {
        /// <summary>
        /// Name of the state
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Value of the state (potentially converted to display format)
        /// </summary>
        [ValueMustBeBasicImmutableType]
        public object Value
        {
            // Must be a basic immutable type, as the attribute requires, so the value can be
            // shared and serialised as it is.
            get;
            set;
        }
    }

    /// <summary>
    /// Target information
    /// </summary>
    public class TableRowDataTargetValueDTO
    {
        /// <summary>
        /// Name of the data column in the target values
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Value of the target after the plan ran, accounting for risk.
        /// </summary>
        [ValueMustBeBasicImmutableType]
        public object PlanValue
        {
            // Like the bounds, this is restricted to basic immutable types.
            get;
            set;
        }

        /// <summary>
        /// The result of checking the value against the target bounds.
        /// </summary>
        public string PlanStatus
        {
            // Text result of checking the value against the bounds, not an enum.
            get;
            set;
        }

        /// <summary>
        /// Lower bound of the target after the plan ran, accounting for risk.
        /// </summary>
        [ValueMustBeBasicImmutableType]
        public object PlanLowerBound
        {
            get;
            set;
        }

        /// <summary>
        /// Upper bound of the target after the plan ran, accounting for risk.
        /// </summary>
        [ValueMustBeBasicImmutableType]
        public object PlanUpperBound
        {
            get;
            set;
        }

        /// <summary>
        /// The expected value after risk has been calculated.
        /// </summary>
        [ValueMustBeBasicImmutableType]
        public object RiskExpectedValue
        {
            get;
            set;
        }

        /// <summary>
        /// The probability of the value being within the target bounds when risk has been calculated.
        /// </summary>
        public double? RiskWithinBoundsProbability
        {
            // A probability between 0 and 1, filled only when risk has been applied, otherwise
            // null.
            get;
            set;
        }
    }

    /// <summary>
    /// Detail information
    /// </summary>
    public class TableRowDataDetailDTO
    {
        /// <summary>
        /// Name of the detail table.
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        /// <summary>
        /// Indices into the detail table for which rows are messaged up into the master table. 
        /// </summary>
        public int[] RowIndices
        {
            // Row indices in TableName, not in the master table.
            get;
            set;
        }
    }

    /// <summary>
    /// Error information
    /// </summary>
    public class TableRowDataErrorDTO
    {
        /// <summary>
        /// Type of the column = Propety, State or Target
        /// </summary>
        public TableColumnKindType? ColumnType
        {
            // Nullable, so an error may belong to no particular kind of column.
            get;
            set;
        }

        /// <summary>
        /// Name of the column with the error
        /// </summary>
        public string ColumnName
        {
            get;
            set;
        }

        /// <summary>
        /// Error message
        /// </summary>
        public string Error
        {
            get;
            set;
        }
    }
}
