/*
 * A named mesh instance that is also a movable object, with material control for the whole entity
 * or for each sub-entity by index, named animation playback, and a rendering listener.
 * SetRenderingListener returns an opaque handle that must be kept and passed back to
 * ClearRenderingListener.
 */
namespace OgreBindingInterfaces;

public interface IOgreEntity : IOgreMoveableObject
{
    string Name { get; }
    string MeshName { get; }
    IOgreSceneNode ParentSceneNode { get; }
    void SetMaterialName(string materialName);
    void _initialise(bool bForceReinitialise);
    int NumSubEntities { get; }
    IOgreSubEntity GetSubEntity(int index);
    object SetRenderingListener(IOgreEntityRenderingListener listener);
    void ClearRenderingListener(object handle);
    void SetAnimation(string animationName, double timeOffsetInSeconds, bool bLoop);
}

public interface IOgreEntityRenderingListener
{
    void ObjectRendering(IOgreCamera cam);
}
