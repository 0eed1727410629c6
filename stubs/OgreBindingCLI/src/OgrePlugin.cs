// Stand-in for the Ogre renderer plug-in (OgreBindingCLI.dll, the C++/CLI binding of the Ogre engine): the
// plug-in entry, the engine root with its one render system, render windows and viewports. Nothing is drawn:
// render windows and viewports keep their size and cameras, and a frame only raises the viewports' events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AldaLix;
using OgreBindingInterfaces;

namespace OgreBindingCLI
{
    public sealed class OgrePlugin : IOgrePlugin
    {
        public IOgreRoot CreateRoot(string pluginConfigPath, string logFilePath, IPostCallback postCallback)
        {
            return new OgreRoot(logFilePath);
        }

        /// <summary>The stand-in reads no mesh files.</summary>
        public IOgreMeshReader CreateMeshReader(string fileName)
        {
            throw new NotSupportedException("The renderer stand-in reads no mesh files: " + fileName);
        }
    }

    internal sealed class OgreRoot : IOgreRoot
    {
        private readonly string logFilePath;
        private readonly OgreRenderSystem renderSystem = new OgreRenderSystem();
        private readonly List<OgreSceneManager> sceneManagers = new List<OgreSceneManager>();
        private readonly List<OgreRenderWindow> windows = new List<OgreRenderWindow>();
        private readonly List<string> plugins = new List<string>();
        private readonly Dictionary<string, List<string>> resourceLocations = new Dictionary<string, List<string>>();
        private OgreLogLevel logLevel = OgreLogLevel.Low;
        private bool initialized;

        public OgreRoot(string logFilePath)
        {
            this.logFilePath = logFilePath;
            MeshCreator = new OgreMeshCreator();
            OverlayManager = new OgreOverlayManager();
            MaterialManager = new OgreMaterialManager();
            TextureManager = new OgreTextureManager();
            FontManager = new OgreFontManager();
            RenderQueueIDs = new OgreRenderQueueIDs();
        }

        internal uint DefaultVisibilityFlags { get; private set; } = uint.MaxValue;

        public IOgreSceneManager CreateSceneManager(OgreSceneManagerType type)
        {
            var manager = new OgreSceneManager(this, "SceneManager" + sceneManagers.Count, type);
            sceneManagers.Add(manager);
            return manager;
        }

        public void DestroySceneManager(IOgreSceneManager manager)
        {
            sceneManagers.Remove((OgreSceneManager)manager);
        }

        /// <summary>
        /// A window on an external handle takes the size of the control behind the handle; one without takes
        /// the size given. The root must be initialized first.
        /// </summary>
        public IOgreRenderWindow CreateRenderWindow(string name, int width, int height, bool bFullScreen, IDictionary<string, string> createParams)
        {
            if (!initialized)
                throw new InvalidOperationException("The root is not initialized.");
            if (windows.Any(w => w.Name == name))
                throw new ArgumentException("A render window named '" + name + "' already exists.");
            Control control = null;
            if (createParams != null && createParams.TryGetValue("externalWindowHandle", out string handle))
                control = Control.FromHandle(new IntPtr(long.Parse(handle)));
            var window = new OgreRenderWindow(this, name, width, height, control);
            windows.Add(window);
            return window;
        }

        internal void Remove(OgreRenderWindow window) => windows.Remove(window);

        public string TurnOnHeadMountedDisplay() => "No head mounted display is connected.";

        public void TurnOffHeadMountedDisplay()
        {
        }

        public IOgreHeadMountedDisplay HeadMountedDisplay => null;

        public void LoadPlugin(string pluginName)
        {
            plugins.Add(pluginName);
        }

        public void Initialize()
        {
            if (ActiveRenderSystem == null)
                throw new InvalidOperationException("No render system is chosen.");
            initialized = true;
        }

        /// <summary>The render system's device events; the stand-in has no device, so it raises none.</summary>
        public event Action<string> RenderSystemEventOccured;

        public IEnumerable<IOgreRenderSystem> AvailableRenderSystems => new IOgreRenderSystem[] { renderSystem };

        public IOgreRenderSystem ActiveRenderSystem { get; set; }

        public IOgreMeshCreator MeshCreator { get; }

        public IOgreOverlayManager OverlayManager { get; }

        public IOgreMaterialManager MaterialManager { get; }

        public IOgreTextureManager TextureManager { get; }

        public IOgreFontManager FontManager { get; }

        public IOgreRenderQueueIDs RenderQueueIDs { get; }

        public void RenderOneFrame()
        {
            _fireFrameStarted();
            foreach (OgreRenderWindow window in windows.ToList())
                window.Update();
            _fireFrameEnded();
        }

        public void _fireFrameStarted()
        {
        }

        public void _fireFrameEnded()
        {
        }

        public void AddDefaultResourceLocation(string location, string type)
        {
            AddResourceLocation(location, type, "General");
        }

        public void AddResourceLocation(string location, string type, string groupName)
        {
            if (!resourceLocations.TryGetValue(groupName, out List<string> group))
                resourceLocations[groupName] = group = new List<string>();
            group.Add(location);
        }

        public void InitializeResources()
        {
        }

        public void InitializeRTShaderSystem(string shaderCachePath)
        {
        }

        public void SetDefaultMoveableObjectVisibility(uint flags)
        {
            DefaultVisibilityFlags = flags;
        }

        public void SetLogLevel(OgreLogLevel level)
        {
            logLevel = level;
        }

        /// <summary>Appends the message to the log file the root was created with, when there is one.</summary>
        public void LogMessage(string msg)
        {
            if (string.IsNullOrEmpty(logFilePath))
                return;
            try
            {
                System.IO.File.AppendAllText(logFilePath, DateTime.Now.ToString("HH:mm:ss") + ": " + msg + Environment.NewLine);
            }
            catch (System.IO.IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        public void Dispose()
        {
            foreach (OgreRenderWindow window in windows.ToList())
                window.Dispose();
            sceneManagers.Clear();
        }
    }

    /// <summary>The one render system: it draws nothing, so it needs no device and offers no device choice.</summary>
    internal sealed class OgreRenderSystem : IOgreRenderSystem
    {
        private readonly Dictionary<string, string> options = new Dictionary<string, string>();

        public string Name => "Direct3D11 Rendering Subsystem";

        public void SetConfigOption(string option, string value)
        {
            options[option] = value;
        }

        public void _updateAllRenderTargets(bool bSwapBuffers)
        {
        }

        public bool CanDoPointSprints => false;

        public bool CanDoVertexProgram => false;

        public bool CanDoFloatingPointTextures => false;

        public bool CanDoInstancing => false;

        public bool CanDoFixedFunction => true;

        public bool IsShaderProfileSupported(string profile) => false;

        public void DisableHardwareDXTSupport()
        {
            options["DXT"] = "No";
        }

        public string DeviceName => options.TryGetValue("Rendering Device", out string device) ? device : "";

        public string[] AvailableRenderingDevices => null;
    }

    internal sealed class OgreRenderQueueIDs : IOgreRenderQueueIDs
    {
        public int RENDER_QUEUE_OVERLAY => 100;

        public int RENDER_QUEUE_WORLD_GEOMETRY_1 => 25;

        public int RENDER_QUEUE_MAIN => 50;
    }

    internal sealed class OgreRenderWindow : IOgreRenderWindow
    {
        private readonly OgreRoot root;
        private readonly Control control;
        private readonly List<OgreViewport> viewports = new List<OgreViewport>();
        private int width;
        private int height;

        public OgreRenderWindow(OgreRoot root, string name, int width, int height, Control control)
        {
            this.root = root;
            this.control = control;
            Name = name;
            this.width = width;
            this.height = height;
            WindowMovedOrResized();
        }

        public string Name { get; }

        internal int Width => width;

        internal int Height => height;

        public IOgreViewport AddViewport(IOgreCamera camera)
        {
            var viewport = new OgreViewport(this, (OgreCamera)camera, viewports.Count);
            viewports.Add(viewport);
            return viewport;
        }

        internal void Remove(OgreViewport viewport) => viewports.Remove(viewport);

        public void RemoveAllViewports()
        {
            foreach (OgreViewport viewport in viewports.ToList())
                viewport.Dispose();
        }

        /// <summary>Takes the size of the control the window is on, when it is on one.</summary>
        public void WindowMovedOrResized()
        {
            if (control != null && !control.IsDisposed)
            {
                width = control.ClientSize.Width;
                height = control.ClientSize.Height;
            }
        }

        public void Update()
        {
            foreach (OgreViewport viewport in viewports.ToList())
                viewport.Render();
        }

        public void Dispose()
        {
            RemoveAllViewports();
            root.Remove(this);
        }
    }

    internal sealed class OgreViewport : IOgreViewport
    {
        private readonly OgreRenderWindow window;
        private readonly OgreCamera camera;
        private readonly List<string> compositors = new List<string>();
        private readonly HashSet<string> enabledCompositors = new HashSet<string>();

        public OgreViewport(OgreRenderWindow window, OgreCamera camera, int zOrder)
        {
            this.window = window;
            this.camera = camera;
            ZOrder = zOrder;
            camera.Viewport = this;
        }

        public IOgreCamera Camera => camera;

        public string TargetName => window.Name;

        public double ActualWidth => window.Width;

        public double ActualHeight => window.Height;

        public int ZOrder { get; }

        public bool ShadowsEnabled { get; set; } = true;

        public string MaterialScheme { get; set; } = OgreMaterialManager.DefaultScheme;

        public ColourValue BackgroundColor { get; set; } = ColourValue.Black;

        public bool OverlaysEnabled { get; set; } = true;

        public uint VisibilityMask { get; set; } = uint.MaxValue;

        public event Action<IOgreViewport> PreViewportUpdate;

        public event Action<IOgreViewport> PostViewportUpdate;

        /// <summary>A frame of this viewport: the camera's listeners are told, nothing is drawn.</summary>
        internal void Render()
        {
            PreViewportUpdate?.Invoke(this);
            camera.NotifyRendering();
            PostViewportUpdate?.Invoke(this);
        }

        public int _getNumRenderedBatches() => 0;

        public int _getNumRenderedFaces() => 0;

        public object AddCompositor(string compositorName)
        {
            compositors.Add(compositorName);
            return compositorName;
        }

        public object AddCompositorForSSAO(string compositorName, int ssaoPassId, int backgroundColorPassId)
        {
            return AddCompositor(compositorName);
        }

        public void SetCompositorEnabled(object handle, bool bEnabled)
        {
            if (bEnabled)
                enabledCompositors.Add((string)handle);
            else
                enabledCompositors.Remove((string)handle);
        }

        public void RemoveCompositor(object handle)
        {
            compositors.Remove((string)handle);
            enabledCompositors.Remove((string)handle);
        }

        public void Dispose()
        {
            if (camera.Viewport == this)
                camera.Viewport = null;
            window.Remove(this);
        }
    }
}
