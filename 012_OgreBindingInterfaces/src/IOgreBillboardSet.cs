/*
 * A movable group of billboards that creates and removes its members, takes a shared material,
 * bounds and default size, and reports its count.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreBillboardSet : IOgreMoveableObject
{
    IOgreBillboard CreateBillboard(Vector3 position);
    void RemoveBillboard(IOgreBillboard billboard);
    string MaterialName { set; }
    void SetBounds(AxisAlignedBox bbox, double radius);
    void SetDefaultDimensions(double x, double y);
    int BillboardCount { get; }
}
