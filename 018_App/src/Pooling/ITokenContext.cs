namespace Pooling
{
    /// <summary>
    /// Gives the token and the associated object for one run.
    /// </summary>
    internal interface ITokenContext
    {
        App.Tokens.TokenRunSpace TokenRunSpace { get; }
        App.Processing.AssociatedObject AssociatedObjectRunSpace { get; }
    }
}
