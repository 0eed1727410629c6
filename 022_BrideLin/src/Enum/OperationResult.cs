/*
 * Outcome of an operation, numbered from 1, so a default value of 0 is unnamed.
 */
namespace BrideLin.Enum
{
    public enum OperationResult
    {
        Succeeded = 1,
        Failed = 2,
        Cancelled = 3,
    }
}
