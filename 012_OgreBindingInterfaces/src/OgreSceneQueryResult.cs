/*
 * A read-only result yielded by scene queries. The constructor fills the movable's name,
 * visibility flags, query flags and parent scene node once.
 */
namespace OgreBindingInterfaces;

public struct OgreSceneQueryResult
{
    public readonly string MoveableName;
    public readonly uint VisibilityFlags;
    public readonly uint QueryFlags;
    public readonly IOgreSceneNode ParentSceneNode;

    /// <summary>
    /// Arguments map one to one onto the fields in declaration order.
    /// </summary>
    public OgreSceneQueryResult(string name, uint visiblityFlags, uint queryflags, IOgreSceneNode sceneNode)
    {
        MoveableName = name;
        VisibilityFlags = visiblityFlags;
        QueryFlags = queryflags;
        ParentSceneNode = sceneNode;
    }
}
