/*
 * Creates textures from a source, from cube faces, from a scene as a dynamic environment map, or
 * from a Bitmap update callback. Each returns an opaque object handle that RemoveTexture takes
 * back, and dynamic handles also go to UpdateDynamicTexture. It looks up size and existence by
 * name and reports usage statistics.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreTextureManager
{
    object CreateTexture(string name, int mipLevels, ITextureSource source);
    object CreateCubicTexture(string name, ITextureSource[] sources);
    object CreateDynamicEnvironmentMapCubicTexture(string name, IOgreSceneManager sceneManager);
    object CreateDynamicTexture(string name, int width, int height, Action<Bitmap> updateAction);
    void RemoveTexture(object handle);
    void UpdateDynamicTexture(object handle);
    Size SizeOfTexture(string name);
    bool Exists(string name);

    int LoadedCount { get; }
    int TotalCount { get; }
    string MemorySize { get; }
    IEnumerable<string> Names { get; }
}
