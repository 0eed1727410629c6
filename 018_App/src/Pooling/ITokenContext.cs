/*
 * Exposes a token run space and its associated object run space.
 */
namespace Pooling
{
    internal interface ITokenContext
    {
        global::App.Tokens.TokenRunSpace TokenRunSpace { get; }
        global::App.Facility.ObjectRunSpace AssociatedObjectRunSpace { get; }
    }
}
