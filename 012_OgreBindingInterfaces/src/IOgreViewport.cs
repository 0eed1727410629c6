/*
 * A disposable viewport tied to a camera and a named target. It has shadow, scheme, background,
 * overlay and visibility settings, events before and after each update, render batch and face
 * counts, and compositors.
 */
using System;
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreViewport : IDisposable
{
    IOgreCamera Camera { get; }
    string TargetName { get; }
    double ActualWidth { get; }
    double ActualHeight { get; }
    int ZOrder { get; }
    bool ShadowsEnabled { get; set; }
    string MaterialScheme { get; set; }
    ColourValue BackgroundColor { get; set; }
    bool OverlaysEnabled { get; set; }
    uint VisibilityMask { get; set; }
    event Action<IOgreViewport> PreViewportUpdate;
    event Action<IOgreViewport> PostViewportUpdate;
    int _getNumRenderedBatches();
    int _getNumRenderedFaces();
    /// <summary>
    /// The object returned is the handle SetCompositorEnabled and RemoveCompositor expect.
    /// </summary>
    object AddCompositor(string compositorName);
    object AddCompositorForSSAO(string compositorName, int ssaoPassId, int backgroundColorPassId);
    void SetCompositorEnabled(object handle, bool bEnabled);
    void RemoveCompositor(object handle);
}
