namespace ValueProviders;

/// <summary>
/// Marks a property descriptor that stands for a log expression column (ExpressionPropertyDescriptor),
/// so a log's export takes its property columns without them and adds the log expressions itself.
/// </summary>
internal interface ILogExpressionDescriptor
{
}
