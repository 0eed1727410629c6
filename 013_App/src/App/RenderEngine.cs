/*
 * Owns the Ogre root for the application: InitializeCore creates it through the platform's
 * factory, selects the Direct3D11 render system, applies device options, creates the main render
 * window, sets up a shader cache when fixed-function rendering is unavailable, and registers the
 * script resource folders. Callers reach it through EnsureRoot or the manager getters, whose
 * references are captured during that initialization. Native callbacks are marshalled to the
 * constructing thread's SynchronizationContext, render-system events update the device mode and
 * lost state, and RenderSystemRelay coalesces scene repaints on the same context. Any
 * initialization failure lands in the static initErrors list, which stops further attempts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Csv;
using OgreBindingInterfaces;
using Dorvetec.Subdermal;

namespace App
{
	internal sealed class RenderEngine : IDisposable
	{
		public sealed class StatusEventArgs : EventArgs
		{
			public readonly string Message;

			public StatusEventArgs(string message)
			{
				Message = message;
			}
		}

		/// <summary>
		/// Handed to the root factory so native code can queue work; it forwards to
		/// PostToMainThread, which drops posts once the engine is disposed.
		/// </summary>
		private sealed class PostCallbackAdapter : IPostCallback
		{
			private readonly RenderEngine engine;

			public PostCallbackAdapter(RenderEngine engine)
			{
				this.engine = engine;
			}

			public void PostAction(Action<object> callback, object state)
			{
				engine.PostToMainThread(callback, state);
			}
		}

		private readonly IPlatformServices platformServices;

		private readonly SynchronizationContext syncContext;

		private readonly IGamepadSettings gamepadSettings;

		public static bool enableTracing = false;

		private bool softwareModeRequested;

		private string renderingDevice;

		private bool deviceRestorePending;

		private GraphicOption textureCompression;

		private GraphicOption vSync;

		private GraphicOption fsaa;

		private GraphicOption hardwareSkinning;

		private string shaderCachePath;

		public static int instanceCount = 0;

		private bool disposed;

		private EventHandler<StatusEventArgs> statusChanged;

		private IOgreMeshCreator meshCreator;

		private IOgreOverlayManager overlayManager;

		private IOgreMaterialManager materialManager;

		private IOgreTextureManager textureManager;

		private IOgreFontManager fontManager;

		private IOgreRenderQueueIDs renderQueueIds;

		private readonly RenderSystemRelay relay;

		private IOgreRoot root;

		private IOgreRenderWindow mainWindow;

		/// <summary>
		/// Defaults to 50,000,000; this class only stores and returns it.
		/// </summary>
		private int renderBudget = 50000000;

		private DeviceMode deviceMode;

		/// <summary>
		/// Starts true and is cleared once InitializeCore selects a hardware render system.
		/// </summary>
		internal bool allowSoftwareFallback = true;

		public static readonly string Direct3D11SystemName = "Direct3D11 Rendering Subsystem";

		/// <summary>
		/// Shared by every instance: while it holds any entry, InitializeCore returns at once, so a
		/// recorded failure blocks every later attempt by any instance.
		/// </summary>
		public static readonly List<string> initErrors = new List<string>();

		/// <summary>
		/// Set by the DeviceLost event and cleared by DeviceRestored; read through IsDeviceLost.
		/// </summary>
		private bool deviceLost;

		/// <summary>
		/// Numbers auxiliary windows so each gets a distinct name: RenderWindow1, RenderWindow2 and
		/// so on.
		/// </summary>
		private uint windowCounter;

		public enum DeviceMode
		{
			Unknown,
			Hardware,
			Software
		}

		/// <summary>
		/// Case-insensitive match against the requested device; with no device set, no non-null
		/// name matches, because string.Compare orders null before every string.
		/// </summary>
		private bool IsRequestedDevice(string deviceName)
		{
			return string.Compare(deviceName, renderingDevice, ignoreCase: true) == 0;
		}

		public RenderEngine(IPlatformServices platformServices, IGamepadSettings gamepadSettings)
		{
			this.platformServices = platformServices;
			this.gamepadSettings = gamepadSettings;
			// Posts go to the thread that built the engine; on a thread with no context, the base
			// SynchronizationContext runs posts on the thread pool instead.
			syncContext = SynchronizationContext.Current;
			if (syncContext == null)
			{
				syncContext = new SynchronizationContext();
			}
			relay = new RenderSystemRelay(this);
		}

		public IPlatformServices GetHost()
		{
			return platformServices;
		}

		public IPlatformServices GetPlatform()
		{
			return GetHost();
		}

		public IGamepadSettings GetContext()
		{
			return gamepadSettings;
		}

		public ITimer CreateTimer()
		{
			return platformServices?.CreateTimerFunc?.Invoke();
		}

		public void RequestSoftwareMode()
		{
			softwareModeRequested = true;
		}

		/// <summary>
		/// True once RequestSoftwareMode was called; otherwise the ForceSoftwareRendering setting
		/// decides, checked against "true" by NameComparer.A, and missing services or a missing
		/// setting mean false.
		/// </summary>
		private bool IsSoftwareRenderingForced()
		{
			if (!softwareModeRequested)
			{
				IPlatformServices services = platformServices;
				if (services == null)
				{
					return false;
				}
				string configSetting = services.GetConfigSetting("ForceSoftwareRendering");
				bool? result;
				if (configSetting == null)
				{
					bool? noSetting = null;
					result = noSetting;
				}
				else
				{
					result = NameComparer.A(configSetting, "true");
				}
				return result ?? false;
			}
			return true;
		}

		private RenderApi GetRenderApi()
		{
			return RenderApi.Direct3D9;
		}

		public void SetRenderingDevice(string deviceName)
		{
			renderingDevice = deviceName;
		}

		public void MarkDeviceRestorePending()
		{
			deviceRestorePending = true;
		}

		private bool IsDeviceRestorePending()
		{
			return deviceRestorePending;
		}

		public void SetRenderBudget(int budget)
		{
			renderBudget = budget;
		}

		internal int GetRenderBudget()
		{
			return renderBudget;
		}

		public GraphicOption GetTextureCompression()
		{
			return textureCompression;
		}

		public void SetTextureCompression(GraphicOption option)
		{
			textureCompression = option;
		}

		public GraphicOption GetVSync()
		{
			return vSync;
		}

		public void SetVSync(GraphicOption option)
		{
			vSync = option;
		}

		public GraphicOption GetFsaa()
		{
			return fsaa;
		}

		public void SetFsaa(GraphicOption option)
		{
			fsaa = option;
		}

		public GraphicOption GetHardwareSkinning()
		{
			return hardwareSkinning;
		}

		public void SetHardwareSkinning(GraphicOption option)
		{
			hardwareSkinning = option;
		}

		public string ShaderCachePath
		{
			get
			{
				return shaderCachePath;
			}
			set
			{
				shaderCachePath = value;
			}
		}

		public string GetConfigSetting2(string key)
		{
			return platformServices?.GetConfigSetting(key);
		}

		public void NotifyWindowResized()
		{
			mainWindow?.WindowMovedOrResized();
		}

		public void RefreshLayout()
		{
			NotifyWindowResized();
		}

		/// <summary>
		/// Does nothing after Dispose; the callback runs later on the captured context with the
		/// state cast back to T0, and any exception thrown by Post itself is swallowed.
		/// </summary>
		internal void PostToMainThread<T0>(Action<T0> callback, T0 state)
		{
			if (!IsDisposed())
			{
				try
				{
					syncContext.Post(delegate(object postedState)
					{
						callback((T0)postedState);
					}, state);
				}
				catch
				{
				}
			}
		}

		private bool IsDisposed()
		{
			return disposed;
		}

		private void MarkDisposed()
		{
			disposed = true;
		}

		/// <summary>
		/// Registers Scripts\folder under the startup path as a FileSystem location, in the given
		/// group or as a default location, then registers each .ZIP file directly inside it as a
		/// Zip archive. A missing folder makes Directory.GetFiles throw, which InitializeCore's
		/// catch records as an init error.
		/// </summary>
		private void AddScriptLocation(IOgreRoot ogreRoot, string folder, string resourceGroup = null)
		{
			string location = FolderAccessChecker.NormalizePath(Path.Combine(platformServices.StartupPath, "Scripts\\" + folder));
			if (resourceGroup != null)
			{
				ogreRoot.AddResourceLocation(location, "FileSystem", resourceGroup);
			}
			else
			{
				ogreRoot.AddDefaultResourceLocation(location, "FileSystem");
			}
			string[] files = Directory.GetFiles(location);
			foreach (string file in files)
			{
				if (NameComparer.A(Path.GetExtension(file), ".ZIP"))
				{
					if (resourceGroup != null)
					{
						ogreRoot.AddResourceLocation(file, "Zip", resourceGroup);
					}
					else
					{
						ogreRoot.AddDefaultResourceLocation(file, "Zip");
					}
				}
			}
		}

		internal string GetOgrePluginsPath()
		{
			return FolderAccessChecker.GetApplicationFilePath(FolderAccessChecker.ApplicationFile.euz);
		}

		/// <summary>
		/// Adds the handler with a compare-and-swap loop: CompareExchange installs the combined
		/// delegate only if the field still holds the value it was built from; otherwise the loop
		/// retries with the newer value.
		/// </summary>
		public void SubscribeStatus(EventHandler<StatusEventArgs> handler)
		{
			EventHandler<StatusEventArgs> eventHandler = statusChanged;
			EventHandler<StatusEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<StatusEventArgs> value = (EventHandler<StatusEventArgs>)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref statusChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Same loop as SubscribeStatus, removing the handler instead; removing one that was never
		/// added leaves the list unchanged.
		/// </summary>
		public void UnsubscribeStatus(EventHandler<StatusEventArgs> handler)
		{
			EventHandler<StatusEventArgs> eventHandler = statusChanged;
			EventHandler<StatusEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<StatusEventArgs> value = (EventHandler<StatusEventArgs>)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref statusChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Invokes the handlers synchronously on the calling thread; with no subscribers nothing
		/// happens.
		/// </summary>
		public void RaiseStatus(string message)
		{
			this.statusChanged?.Invoke(this, new StatusEventArgs(message));
		}

		public IOgreMeshCreator GetMeshCreator()
		{
			return meshCreator;
		}

		public IOgreOverlayManager GetOverlayManager()
		{
			return overlayManager;
		}

		public IOgreOverlayManager j()
		{
			return GetOverlayManager();
		}

		public IOgreMaterialManager GetMaterialManager()
		{
			return materialManager;
		}

		public IOgreMaterialManager K()
		{
			return GetMaterialManager();
		}

		public IOgreTextureManager GetTextureManager()
		{
			return textureManager;
		}

		public IOgreTextureManager k()
		{
			return GetTextureManager();
		}

		public IOgreFontManager GetFontManager()
		{
			return fontManager;
		}

		public IOgreFontManager L()
		{
			return GetFontManager();
		}

		public IOgreRenderQueueIDs GetRenderQueueIds()
		{
			return renderQueueIds;
		}

		public IOgreRenderQueueIDs GetRenderQueues()
		{
			return GetRenderQueueIds();
		}

		public IOgreRenderQueueIDs l()
		{
			return GetRenderQueueIds();
		}

		public RenderSystemRelay GetRelay()
		{
			return relay;
		}

		public RenderSystemRelay GetRepaintScheduler()
		{
			return GetRelay();
		}

		public void InitializeFromMainWindow()
		{
			InitializeCore(platformServices.MainWindowHandleFunc.Invoke());
		}

		private void InitializeCore(nint windowHandle)
		{
			// Runs at most once successfully: a root that already exists, or any recorded init
			// error, ends the call before anything is created.
			if (root != null || initErrors.Count != 0)
			{
				return;
			}
			try
			{
				root = platformServices.CreateRootFunc.Invoke(GetOgrePluginsPath(), new PostCallbackAdapter(this), GetRenderApi());
				// A zero handle means no host window, so a hidden 128x128 window is created later
				// and logging stays at Low.
				if (windowHandle == 0)
				{
					root.SetLogLevel(OgreLogLevel.Low);
				}
				else
				{
					root.SetLogLevel(OgreLogLevel.BoreMe);
				}
				// Only a system named exactly Direct3D11SystemName is chosen, and only then is the
				// mode Hardware; otherwise ActiveRenderSystem stays as the factory set it, and a
				// null one ends initialization below.
				IOgreRenderSystem[] availableRenderSystems = root.AvailableRenderSystems.ToArray();
				foreach (IOgreRenderSystem renderSystem in availableRenderSystems)
				{
					if (renderSystem.Name == Direct3D11SystemName)
					{
						root.ActiveRenderSystem = renderSystem;
						deviceMode = DeviceMode.Hardware;
					}
				}
				if (root.ActiveRenderSystem == null)
				{
					root = null;
					Trace.WriteLine("Failed to create render system.");
					initErrors.Add("Failed to create render system.");
					return;
				}
				// Cached so the manager getters return them directly.
				meshCreator = root.MeshCreator;
				overlayManager = root.OverlayManager;
				materialManager = root.MaterialManager;
				textureManager = root.TextureManager;
				fontManager = root.FontManager;
				renderQueueIds = root.RenderQueueIDs;
				root.RenderSystemEventOccured += OnRenderSystemEvent;
				if (deviceMode == DeviceMode.Hardware)
				{
					allowSoftwareFallback = false;
				}
				// Hardware skinning is on for Enable, and for Auto only on a hardware device;
				// Disable, or Auto in any other mode, turns it off.
				if (GetHardwareSkinning() == GraphicOption.Enable || (deviceMode == DeviceMode.Hardware && GetHardwareSkinning() == GraphicOption.Auto))
				{
					materialManager.UseHWSkeletalAnimation = true;
				}
				else
				{
					materialManager.UseHWSkeletalAnimation = false;
				}
				if (deviceMode == DeviceMode.Hardware)
				{
					// On a hardware device, forcing software rendering switches the Direct3D
					// driver type to WARP, its software rasterizer.
					if (IsSoftwareRenderingForced())
					{
						root.ActiveRenderSystem.SetConfigOption("Driver type", "Warp");
					}
					root.ActiveRenderSystem.SetConfigOption("Information Queue Exceptions Bottom Level", "No information queue exceptions");
				}
				root.ActiveRenderSystem.SetConfigOption("Full Screen", "No");
				string[] availableRenderingDevices = root.ActiveRenderSystem.AvailableRenderingDevices;
				// The device list is consulted only when it exists and software rendering is not
				// forced; the first name matching the requested device is set, otherwise the
				// render system keeps its default device.
				if (availableRenderingDevices != null && !IsSoftwareRenderingForced())
				{
					root.LogMessage("Available rendering devices are: " + string.Join(",", availableRenderingDevices));
					root.LogMessage("Explicitly set rendering device is: '" + (renderingDevice ?? "[None]") + "'");
					string device = availableRenderingDevices.FirstOrDefault((string deviceName) => IsRequestedDevice(deviceName));
					if (device != null)
					{
						root.LogMessage("Setting '" + device + "' as rendering device");
						root.ActiveRenderSystem.SetConfigOption("Rendering Device", device);
					}
					else
					{
						root.LogMessage("Device '" + (renderingDevice ?? "[None]") + "' was not found in available devices, not setting it");
					}
				}
				else if (availableRenderingDevices == null && !IsSoftwareRenderingForced())
				{
					root.LogMessage("No DirectX Rendering Devices Found");
				}
				// All config options above are applied before Initialize, and the render window is
				// created only after it.
				root.Initialize();
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				// With a host window, the render window is attached to it through
				// externalWindowHandle, passed as a decimal string. If that creation throws and
				// software rendering is not already forced, it is retried once with the WARP
				// driver; when it is forced, the exception goes to the outer catch.
				if (windowHandle != 0)
				{
					dictionary["externalWindowHandle"] = windowHandle.ToString();
					try
					{
						mainWindow = root.CreateRenderWindow("MainRenderWindow", 2, 2, false, dictionary);
					}
					catch (Exception)
					{
						if (IsSoftwareRenderingForced())
						{
							throw;
						}
						root.ActiveRenderSystem.SetConfigOption("Driver type", "Warp");
						mainWindow = root.CreateRenderWindow("MainRenderWindow", 2, 2, false, dictionary);
					}
				}
				else
				{
					mainWindow = root.CreateRenderWindow("MainRenderWindow", 128, 128, false, null);
				}
				// Without fixed-function support, the RT shader system gets a cache folder:
				// ShaderCachePath, or by default a folder under CommonApplicationData, is used
				// only if it exists and passes the write check; otherwise a folder under
				// MyDocuments is used and created if needed.
				if (!root.ActiveRenderSystem.CanDoFixedFunction)
				{
					string shaderCache = ShaderCachePath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorvetec", "DorvetecShaderCache");
					if (!Directory.Exists(shaderCache))
					{
						shaderCache = null;
					}
					else
					{
						string writeError = DirectoryWriteCheck.GetWriteError(shaderCache);
						if (writeError != null)
						{
							Trace.WriteLine("Could not write to common app data shader cache. Error: " + writeError);
							shaderCache = null;
						}
					}
					if (shaderCache == null)
					{
						shaderCache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DorvetecShaderCache");
						Directory.CreateDirectory(shaderCache);
					}
					root.InitializeRTShaderSystem(FolderAccessChecker.NormalizePath(shaderCache));
				}
				// Script folders are registered after the window and the shader system and before
				// InitializeResources; RTShaderLib is added only when the RT shader system was
				// initialized.
				AddScriptLocation(root, "Shaders");
				AddScriptLocation(root, "Materials");
				AddScriptLocation(root, "Fonts");
				AddScriptLocation(root, "Overlays");
				AddScriptLocation(root, "Compositors");
				AddScriptLocation(root, "SkyX", "SkyX");
				AddScriptLocation(root, "ShadowVolume", "OgreInternal");
				if (!root.ActiveRenderSystem.CanDoFixedFunction)
				{
					AddScriptLocation(root, "RTShaderLib", "OgreInternal");
				}
				root.InitializeResources();
				root.SetDefaultMoveableObjectVisibility(1u);
				// Only Disable turns DXT support off; Auto and Enable leave it untouched.
				if (GetTextureCompression() == GraphicOption.Disable)
				{
					root.ActiveRenderSystem.DisableHardwareDXTSupport();
				}
			}
			catch (Exception value)
			{
				// Any failure discards the root and records the message in initErrors, which
				// blocks later attempts; the exception is not rethrown.
				root = null;
				initErrors.Add(value.Message);
				Trace.WriteLine($"Failed core 3D initialization. Message: {value.Message}. Stack trace: {value.StackTrace}");
			}
		}

		/// <summary>
		/// Initializes on first use (a no-op afterwards or after a recorded failure) and returns
		/// the root, which is null if initialization failed.
		/// </summary>
		public IOgreRoot EnsureRoot()
		{
			InitializeCore(platformServices.MainWindowHandleFunc.Invoke());
			return root;
		}

		public IOgreRoot GetRoot()
		{
			return root;
		}

		public IOgreRoot N()
		{
			return EnsureRoot();
		}

		public DeviceMode GetDeviceMode()
		{
			return deviceMode;
		}

		/// <summary>
		/// Translates render-system event names into state. DeviceCreated notifies the mesh creator
		/// only after MarkDeviceRestorePending; that flag is never cleared here, so every later
		/// DeviceCreated notifies as well.
		/// </summary>
		private void OnRenderSystemEvent(string eventName)
		{
			if (eventName == "DeviceInSoftwareMode")
			{
				deviceMode = DeviceMode.Software;
			}
			else if (eventName == "DeviceLost")
			{
				deviceLost = true;
			}
			else if (eventName == "DeviceRestored")
			{
				deviceLost = false;
			}
			else if (eventName == "DeviceCreated" && meshCreator != null && IsDeviceRestorePending())
			{
				meshCreator.NotifyDeviceRestored();
			}
		}

		public bool IsDeviceLost()
		{
			return deviceLost;
		}

		public void UpdateFrame()
		{
			mainWindow?.Update();
		}

		/// <summary>
		/// Creates a render window inside an existing host window, initializing the engine first if
		/// needed. FSAA 4 is requested only on a hardware device with FSAA not disabled. The
		/// counter advances before the attempt, so a failed window still uses up its number.
		/// Returns null when there is no root or creation throws.
		/// </summary>
		public IOgreRenderWindow CreateAuxWindow(nint windowHandle)
		{
			IOgreRoot ogreRoot = EnsureRoot();
			if (ogreRoot != null)
			{
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary["externalWindowHandle"] = windowHandle.ToString();
				if (deviceMode == DeviceMode.Hardware && GetFsaa() != GraphicOption.Disable)
				{
					dictionary["FSAA"] = "4";
				}
				IOgreRenderWindow result;
				try
				{
					uint num = windowCounter + 1;
					windowCounter = num;
					result = ogreRoot.CreateRenderWindow("RenderWindow" + num.ToString(), 0, 0, false, dictionary);
				}
				catch
				{
					result = null;
				}
				return result;
			}
			return null;
		}

		public IOgreRenderWindow CreateRenderWindow(nint windowHandle)
		{
			return CreateAuxWindow(windowHandle);
		}

		/// <summary>
		/// Calls to this method compile only where the symbol Debug is defined; the name is
		/// case-sensitive, so DEBUG does not enable it.
		/// </summary>
		[Conditional("Debug")]
		public void LogResourceNames()
		{
			if (GetMeshCreator() != null)
			{
				foreach (string meshName in GetMeshCreator().Names)
				{
				}
			}
			if (GetTextureManager() != null)
			{
				foreach (string textureName in GetTextureManager().Names)
				{
				}
			}
		}

		/// <summary>
		/// Disposes the main window before the root that created it, then marks the engine disposed
		/// so PostToMainThread stops posting. A second call finds both references null and only
		/// marks disposed again.
		/// </summary>
		public void Dispose()
		{
			if (mainWindow != null)
			{
				((IDisposable)mainWindow).Dispose();
				mainWindow = null;
			}
			if (root != null)
			{
				((IDisposable)root).Dispose();
				root = null;
			}
			MarkDisposed();
		}
	}
	/// <summary>
	/// The engine's repaint scheduler: a scene's repaint (its frame handlers, SceneDisplay.RaiseFrame)
	/// is posted to the engine's thread, once while one is pending for that scene. A view in rapid
	/// repaint schedules the next repaint at each frame; turning rapid repaint on schedules the
	/// first.
	/// </summary>
	internal sealed class RenderSystemRelay
	{
		private readonly RenderEngine engine;

		/// <summary>
		/// Scenes with a repaint posted but not yet run; locking this set also guards rapid.
		/// </summary>
		private readonly HashSet<App.ChartHosting.SceneDisplay> pending = new HashSet<App.ChartHosting.SceneDisplay>();

		/// <summary>
		/// Scenes currently in rapid repaint; membership changes only through ScheduleRepaint and
		/// SetRapidRepaint.
		/// </summary>
		private readonly HashSet<App.ChartHosting.SceneDisplay> rapid = new HashSet<App.ChartHosting.SceneDisplay>();

		public RenderSystemRelay(RenderEngine engine)
		{
			this.engine = engine;
		}

		/// <summary>
		/// Posts a repaint of the scene, unless one is already pending; rapidRepaint tells whether
		/// the scene is in rapid repaint.
		/// </summary>
		public void ScheduleRepaint(App.ChartHosting.SceneDisplay scene, bool rapidRepaint)
		{
			lock (pending)
			{
				if (rapidRepaint)
				{
					rapid.Add(scene);
				}
				else
				{
					rapid.Remove(scene);
				}
				// A scene already pending is not posted again, though its rapid flag is still
				// updated; the post itself happens outside the lock.
				if (!pending.Add(scene))
				{
					return;
				}
			}
			engine.PostToMainThread<App.ChartHosting.SceneDisplay>(Repaint, scene);
		}

		/// <summary>
		/// Turns the scene's rapid repaint on or off; turning it on schedules its first repaint.
		/// </summary>
		public void SetRapidRepaint(App.ChartHosting.SceneDisplay scene, bool enable)
		{
			bool start;
			lock (pending)
			{
				// start is true only when enabling a scene not yet in rapid, so enabling twice
				// schedules one repaint.
				start = enable ? rapid.Add(scene) : false;
				if (!enable)
				{
					rapid.Remove(scene);
				}
			}
			if (start)
			{
				ScheduleRepaint(scene, true);
			}
		}

		/// <summary>
		/// A key pressed in a view, offered to the scheduler before the view: it has no keys of its
		/// own, so the view handles it.
		/// </summary>
		public bool HandleKey(App.ListViews.ColumnFlags key)
		{
			return false;
		}

		private void Repaint(App.ChartHosting.SceneDisplay scene)
		{
			lock (pending)
			{
				// Cleared before RaiseFrame, so a ScheduleRepaint made during the frame, as rapid
				// repaint does, posts a new repaint instead of being dropped.
				pending.Remove(scene);
			}
			scene.RaiseFrame();
		}
	}
}
