/*
 * Lists projection and draw modes and sets out a camera with readable projection and view matrices
 * and optional custom replacements for each. It also holds clip distances, aspect, pose, vertical
 * field of view and ortho height. Viewport width, height and mask are read through the camera, and
 * it has a visibility test for entities.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public enum OgreCameraProjection { Orthographic, Perspective }
public enum OgreCameraDrawMode { Polygon, Wireframe }

public interface IOgreCamera
{
    /// <summary>
    /// The Ray it returns is the type IOgreSceneManager.CreateRayQuery takes, so a viewport point
    /// can drive a ray query.
    /// </summary>
    Ray GetCameraToViewportRay(double x, double y);
    OgreCameraProjection ProjectionType { get; set; }
    OgreCameraDrawMode DrawMode { get; set; }
    Matrix4 ProjectionMatrix { get; }
    Matrix4 ViewMatrix { get; }
    void SetCustomProjectionMatrix(bool bEnabled, Matrix4 matrix);
    bool IsCustomProjectionMatrixEnabled { get; }
    void SetCustomViewMatrix(bool bEnabled, Matrix4 matrix);
    bool IsCustomViewMatrixEnabled { get; }
    double NearClipDistance { get; set; }
    double FarClipDistance { get; set; }
    double AspectRatio { get; set; }
    Vector3 Position { get; set; }
    Vector3 Direction { get; set; }
    Quaternion Orientation { get; set; }
    void LookAt(Vector3 lookAt);
    Radian FOVy { get; set; }
    double OrthoWindowHeight { get; set; }
    /// <summary>
    /// Two corner points give a PlaneBoundedVolume of the type CreatePlaneBoundedVolumeQuery
    /// accepts, so a screen rectangle can drive a region query.
    /// </summary>
    PlaneBoundedVolume GetCameraToViewportBoxVolume(double x0, double y0, double x1, double y1);
    void SetViewportMaterialScheme(string scheme);
    double ViewportActualWidth { get; }
    double ViewportActualHeight { get; }
    uint ViewportVisibilityMask { get; }
    bool IsVisible(IOgreEntity entity);
}
