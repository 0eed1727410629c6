namespace BrideLin;
/// <summary>
/// A query whose result is a list of TResult; the non-generic IQuery carries its permission, and
/// executors find TResult from this interface.
/// </summary>
public interface IQuery<TResult> : IQuery
{
}
