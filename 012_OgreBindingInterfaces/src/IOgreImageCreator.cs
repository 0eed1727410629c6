/*
 * Builds an Image of the given pixel size from caller-supplied factories for the camera and the
 * light. The object returned by setupViewportAction is the one destroyViewportObject later
 * receives.
 */
using System;
using System.Drawing;

namespace OgreBindingInterfaces
{
    public interface IOgreImageCreator
    {
        Image CreateImage(int sizeX,
            int sizeY,
            Func<IOgreSceneManager, IOgreCamera> createCamAction,
            bool bDestroyCamera,
            Func<IOgreSceneManager, IOgreLight> createLightAction,
            Func<IOgreViewport, object> setupViewportAction,
            Action<object> destroyViewportObject);
    }
}
