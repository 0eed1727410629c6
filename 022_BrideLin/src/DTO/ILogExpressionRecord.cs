namespace BrideLin.DTO
{
    /// <summary>
    /// Implemented by log records that carry extra expression values alongside the line.
    /// </summary>
    public interface ILogExpressionRecord
    {
        /// <summary>Additional context for this log line</summary>
        LogExpressionValueDTO[] ExpressionValues { get; }
    }
}
