/*
 * Six model event kinds, valued 0 to 5 by declaration order.
 */
namespace Extensibility
{
    public enum ModelEventKind
    {
        Option0,
        Option1,
        Option2,
        Option3,
        Option4,
        Option5
    }
}
