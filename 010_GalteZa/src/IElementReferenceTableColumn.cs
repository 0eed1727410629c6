namespace GalteZa
{
    /// <summary>
    /// A table column holding element references.
    /// </summary>
    public interface IElementReferenceTableColumn : ITableColumn, IElementReferencePropertyDefinition
    {
        /// <summary>
        /// Whether or not this element reference should automatically set the value of the TableRowReference property for referenced element(s).
        /// </summary>
        bool AutoSetTableRowReference { get; set; }
    }
}
