/*
 * The root object that IOgrePlugin.CreateRoot returns. It loads plugins, chooses a render system,
 * registers resource locations and creates scene managers and render windows. It exposes the mesh,
 * overlay, material, texture and font managers and runs frames. Initialize, the resource calls and
 * the RT shader system setup are separate steps for the caller to invoke.
 */
using System;
using System.Collections.Generic;

namespace OgreBindingInterfaces;

/// <summary>
/// The scene manager kinds CreateSceneManager accepts.
/// </summary>
public enum OgreSceneManagerType { Default, Octree, PlaneOctreeSceneManager }

public interface IOgreRoot : IDisposable
{
    IOgreSceneManager CreateSceneManager(OgreSceneManagerType type);
    void DestroySceneManager(IOgreSceneManager manager);
    IOgreRenderWindow CreateRenderWindow(string name, int width, int height, bool bFullScreen, IDictionary<string, string> createParams);
    /// <summary>
    /// Returns a string rather than a bool. The display itself is then read from
    /// HeadMountedDisplay.
    /// </summary>
    string TurnOnHeadMountedDisplay();
    void TurnOffHeadMountedDisplay();
    IOgreHeadMountedDisplay HeadMountedDisplay { get; }
    void LoadPlugin(string pluginName);
    void Initialize();
    event Action<string> RenderSystemEventOccured;
    IEnumerable<IOgreRenderSystem> AvailableRenderSystems { get; }
    IOgreRenderSystem ActiveRenderSystem { get; set; }
    IOgreMeshCreator MeshCreator { get; }
    IOgreOverlayManager OverlayManager { get; }
    IOgreMaterialManager MaterialManager { get; }
    IOgreTextureManager TextureManager { get; }
    IOgreFontManager FontManager { get; }
    IOgreRenderQueueIDs RenderQueueIDs { get; }
    void RenderOneFrame();
    void _fireFrameStarted();
    void _fireFrameEnded();
    void AddDefaultResourceLocation(string location, string type);
    void AddResourceLocation(string location, string type, string groupName);
    void InitializeResources();
    void InitializeRTShaderSystem(string shaderCachePath);
    void SetDefaultMoveableObjectVisibility(uint flags);
    void SetLogLevel(OgreLogLevel level);
    void LogMessage(string msg);
}

/// <summary>
/// The levels SetLogLevel accepts.
/// </summary>
public enum OgreLogLevel
{
    Low,
    BoreMe
}
