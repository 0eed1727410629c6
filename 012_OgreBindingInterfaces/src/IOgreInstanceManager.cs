/*
 * A named handle that CreateInstanceManager returns and DestroyInstanceManager takes back.
 */
namespace OgreBindingInterfaces
{
    public interface IOgreInstanceManager
    {
        string Name { get; }
    }
}
