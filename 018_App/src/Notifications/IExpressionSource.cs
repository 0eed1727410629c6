/*
 * Evaluates an expression value for a T execution context and a unit statistics scope.
 */
namespace Notifications
{
    internal interface IExpressionSource<T>
    {
        object GetExpressionValue(T pExecutionContext, Statistics.IUnitStatisticsSource pInstanceScope);
    }
}
