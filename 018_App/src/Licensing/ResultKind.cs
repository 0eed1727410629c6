/*
 * Default, primary or secondary result kind, valued 0 to 2.
 */
namespace Licensing
{
    internal enum ResultKind : int
    {
        Default,
        Primary,
        Secondary
    }
}
