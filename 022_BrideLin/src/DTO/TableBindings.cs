namespace BrideLin.DTO
{
    /// <summary>
    /// Contains a table Id and Binding Id for specifying which tables and bindings to import / export
    /// </summary>
    public class TableBindings
    {
        /// <summary>
        /// Id of the table
        /// </summary>
        public int TableId
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the table
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        /// <summary>
        /// Id of the bonding object
        /// </summary>
        public int BindingId
        {
            // Identifies the binding inside the table given by TableId.
            get;
            set;
        }

        /// <summary>
        /// Name of the binding
        /// </summary>
        public string BindingName
        {
            get;
            set;
        }
    }
}
