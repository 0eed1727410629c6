/*
 * SetSceneManager returns viewports for the given scene. Update takes a camera position and
 * heading and returns an orientation.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreHeadMountedDisplay
{
    string InitError { get; }
    IOgreViewport[] SetSceneManager(IOgreSceneManager sceneManager);
    Quaternion Update(Vector3 cameraPosition, Vector3 movementHeading);
    void SetMirrorRenderHWND(nint hWnd);
}
