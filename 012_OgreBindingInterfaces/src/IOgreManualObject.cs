/*
 * A movable object whose geometry is fed in through calls. Begin opens a section with a material
 * and an optional operation, and BeginUpdate reopens a section by index. Calls such as Position,
 * Colour, TextureCoord, Normal, Index and Triangle supply vertex and index data until End. The
 * vertex and index estimates, the Dynamic flag and the bounding box are set beforehand.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public enum OgreRenderOperation { LineStrip, LineList, TriangleList }

public interface IOgreManualObject : IOgreMoveableObject
{
    string Name { get; }
    bool Dynamic { set; }
    void EstimateVertexCount(int estimate);
    void EstimateIndexCount(int estimate);
    void Begin(string materialName);
    void Begin(string materialName, OgreRenderOperation operation);
    void BeginUpdate(int index);
    void Position(Vector3 pos);
    void Position(double x, double y, double z);
    void Colour(ColourValue c);
    void TextureCoord(double u, double v);
    void Normal(Vector3 normal);
    void Index(int i);
    void Triangle(int i0, int i1, int i2);
    void End();
    int NumSections { get; }
    void SetMaterialName(int index, string materialName);
    AxisAlignedBox BoundingBox { set; }
    bool IsAttached { get; }
}
