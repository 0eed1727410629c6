/*
 * Creates, finds by name and destroys overlays, and creates overlay elements from a type string
 * and name or destroys them.
 */
namespace OgreBindingInterfaces
{
    public interface IOgreOverlayManager
    {
        IOgreOverlay GetByName(string name);
        IOgreOverlay CreateOverlay(string name);
        void DestroyOverlay(IOgreOverlay overlay);

        IOgreOverlayElement CreateOverlayElement(string type, string name);
        void DestroyOverlayElement(IOgreOverlayElement element);
    }
}
