namespace GalteZa
{
    /// <summary>
    /// The expression columns a log adds to its records.
    /// </summary>
    public interface ILogExpressions : IDorvetecCollection<ILogExpression>, IMutableDorvetecCollection<ILogExpression>
    {
    }
}
