/*
 * Skeletal animation data. A bone location pairs a position with an orientation, a frame holds a
 * time with bone locations and flags, and an animation gives its name, length and frames.
 */
using System.Collections.Generic;
using AldaLix;

namespace OgreBindingInterfaces;

public struct OgreMeshBoneLocation
{
    public Vector3    Position;
    public Quaternion Orientation;
}

public struct OgreMeshAnimationFrame
{
    public double                 Time;
    public OgreMeshBoneLocation[] BoneLocations;
    /// <summary>
    /// Indexed like BoneLocations, with one flag for each bone location entry.
    /// </summary>
    public bool[]                 BoneLocationsUsed;
}

public interface IOgreMeshAnimation
{
    string Name { get; }
    double Length { get; }
    IEnumerable<OgreMeshAnimationFrame> Frames { get; }
}
