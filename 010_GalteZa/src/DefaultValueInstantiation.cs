/*
 * Option values where FirstOrAutoCreateInstance combines the FirstInstance and AutoCreateInstance
 * bits, giving 3.
 */
namespace GalteZa
{
    public enum DefaultValueInstantiation
    {
        None = 0,
        FirstInstance = 1,
        AutoCreateInstance = 2,
        FirstOrAutoCreateInstance = FirstInstance | AutoCreateInstance
    }
}
