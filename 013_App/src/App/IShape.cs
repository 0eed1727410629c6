/*
 * A sized, colored and positioned shape; Destroy takes the billboard manager as an argument.
 */
namespace App
{
    interface IShape
    {
        void SetDimensions(double width, double height);
        void SetColor(System.Drawing.Color color);
        void SetPosition(AldaLix.Vector3 eventLocation);
        void Destroy(BillboardManagerBase device);
    }
}
