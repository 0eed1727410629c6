namespace GalteZa
{
    /// <summary>
    /// A table column of expressions.
    /// </summary>
    public interface IExpressionTableColumn : ITableColumn, IExpressionPropertyDefinition
    {
    }
}
