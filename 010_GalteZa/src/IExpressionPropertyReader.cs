/*
 * Property reader that returns an expression's value, as an object, for a given execution context.
 */
namespace GalteZa
{
    public interface IExpressionPropertyReader : IPropertyReader
    {
        object GetExpressionValue(IExecutionContext context);
    }
}
