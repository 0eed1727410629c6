using System.Linq;

namespace BrideLin.DTO
{
    /// <summary>
    /// Dto for Table Schema
    /// </summary>
    public class TableSchemaDTO
    {
        /// <summary>
        /// The name of the table
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        /// <summary>
        /// The schemas for the columns in the base table.
        /// </summary>
        public TableColumnSchemaDTO[] ColumnSchemas
        {
            // Base-table columns only; inner-join columns sit in InnerJoinColumnSchemas.
            get;
            set;
        }

        /// <summary>
        /// The schemas for the inner join columns in the base table.
        /// </summary>
        public TableColumnSchemaDTO[] InnerJoinColumnSchemas
        {
            get;
            set;
        }

        /// <summary>
        /// The schemas for the states in the correlated table
        /// </summary>
        public TableStateSchemaDTO[] StateSchemas
        {
            // States come from the correlated table, matched by TableRowDataDTO.States.
            get;
            set;
        }

        /// <summary>
        /// The schemas for the targets in the base table
        /// </summary>
        public TableTargetSchemaDTO[] TargetSchemas
        {
            get;
            set;
        }

        /// <summary>
        /// The schema for the tables that reference this table by column
        /// </summary>
        public TableColumnIncomingRelationSchemaDTO[] ColumnIncomingRelationSchemas
        {
            // Reverse relations: other tables whose columns refer to this one.
            get;
            set;
        }

        /// <summary>
        /// The schema for the tables that reference this table by state
        /// </summary>
        public TableStateIncomingRelationSchemaDTO[] StateIncomingRelationSchemas
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Column schema information
    /// </summary>
    public class TableColumnSchemaDTO
    {
        /// <summary>
        /// Name of the column schema
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Display of the column schema
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// DataType of the column schema
        /// </summary>
        public TableColumnDataType DataType
        {
            // Column data type; DefaultValue is held as a string in this type's form.
            get;
            set;
        }

        /// <summary>
        /// string of the default value, can generate common serializable codes
        /// </summary>
        public string DefaultValue
        {
            // Held as a string so every data type can be carried in one field.
            get;
            set;
        }

        /// <summary>
        /// Whether this column is a key (true) or a property (false)
        /// </summary>
        public bool IsKey
        {
            get;
            set;
        }

        /// <summary>
        /// These are values that will be selectable in the planning user interface, for selecting properties.  There may be other values not in the current data.
        /// </summary>
        public string[] ValueSelections
        {
            // Suggested choices only; existing data may hold values outside this list.
            get;
            set;
        }

        /// <summary>
        /// Assuming a schema with a 1-n rlwith correlated tables along a key, enables the automatic lookup of some target column value given the key.
        /// </summary>
        public TableColumnForeignKeySchemaDTO ForeignKeyInfo
        {
            // Null when the column is not a foreign key.
            get;
            set;
        }

        /// <summary>
        /// True if the column should not be displayed in operational planning table views.
        /// </summary>
        public bool OperationalPlanningHidden
        {
            get;
            set;
        }

        /// <summary>
        /// True if the column is editable in the operational planning."
        /// </summary>
        public bool OperationalPlanningEditable
        {
            // Separate from OperationalPlanningHidden, so a column can be hidden yet still
            // editable.
            get;
            set;
        }
    }

    /// <summary>
    /// Foreign key column information
    /// </summary>
    public class TableColumnForeignKeySchemaDTO
    {
        /// <summary>
        /// Name of the correlated tableNullable.
        /// </summary>
        public string ToTableName
        {
            // Target table of the foreign key lookup.
            get;
            set;
        }

        /// <summary>
        /// Name of the correlated column..
        /// </summary>
        public string ToColumnName
        {
            get;
            set;
        }
    }

    /// <summary>
    /// State schema
    /// </summary>
    public class TableStateSchemaDTO
    {
        /// <summary>
        /// Name of the column schema
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Display of the column schema
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// DataType of the column schema
        /// </summary>
        public TableStateDataType DataType
        {
            get;
            set;
        }

        /// <summary>
        /// Unit type, valid only when the data type is numeric
        /// </summary>
        public GalteZa.DorvetecUnitType UnitType
        {
            // Only meaningful when DataType is numeric; otherwise it is ignored.
            get;
            set;
        }

        /// <summary>
        /// C# format string for display in the user interface
        /// </summary>
        public string DisplayFormat
        {
            // A .NET format string that the client applies to the value.
            get;
            set;
        }

        /// <summary>
        /// Whether this column is a key (true) or a property (false)
        /// </summary>
        public bool IsKey
        {
            get;
            set;
        }

        /// <summary>
        /// Assuming a schema with a 1-n rlwith correlated tables along a key, enables the automatic lookup of some target column value given the key.
        /// </summary>
        public TableStateForeignKeySchemaDTO ForeignKeyInfo
        {
            // Null when the state is not a foreign key.
            get;
            set;
        }
        
        /// <summary>
        /// True if the state should not be displayed in operational planning table views.
        /// </summary>
        public bool OperationalPlanningHidden
        {
            get;
            set;
        }
    }

    /// <summary>
    /// State foreign key schema
    /// </summary>
    public class TableStateForeignKeySchemaDTO
    {
        /// <summary>
        /// Name of the correlated table.
        /// </summary>
        public string ToTableName
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the correlated column.
        /// </summary>
        public string ToColumnName
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Target schema
    /// </summary>
    public class TableTargetSchemaDTO
    {
        /// <summary>
        /// Name of the column schema
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Display of the column schema
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// DataType of the column schema
        /// </summary>
        public TableTargetDataType DataType
        {
            get;
            set;
        }

        /// <summary>
        /// Unit type, valid only when the data type is numeric
        /// </summary>
        public GalteZa.DorvetecUnitType UnitType
        {
            // Only meaningful for numeric target types.
            get;
            set;
        }

        /// <summary>
        /// C# format string for display in the user interface
        /// </summary>
        public string DisplayFormat
        {
            get;
            set;
        }

        /// <summary>
        /// label must be non-null for risk-based plans
        /// </summary>
        public string WithinBoundsLabel
        {
            // Must be non-null for risk-based plans, where it labels RiskWithinBoundsProbability.
            get;
            set;
        }
    }

    /// <summary>
    /// Column incoming relation schema
    /// </summary>
    public class TableColumnIncomingRelationSchemaDTO
    {
        /// <summary>
        /// Name of a table that has a "from" foreign key relation to this table
        /// </summary>
        public string FromTableName
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the column in the table that has the "from" foreign key relation
        /// </summary>
        public string FromColumnName
        {
            // Together with FromTableName, names the column that refers to this table.
            get;
            set;
        }
    }

    /// <summary>
    /// State incoming relation schema
    /// </summary>
    public class TableStateIncomingRelationSchemaDTO
    {
        /// <summary>
        /// Name of a table that has a "from" foreign key relation to this table
        /// </summary>
        public string FromTableName
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the state in the table that has the "from" foreign key relation
        /// </summary>
        public string FromStateName
        {
            // The state counterpart of FromColumnName.
            get;
            set;
        }
    }
}
