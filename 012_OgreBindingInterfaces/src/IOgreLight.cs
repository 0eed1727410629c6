/*
 * A light whose diffuse colour and direction can be set but not read.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreLight
{
    ColourValue DiffuseColor { set; }
    Vector3 Direction { set; }
}
