/*
 * A disposable named window that adds viewports for cameras, removes them all, updates, and can be
 * told it moved or resized.
 */
using System;

namespace OgreBindingInterfaces;

public interface IOgreRenderWindow : IDisposable
{
    string Name { get; }
    IOgreViewport AddViewport(IOgreCamera camera);
    void RemoveAllViewports();
    void WindowMovedOrResized();
    void Update();
}
