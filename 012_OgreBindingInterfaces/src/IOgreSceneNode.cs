/*
 * A named scene graph node. It creates, adds and removes child nodes, attaches and detaches
 * movable objects, and sets orientation, position, scale and visibility. It reports derived
 * transforms and can be walked by child index and attached-object index.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreSceneNode
{
    string Name { get; }
    IOgreSceneNode ParentSceneNode { get; }
    IOgreSceneNode CreateChildSceneNode();
    IOgreSceneNode CreateChildSceneNode(string name);
    void AddChild(IOgreSceneNode child);
    void RemoveChild(IOgreSceneNode child);
    /// <summary>
    /// AttachObject and DetachObject are overloaded for four kinds: entity, manual object,
    /// billboard set and instanced entity.
    /// </summary>
    void AttachObject(IOgreEntity entity);
    void DetachObject(IOgreEntity entity);
    void AttachObject(IOgreManualObject entity);
    void DetachObject(IOgreManualObject entity);
    void AttachObject(IOgreBillboardSet entity);
    void DetachObject(IOgreBillboardSet entity);
    void AttachObject(IOgreInstancedEntity entity);
    void DetachObject(IOgreInstancedEntity entity);
    void DetachAllObjects();
    Quaternion Orientation { set; }
    void ResetOrientation();
    Vector3 Position { get; set; }
    void SetScale(Vector3 scale);
    Quaternion _getDerivedOrientation();
    Vector3 _getDerivedPosition();
    Vector3 _getDerivedScale();
    bool IsSameNode(IOgreSceneNode node);
    /// <summary>
    /// NumChildren and NumAttachedObjects give the counts for the indexes passed to
    /// GetSceneNodeChild, GetAttachedObject and GetAttachedEntity.
    /// </summary>
    int NumChildren();
    IOgreSceneNode GetSceneNodeChild(int index);
    int NumAttachedObjects();
    IOgreMoveableObject GetAttachedObject(int index);
    IOgreEntity GetAttachedEntity(int index);
    void _update(bool bUpdateChildren, bool bParentHasChanged);
    bool Visible { set; }
}
