/*
 * A single billboard whose size, colour and position can be set but not read back.
 */
using System.Drawing;
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreBillboard
{
    void SetDimensions(double x, double y);
    Color Color { set; }
    Vector3 Position { set; }
}
