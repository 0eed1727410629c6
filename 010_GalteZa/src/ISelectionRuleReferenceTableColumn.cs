namespace GalteZa
{
    /// <summary>
    /// A table column of selection rule names.
    /// </summary>
    public interface ISelectionRuleReferenceTableColumn : ITableColumn, ISelectionRuleReferencePropertyDefinition
    {
    }
}
