/*
 * The base contract that entities, manual objects, billboard sets and instanced entities extend.
 * It covers world bounds, uint query and visibility bit masks, and write-only visibility, render
 * queue group and shadow casting.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreMoveableObject
{
    AxisAlignedBox GetWorldBoundingBox(bool bDerive);
    uint QueryFlags { get; set; }
    uint VisibilityFlags { get; set; }
    void AddVisibilityFlags(uint flags);
    void RemoveVisibilityFlags(uint flags);
    bool Visible { set; }
    byte RenderQueueGroup { set; }
    bool CastShadows { set; }
}
