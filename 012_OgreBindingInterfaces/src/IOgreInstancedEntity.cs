/*
 * A movable instanced object that can share its transforms with another instance and play named
 * animations.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreInstancedEntity : IOgreMoveableObject
{
    void ShareTransformsWith(IOgreInstancedEntity subordinate);
    void SetAnimation(string animationName, double timeOffsetInSeconds, bool bLoop);
}
