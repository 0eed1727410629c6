using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data.Common;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AddInLoader;
using AddInRegistry;
using AgentPopulations;
using AgentStatistics;
using App;
using App.Adapters;
using App.Caching;
using App.ChartHosting;
using App.Collections;
using App.Dashboards;
using App.EditHelpers;
using App.Editors;
using App.Elements2;
using App.Experimentation;
using App.FunctionBases;
using App.Interop;
using App.ListViews;
using App.ResourceLocations;
using App.ResourceLogs;
using App.Resources;
using App.Tables;
using App.Tokens;
using App.Views;
using Commands;
using Csv;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.UserSkins;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Helpers;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraBars.Ribbon.Gallery;
using DevExpress.XtraEditors;
using Engine;
using Npgsql;
using OgreBindingInterfaces;
using Parsing;
using Resources;
using Dorvetec.Subdermal;
using Timeline;
using App.Facility;
using Core2;
using CommandLineArgs = Helpers.CommandLineArgs;
using AppSettingsReader = App.ResourceLocations.AppSettingsReader;
using AnimationTarget = App.ListViews.AnimationTarget;

namespace Dorvetec
{
	public partial class DorvetecDesign : RibbonForm, IMessageFilter
	{
		[STAThread]
		private static int Main()
		{
			StartupContext startupContext = new StartupContext();
			if (CommandLineArgs.HasFlag("-dpiAware"))
			{
				DevExpress.Utils.DPI.DpiAwarenessHelper.Default.SetDpiAware(DevExpress.Utils.DPI.DpiAwarenessKind.PerMonitorV2);
				WindowsFormsSettings.AllowDpiScale = true;
				WindowsFormsSettings.AllowAutoScale = DefaultBoolean.True;
			}

			Application.ThreadException += OnThreadException;
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

			// Starts as null. Only startupContext.Configure, passed to licensing and the form as a
			// callback, can set it, so line 130 uses ?. to skip the call when nothing set it.
			startupContext.SyncTarget = null;

			// This check runs before the logger exists, so the only report is the message box and
			// the exception.
			if (FolderAccessChecker.CanWrite(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)) == false)
			{
				MessageBox.Show(string.Format(ImageResources.CannotWriteToAppDataFolderText, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				throw new ApplicationException("Cannot write to AppData folder.");
			}

			// Order matters here. Legacy folders go first, then the logger is created, and the
			// previous settings file is copied before UpgradeSettings reads it.
			CleanupLegacyFolders();
			logger = new FileLogger(App.ResourceLocations.ServiceHost.GetLogFilePath());
			CopyPreviousSettings();
			UpgradeSettings();

			using (ModelContext kh = new ModelContext())
			{
				// Records the current (UI) thread's managed id in the release options.
				ReleaseOptions.Create(kh).SetMaxCount(Thread.CurrentThread.ManagedThreadId);

				ExportSettings ep = ExportSettings.GetInstance(kh);
				ep.SetInitialized(true);
				ep.DatedItem = new App.FunctionBases.RegistryDateStore();

				// The -default-network-license switch has three cases. When the switch is absent,
				// the stored value is left alone. An empty value removes DefaultLicense, and any
				// other value overwrites it.
				string text = CommandLineArgs.GetValue("-default-network-license");
				if (text != null)
				{
					AppSettingsReader ua = new AppSettingsReader();
					if (text.Length > 0)
						ua.SetValue("DefaultLicense", text);
					else
						ua.RemoveValue("DefaultLicense");
				}

				var configCallback = new Action<ExportSettings>(startupContext.Configure);
				// FontScalePercent is a percentage; for example, 125 gives a factor of 1.25f. It
				// has to be set before the constructor reads FontScaling.GetFont().
				FontScaling.SetScaleFactor((float)Settings.Default.FontScalePercent / 100f);

				// When licensing does not start, Main returns the result from TryStart as the exit
				// code and the window is never created.
				if (LicenseStartup.TryStart(kh, configCallback, out var result, out string text2) == false)
				{
					if (string.IsNullOrWhiteSpace(text2) == false)
						logger?.LogMessage(text2);
					return result;
				}

				NativeLoader.EnsureCrtOnPath();
				Application.EnableVisualStyles();

				if (CommandLineArgs.HasFlag("-do-debug-type-loading-trace"))
					TypeScanner.TraceEnabled = true;
				if (CommandLineArgs.HasFlag("-trace-ribbon-updates"))
					TraceControl.SetTraceEnabled(true);

				DeserializationSettings.RegisterTrustedClass(typeof(Dorvetec.Containers.TableInnerJoinView));

				DorvetecDesign dorvetecDesign = new DorvetecDesign(logger, kh, configCallback);
				startupContext.SyncTarget?.SetSyncInvoker(dorvetecDesign);
				Application.Run(dorvetecDesign);

				return 0;
			}
		}

		private static void OnThreadException(object pp, ThreadExceptionEventArgs pq)
		{
			ReportException(pq.Exception);
		}

		private static void OnUnhandledException(object pp, UnhandledExceptionEventArgs pq)
		{
			ReportException(pq.ExceptionObject as Exception);
		}

		private static void ReportException(Exception pp)
		{
			if (currentController != null)
			{
				if (uiContext != null)
				{
					try
					{
						// The exception is posted to the UI synchronization context so the
						// controller logs it on the UI thread. Any failure while posting is
						// dropped so the handler itself never throws.
						uiContext.Post(DelegateCache.uiCallback ??= DelegateCache.Instance.LogException, pp);
					}
					catch
					{
					}
				}
				else
				{
					// Without a captured UI context the controller is called directly on whatever
					// thread raised the exception.
					currentController.ReportException(pp);
				}
			}
			else
			{
				// Before the constructor sets currentController, exceptions only go to Trace.
				Trace.WriteLine("Early exception: " + ProjectController.FormatExceptionDetails(pp));
			}
		}

		private void ShowSplash()
		{
			if (ShouldShowSplash())
			{
				DevExpress.XtraSplashScreen.SplashScreenManager.ShowForm(this, typeof(DorvetecSplashScreen), true, true, false);
			}
		}

		private void SetSplashInfo(string pp)
		{
			if (ShouldShowSplash())
			{
				DevExpress.XtraSplashScreen.SplashScreenManager.Default.SendCommand(DorvetecSplashScreen.DorvetecSplashScreenCommand.SetInfo, pp);
			}
		}

		private void CloseSplash()
		{
			if (ShouldShowSplash())
			{
				DevExpress.XtraSplashScreen.SplashScreenManager.CloseForm(false);
			}
		}

		private bool ShouldShowSplash()
		{
			// The splash appears only when the setting allows it, -no-splash is absent and the run
			// is not -run-and-exit. Show, update and close all check the same rule, so they stay
			// consistent.
			return Settings.Default.ShowSplash && CommandLineArgs.HasFlag("-no-splash") == false && runAndExit == false;
		}

		/// <summary>
		/// Deletes the old Dorvetec and Dorvetec LLC folders under LocalApplicationData
		/// on startup. Safe to call every launch — it's a no-op
		/// once the folders are gone. Errors are swallowed (if a file inside is
		/// locked, the delete will be partial and is tried again next launch).
		/// </summary>
		public static void CleanupLegacyFolders()
		{
			try
			{
				string pp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				string[] ppi = new string[2]
				{
					Path.Combine(pp, "Dorvetec"),
					Path.Combine(pp, "Dorvetec LLC")
				};
				foreach (string ps in ppi)
				{
					if (!Directory.Exists(ps)) continue;
					try { Directory.Delete(ps, true); }
					catch { /* partial delete; will retry next launch */ }
				}
			}
			catch { }
		}

		private static void UpgradeSettings()
		{
			try
			{
				if (Settings.Default.NeedToUpgradeSettings)
				{
					Settings.Default.Upgrade();
					Settings.Default.NeedToUpgradeSettings = false;
				}
			}
			catch (ConfigurationException pq)
			{
				// A corrupt user.config shows up as a ConfigurationException wrapping another one
				// that names the file. The file is deleted, and the process restarts only when the
				// delete really removed it; otherwise startup carries on.
				if (pq.InnerException is ConfigurationException pp && string.IsNullOrWhiteSpace(pp.Filename) == false)
				{
					File.Delete(pp.Filename);
					if (File.Exists(pp.Filename) == false)
					{
						Application.Restart();
						// Exit right after Restart so this instance does not go on with settings
						// that could not be loaded.
						Environment.Exit(0);
					}
				}
			}
		}

		private static void CopyPreviousSettings()
		{
			try
			{
				// Nothing is copied when this build already has its own user.config.
				string pp = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
				if (File.Exists(pp))
					return;

				string pq = Path.GetDirectoryName(pp);
				string pr = Path.GetDirectoryName(pq);

				// Nothing is copied when the parent of this build's settings folder already exists
				// either; copying only happens when no settings tree exists yet at that level.
				if (Directory.Exists(pr))
					return;

				DirectoryInfo ps = Directory.GetParent(pr);
				if (ps.Exists == false)
					return;

				// Picks the user.config with the latest write time anywhere under the grandparent
				// folder, so settings saved by the most recently used build are carried over.
				FileSystemInfo pt = ps.EnumerateFileSystemInfos("user.config", SearchOption.AllDirectories).OrderBy(DelegateCache.getLastWriteTime ??= DelegateCache.Instance.GetLastWriteTime).LastOrDefault();
				if (pt != null)
				{
					// Set before the copy. If CreateDirectory or Copy throws, the flag stays true
					// and the error is only traced.
					settingsCopied = true;
					Directory.CreateDirectory(pq);
					File.Copy(pt.FullName, pp);
				}
			}
			catch (Exception pu)
			{
				Trace.TraceError($"Exception copying previous settings file. Message: {pu.Message}. Stack trace:{Environment.NewLine}{pu.StackTrace}");
			}
		}

		private DorvetecDesign(FileLogger pp, ModelContext pq, Action<ExportSettings> pr)
		{
			cancellationTokenSource = new CancellationTokenSource();
			pendingTasks = [];
			pendingStates = new Stack<object>();
			ribbonPagesByControl = [];
			nativeHandle = IntPtr.Zero;

			PluginSetupContext pluginContext = new PluginSetupContext();

			string text = GetDocumentsFolderPath();
			if (text != null)
			{
				string textToShow = string.Format(ImageResources.CannotWriteToMyDocumentsFolderText, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
				pp.LogMessage(textToShow);
				pp.LogErrorMessage(text);
				MessageBox.Show(textToShow, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}

			if (RunSanityCheck(out string odbcDriverNames, out string text3) == false)
			{
				string msg = string.Format(ImageResources.CannotWriteToOrDeleteFromTempFolderText, text3, odbcDriverNames);
				pp.LogMessage(msg);
				MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

			runAndExit = CommandLineArgs.HasFlag("-run-and-exit");
			WindowsFormsSettings.AllowRoundedWindowCorners = DefaultBoolean.True;

			// 96 DPI is the 100% baseline; for example, a DpiY of 144 gives a scale of 1.5.
			SceneOverlayManager.OverlayScale.SetScale(DPISettings.DpiY / 96.0);
			DpiHelper.SetScale(DPISettings.DpiY / 96.0);

			// Captured here, on the UI thread that runs the form, and stored in the model context.
			// ReportException uses it later.
			uiContext = SynchronizationContext.Current;
			pq.SetValue(ModelContext.ModelKeys.SynchronizationContextKey, uiContext);

			MapProviders.LoadProviders(Settings.Default.ArcGISWorldStreetMapUrl, Settings.Default.ArcGISWorldImageryUrl);

			// -language rules: when it is absent the UI culture becomes invariant. "SYSTEM" keeps
			// the current thread culture, and any other value must be a culture name that
			// CultureInfo accepts.
			string text4 = CommandLineArgs.GetValue("-language");
			if (string.IsNullOrWhiteSpace(text4) == false)
			{
				if (NameComparer.AreEqual(text4, "SYSTEM") == false)
				{
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(text4);
				}
			}
			else
			{
				Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			}

			if (Settings.Default.AllowAddinsToCreatePropertiesWithInvalidNames)
			{
				pq.SetFlag(ModelContext.Options.AllowInvalidPropertyNames, true);
			}

			// Skin precedence: SkinName_v11 wins when set. Otherwise SkinName_v5 is used, except
			// that Office2010Blue is mapped to Office2016Colorful. When neither is set,
			// Office2016Colorful is the default.
			string text5 = Office2016ColorfulSkinName;
			string skinName_v = Settings.Default.SkinName_v5;
			string skinName_v2 = Settings.Default.SkinName_v11;
			if (string.IsNullOrWhiteSpace(skinName_v2) == false)
			{
				text5 = skinName_v2;
			}
			else if (string.IsNullOrWhiteSpace(skinName_v) == false)
			{
				if (skinName_v == Office2010BlueSkinName)
				{
					text5 = Office2016ColorfulSkinName;
				}
				else
				{
					text5 = skinName_v;
				}
			}

			string svgPaletteName = Settings.Default.SvgPaletteName;
			BonusSkins.Register();
			// The application-button image is set on the skin that is active at that moment, so
			// Office2007Blue must be selected first. Switching to Office2016Colorful straight
			// after keeps that patched image inside Office2007Blue only.
			UserLookAndFeel.Default.SkinName = Office2007BlueSkinName;

			RibbonSkins.GetSkin(UserLookAndFeel.Default.ActiveLookAndFeel)[RibbonSkins.SkinApplicationButton2010].Image.SetImage(ImageResources.ApplicationButton2010Image, Color.Transparent);
			UserLookAndFeel.Default.SkinName = Office2016ColorfulSkinName;

			// This patches the Office2016Colorful ContextTabCategory image and the Bars Category
			// colours while that skin is active. That is why it has to run after line 362 and
			// before the user's chosen skin is applied below.
			SkinElement contextTabCategorySkinElement = SkinManager.GetSkinElement(SkinProductId.Ribbon, UserLookAndFeel.Default, "ContextTabCategory");
			Bitmap bitmap = new Bitmap(contextTabCategorySkinElement.GetActualImage());

			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				// Paints a grey 26x4 pixel strip starting at (2,0) on a copy of the skin image.
				// The copy replaces the original at line 372.
				graphics.FillRectangle(new SolidBrush(Color.FromArgb(128, 128, 128)), 2, 0, 26, 4);
			}

			contextTabCategorySkinElement.SetActualImage(bitmap, true);
			var newBackColor = Color.FromArgb(211, 211, 211);
			SkinElement categorySkinElement = SkinManager.GetSkinElement(SkinProductId.Bars, UserLookAndFeel.Default, "Category");
			categorySkinElement.Border.SetBorderColor(newBackColor);
			categorySkinElement.Color.BackColor = newBackColor;

			// With no SVG palette only the skin name is applied. Otherwise skin and palette are
			// set together.
			if (string.IsNullOrWhiteSpace(svgPaletteName))
			{
				UserLookAndFeel.Default.SkinName = text5;
			}
			else
			{
				UserLookAndFeel.Default.SetSkinStyle(text5, svgPaletteName);
			}

			ShowSplash();
			pp.SetSyncContext(SynchronizationContext.Current);
			SetSplashInfo(ImageResources.SplashInitializingLicensing());

			ExportSettings instance = ExportSettings.GetInstance(pq);
			pr(instance);

			SuspendLayout();

			SetSplashInfo(ImageResources.SplashCreatingMainWindow());
			InitializeComponent();

			components ??= new Container();

			// The binding writes edits back to Settings on every change. The explicit assignment
			// sets the initial state.
			loadRecentProjectCheck.DataBindings.Add(new Binding("EditValue", Settings.Default, "LoadRecentProject", true, DataSourceUpdateMode.OnPropertyChanged));
			loadRecentProjectCheck.EditValue = Settings.Default.LoadRecentProject;

			Ribbon.OptionsAnimation.PageCategoryShowAnimation = DefaultBoolean.False;

			// The same skin and palette are applied again to the form's own look-and-feel
			// component, which InitializeComponent has just created.
			if (string.IsNullOrWhiteSpace(svgPaletteName))
			{
				defaultLookAndFeel.LookAndFeel.SkinName = text5;
			}
			else
			{
				defaultLookAndFeel.LookAndFeel.SetSkinStyle(text5, svgPaletteName);
			}

			DevExpress.XtraEditors.WindowsFormsSettings.DefaultFont = FontScaling.GetFont();
			DevExpress.XtraEditors.WindowsFormsSettings.DefaultMenuFont = FontScaling.GetFont();

			defaultLookAndFeel.LookAndFeel.StyleChanged += RefreshAppearance;
			RefreshAppearance(this, EventArgs.Empty);

			// Every ribbon page category except the default one starts hidden.
			foreach (RibbonPageCategory rpc in ribbonControl.PageCategories)
			{
				if (rpc != defaultPageCategory)
				{
					rpc.Visible = false;
				}
			}

			ribbonControl.Manager.ShowScreenTipsInMenus = true;

			ApplyDefaultSkinGallery();

			standardLibraryPanel.CustomHeaderButtons[0].Properties.Style = DevExpress.XtraBars.Docking2010.ButtonStyle.PushButton;
			dockManager.AddClientControl(propertyGridControl);

			DorvetecDesign mW = this;
			ProcessListEditor.OwnerControl = mW;

			commandExtender.SetCommand(propertyGridControl, DorvetecCommand.EnablePropertyGrid);

			var paa = new ViewManager(SetStatusText, SetOutputText, SetErrorText, SetLibraryText, SetProgressText, SetPropertiesText, TrackControlShown, TrackControlHidden, traceView, chartView, messagePanel, propertyGrid, toolboxPanel, propertyPanel, objectTree, documentView, statusProgress, notificationBar, SetNavigatorText, instance);
			statusPanel.ClosingPanel += OnPanelClosing;
			ribbonControl.Manager.ItemPress += CommitActiveEditor;
			ribbonControl.Manager.ShortcutItemClick += HandleShortcutItemClick;

			pluginContext.PluginSetup = new OgrePluginSetup();
			string str = CommandLineArgs.GetValue("-ogre-plugin");
			if (string.IsNullOrWhiteSpace(str) == false)
			{
				pluginContext.PluginSetup.PluginName = str;
			}

			var pat = new RenderWindowHost(this, pluginContext.PluginSetup);

			var pau = new InputControllerFactory();
			messageHub = new RenderEngine(pat, pau);
			messageHub.SubscribeStatus(ShowLogMessage);

			if (CommandLineArgs.HasFlag("-force-software-mode"))
			{
				messageHub.RequestSoftwareMode();
			}
			else
			{
				var pav = new SettingsAdapter();
				if (pav.GraphicsType == GraphicsType.SoftwareDirectX)
					messageHub.RequestSoftwareMode();
			}

			if (Settings.Default.GraphicsRenderingDevice != null)
				messageHub.SetRenderingDevice(Settings.Default.GraphicsRenderingDevice);

			// When a setting does not parse as a GraphicOption, the matching setter is not called
			// at all, and the engine keeps its own default.
			GraphicOption option = GraphicOption.Auto;
			if (Enum.TryParse(Settings.Default.HardwareDXTSupport, out option))
				messageHub.SetTextureCompression(option);

			GraphicOption option2 = GraphicOption.Auto;
			if (Enum.TryParse(Settings.Default.HardwareInstancing, out option2))
				messageHub.SetVSync(option2);

			GraphicOption option3 = GraphicOption.Auto;
			if (Enum.TryParse(Settings.Default.AntiAliasing, out option3))
				messageHub.SetFsaa(option3);

			GraphicOption option4 = GraphicOption.Auto;
			if (Enum.TryParse(Settings.Default.HardwareSkeletalAnimation, out option4))
				messageHub.SetHardwareSkinning(option4);

			if (CommandLineArgs.HasFlag("-avoid-loh"))
				MemorySettings.AvoidLargeObjectHeap = true;

			if (CommandLineArgs.HasFlag("-use-min-3ddevice-memory"))
				messageHub.MarkDeviceRestorePending();

			if (CommandLineArgs.HasFlag("-dont-use-mmf-for-geometry"))
				GeometrySettings.UseMemoryMappedFiles = false;

			if (CommandLineArgs.HasFlag("-use-default-scene-manager"))
				SceneDisplay.SetLegacyRenderer(true);

			if (CommandLineArgs.HasFlag("-use-linear-table-relation-search"))
				Table2.UseGlobalScan = true;

			string stringValue = CommandLineArgs.GetValue("-shader-cache-path");
			if (string.IsNullOrWhiteSpace(stringValue) == false)
				messageHub.ShaderCachePath = stringValue;

			// The numeric switches are parsed with the invariant culture, so "1.5" parses the same
			// on every locale. Values of zero or below, and values that do not parse, are ignored.
			string stringValue2 = CommandLineArgs.GetValue("-max-expression-stack-size");
			if (string.IsNullOrWhiteSpace(stringValue2) == false)
			{
				int result = 0;
				if (int.TryParse(stringValue2, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
				{
					if (result > 0)
						SimulationRun.BaseExpressionStack = result;
				}
			}

			string stringValue3 = CommandLineArgs.GetValue("-max-world-size");
			if (string.IsNullOrWhiteSpace(stringValue3) == false)
			{
				int result = 0;
				if (int.TryParse(stringValue3, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
				{
					if (result > 0)
						messageHub.SetRenderBudget(result);
				}
			}

			string stringValue4 = CommandLineArgs.GetValue("-camera-far-clip-distance");
			if (string.IsNullOrWhiteSpace(stringValue4) == false)
			{
				double result = 0.0;
				if (double.TryParse(stringValue4, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
				{
					if (result > 0.0)
						CameraViewport.MaxCameraDistance = result;
				}
			}

			workspacePanel.Dock = DockStyle.Left;
			workspacePanel.Dock = DockStyle.Right;

			SetSplashInfo(ImageResources.SplashStartingApplicationLogic());
			var qh = new ControlHostFactory(viewportPanel, ribbonControl, instance);

			var pay = new IIdleTarget(qh, messageHub, renderTimer);
			pay.SetActivationHandler(ActivateRibbonPageForView);

			View3DControl.HostForm = this;

			hostServices = new App.ResourceLocations.ServiceHost(this, messageHub, pay, paa, documentManager, tabbedView, pp);
			sessionManager = new ProjectController(hostServices, pq);
			// From this point ReportException sends unhandled exceptions to this controller
			// instead of Trace.
			currentController = sessionManager;

			pay.Attach(sessionManager);
			pay.Attach(hostServices);
			paa.RegisterIdleHandler(sessionManager);
			hostServices.Attach(sessionManager);

			ReportDesignLauncher.ApplyOptions(sessionManager);

			var pab = new ChartHostFactory(messageHub);
			sessionManager.SetThumbnailSource(pab);

			pq.SetValue(ModelContext.ModelKeys.ThumbnailSourceKey, pab);
			sessionManager.SetSyncContext(SynchronizationContext.Current);
			sessionManager.AddViewRefreshed(OnActiveViewChanged);
			sessionManager.ProjectReading += LoadLibrariesOfSettings;
			InitializeCommandHandlers();

			InitializePanels();
			propertyGridControl.Dock = DockStyle.Fill;
			propertyGridControl.Visible = true;
			sessionManager.SetPropertyGrid(propertyGridControl);

			viewStateHost.ViewState = sessionManager.GetViewState();

			popupContainer.BeforePopup += EnsureHomeControl;
			SetSplashInfo(ImageResources.SplashBuildingGalleries());

			var pac = sessionManager.ThumbnailSource();
			primaryHost = new RibbonGalleryBinder(ribbonControl, resourceSymbolGallery.Gallery, new CompositeListView(new List<IObjectListView> { sessionManager.ResourceLookProvider(), sessionManager.SymbolResourceLook() }), pac, true, [new("Domains", resourceDomainFilter), new("Types", resourceTypeFilter), new("Actions", resourceActionFilter)]);
			secondaryHost = new RibbonGalleryBinder(ribbonControl, locationSymbolGallery.Gallery, new CompositeListView(new List<IObjectListView> { sessionManager.StaticLookProvider(), sessionManager.SymbolLocationLook() }), pac, true, [new("Domains", locationDomainFilter), new("Types", locationTypeFilter), new("Actions", locationActionFilter)]);
			tertiaryHost = new RibbonGalleryBinder(ribbonControl, linkSymbolGallery.Gallery, new CompositeListView(new List<IObjectListView> { sessionManager.ProjectPathDecoratorsView(), sessionManager.PathDecoratorLibraryView() }), pac, true, null);

			// One synchronized list feeds both label galleries, so they show the same items.
			var pad = new SynchronizedListView(new CompositeListView(new List<IObjectListView> { sessionManager.ProjectMaterialsView(), sessionManager.MaterialLibraryView() }));
			labelGalleryBinder = new RibbonGalleryBinder(ribbonControl, labelGallery.Gallery, pad, pac, true, null);
			contextLabelGalleryBinder = new RibbonGalleryBinder(ribbonControl, contextLabelGallery.Gallery, pad, pac, true, null);

			var pae = new SynchronizedListView(new CompositeListView(new List<IObjectListView> { sessionManager.SkyBoxLibraryView(), sessionManager.ProjectSkyBoxesView(), sessionManager.FooterListView(), sessionManager.SideListView() }));
			objectGalleryBinder = new RibbonGalleryBinder(ribbonControl, objectSymbolGallery.Gallery, pae, pac, false, null);
			barGalleryBinder = new RibbonGalleryBinder(ribbonControl, barChartGallery.Gallery, sessionManager.BarLookProvider(), pac, false, null);
			circleGaugeGalleryBinder = new RibbonGalleryBinder(ribbonControl, circleGaugeGallery.Gallery, sessionManager.CircleGaugeLookProvider(), pac, false, null);
			linearGaugeGalleryBinder = new RibbonGalleryBinder(ribbonControl, linearGaugeGallery.Gallery, sessionManager.LinearGaugeLookProvider(), pac, false, null);
			pieGalleryBinder = new RibbonGalleryBinder(ribbonControl, pieChartGallery.Gallery, sessionManager.PieLookProvider(), pac, false, null);
			plotGalleryBinder = new RibbonGalleryBinder(ribbonControl, plotChartGallery.Gallery, sessionManager.PlotLookProvider(), pac, false, null);

			sessionManager.RegisterImporter(new SketchUpImporterFactory(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new VectorImporterFactory());
			sessionManager.RegisterImporter(new RasterImporterFactory());
			sessionManager.RegisterImporter(new ImageFileImporterFactory());
			sessionManager.RegisterImporter(new MeshImporterFactory(pluginContext.CreatePlugin));
			sessionManager.RegisterImporter(new ThreeDsFileType(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new Ac3dFileType(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new ColladaFileType(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new LightWaveFileType(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new Milkshape3dFileType(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new WavefrontImporter(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new PlyFileType(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new StlFileType(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new FbxFileType(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new BlenderFileType(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new StepFileType(sessionManager.GetServices()));
			sessionManager.RegisterImporter(new GltfFileType(sessionManager.GetServices()));
			sessionManager.RegisterGeometrySource(new WarehouseGeometryProvider(sessionManager.GetServices()));

			if (CommandLineArgs.HasFlag("-use-old-color-pickers"))
			{
				ColorGalleryBinder.Bind(materialColorGallery.Gallery, sessionManager, DorvetecCommand.SelectMaterialColor, false);
				ColorGalleryBinder.Bind(labelBackColorGallery.Gallery, sessionManager, DorvetecCommand.ApplyLabelBackColor, true);
				ColorGalleryBinder.Bind(viewBackgroundColorGallery.Gallery, sessionManager, DorvetecCommand.ApplyViewBackgroundColor, false);
				ColorGalleryBinder.Bind(stepColorGallery.Gallery, sessionManager, DorvetecCommand.SetStepColor, false);
			}
			else
			{
				ColorPickerBinder.Bind(stopButton, ribbonControl, sessionManager, DorvetecCommand.SelectMaterialColor, false);
				ColorPickerBinder.Bind(exportButton, ribbonControl, sessionManager, DorvetecCommand.ApplyLabelBackColor, true);
				ColorPickerBinder.Bind(printButton, ribbonControl, sessionManager, DorvetecCommand.ApplyViewBackgroundColor, false);
				ColorPickerBinder.Bind(viewButton, ribbonControl, sessionManager, DorvetecCommand.SetStepColor, false);
			}

			SetSplashInfo(ImageResources.SplashLoadingUserExtensions());

			string pax = Path.Combine(Application.StartupPath, "UserExtensions");
			string pay2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DorvetecUserExtensions");
			string[] paz = [pax, pay2];

			// Both provider names resolve to the Microsoft.Data.SqlClient factory, so connections
			// configured with either name work. These registrations come before add-ins load,
			// because add-ins may look the providers up.
			DbProviderFactories.RegisterFactory("System.Data.SqlClient", Microsoft.Data.SqlClient.SqlClientFactory.Instance);
			DbProviderFactories.RegisterFactory("Microsoft.Data.SqlClient", Microsoft.Data.SqlClient.SqlClientFactory.Instance);
			DbProviderFactories.RegisterFactory("System.Data.Odbc", System.Data.Odbc.OdbcFactory.Instance);
			DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);

			// Add-ins are searched in the install folder's UserExtensions first, then in
			// DorvetecUserExtensions under My Documents.
			AddInRegistrar.RegisterAddIns(paz, hostServices.Log, sessionManager.GetServices(), new ExperimentationAddInDefinition(sessionManager.GetServices()));
			StepSetPanel.SetStepSets(StepDefinition.LoadSteps(sessionManager.GetServices()));
			ReplicationRunnerRegistry.SetAddresses(hostServices.AppSettingsStorage.ReplicationRunnerAddresses);

			var pba = new AddInCollection(paz, hostServices.Log, sessionManager.GetServices());
			DesignContextAccessor.SetModelViewState(pq, pba);

			FinishInitialization();
			SetSplashInfo(ImageResources.SplashDisplayingMainWindow());

			AssemblyResolver.Register();
			DisableNeuralTrainingIfUnavailable();

			traceView.dorvetecCommandExtender.CommandManager = sessionManager.GetCommandDispatcher();
			DialogHost.SetOwner(hostServices);

			sessionManager.GetEngine().AddAuthenticationHandler(OnLicenseNotification);
			if (sessionManager.GetEngine().ShowNotificationButton())
				notificationButton.Visibility = BarItemVisibility.Always;

			// The state page moves out of the contextual category into the main ribbon when the
			// engine asks for it.
			if (sessionManager.GetEngine().ShowStatePageInRibbon())
			{
				contextCategory.Pages.Remove(statePage);
				ribbonControl.Pages.Add(statePage);
			}

			ChangeKind.UiInvoker = RunOnUiThread;
			AllowDrop = true;
			// The form filters application messages from here on. This is registered last, once
			// the form is fully built.
			Application.AddMessageFilter(this);
			ResumeLayout();
		}

		private readonly CancellationTokenSource cancellationTokenSource;

		/// <summary>
		/// Loads into a project made new, or into one opened before its file is read (the file names
		/// no standard or flow library, and its objects of their classes are read by their names), the
		/// libraries the settings ask for: the standard, flow and extras libraries in the install
		/// folder's Libraries folder (where the library loader looks), each one that is there.
		/// </summary>
		private void LoadLibrariesOfSettings(global::App.Drawing.FreeSpaceSteeringModel project)
		{
			LoadLibraryOfSettings(project, Settings.Default.LoadStandardLibrary, StandardLibraryName, StandardLibraryFileName);
			LoadLibraryOfSettings(project, Settings.Default.LoadFlowLibrary, FlowLibraryName, FlowLibraryFileName);
			LoadLibraryOfSettings(project, Settings.Default.LoadExtrasLibrary, ExtrasLibraryName, ExtrasLibraryFileName);
		}

		private static void LoadLibraryOfSettings(global::App.Drawing.FreeSpaceSteeringModel project, bool load, string name, string fileName)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Libraries", fileName);
			if (load && File.Exists(path))
				// The library loaded (none when refused as one already there) goes by its name here.
				(project.GetExternalLibraries().LoadFromFile(path, null) as global::App.FunctionBases.LoadableLibrary)?.SetName(name);
		}

		/// <summary>
		/// Holds the Ogre plug-in set-up the constructor makes, so the mesh importer can ask it for
		/// the plug-in later.
		/// </summary>
		private sealed class PluginSetupContext
		{
			public OgrePluginSetup PluginSetup;

			internal IOgrePlugin CreatePlugin()
			{
				return PluginSetup.Plugin;
			}
		}

		private sealed class DelegateCache
		{
			public static readonly DelegateCache Instance = new DelegateCache();

			public static SendOrPostCallback uiCallback;

			public static Func<FileSystemInfo, DateTime> getLastWriteTime;

			internal void LogException(object state)
			{
				currentController.ReportException(state as Exception);
			}

			internal DateTime GetLastWriteTime(FileSystemInfo info)
			{
				return info.LastWriteTime;
			}
		}

		private readonly List<Task> pendingTasks;

		private readonly Stack<object> pendingStates;

		private Dictionary<Control, RibbonPage> ribbonPagesByControl;

		private nint nativeHandle;

		private static void DisableNeuralTrainingIfUnavailable()
		{
			// Neural training needs a 64-bit process and the trainer executable beside the
			// assembly; without either, it is switched off.
			if (Environment.Is64BitProcess == false)
			{
				NeuralTrainerConstants.EnableTraining = false;
				return;
			}

			string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			if (directoryName == null || File.Exists(Path.Combine(directoryName, "NeuralNetworkTrainer", "DorvetecNeuralNetworkTrainer.exe")) == false)
			{
				NeuralTrainerConstants.EnableTraining = false;
			}
		}

		private void ApplyDefaultSkinGallery()
		{
			var val = skinGalleryButton.DropDownControl as SkinPopupControlContainer;
			GalleryControlGallery galleryControlGallery = val.Controls.OfType<GalleryControl>().FirstOrDefault().Gallery;
			if (galleryControlGallery == null)
			{
				return;
			}

			// In the skin gallery the Standard group is relabelled, and the Dark, FunctionalDark,
			// HighContrast, FunctionalLight and Unknown groups are hidden. Groups with no
			// SkinCategory tag are left as they are.
			for (int i = 0; i < galleryControlGallery.Groups.Count; i++)
			{
				GalleryItemGroup galleryItemGroup = galleryControlGallery.Groups[i];
				object tag = galleryItemGroup?.Tag;
				switch (tag)
				{
					case SkinCategory category:
						{
							SkinCategory skinCategory = category;
							if (skinCategory != SkinCategory.Standard)
							{
								switch (skinCategory)
								{
									case SkinCategory.Dark:
									case SkinCategory.FunctionalDark:
									case SkinCategory.HighContrast:
									case SkinCategory.FunctionalLight:
									case SkinCategory.Unknown:
										galleryItemGroup.Visible = false;
										break;
								}
							}
							else
							{
								galleryItemGroup.Caption = "DevExpress";
							}

							break;
						}
				}
			}

			// The Office2016Colorful item is moved into a new group placed first. When the gallery
			// has no such item, no group is added.
			var item = galleryControlGallery.GetItemByCaption(Office2016ColorfulSkinName);

			if (item != null)
			{
				var dorvetecSkinGroup = new GalleryItemGroup()
				{
					Caption = "Dorvetec Default"
				};
				galleryControlGallery.Groups.Insert(0, dorvetecSkinGroup);

				dorvetecSkinGroup.Items.Add(item);
			}
		}
	}

	/// <summary>
	/// Fills a colour gallery with the standard colours; picking one gives the command that colour
	/// as its value and runs it.
	/// </summary>
	internal static class ColorGalleryBinder
	{
		private static readonly Color[] StandardColors =
		{
			Color.White, Color.Black, Color.Gray, Color.Silver, Color.Red, Color.Maroon, Color.Orange, Color.Brown,
			Color.Yellow, Color.Olive, Color.Lime, Color.Green, Color.Cyan, Color.Teal, Color.Blue, Color.Navy,
			Color.Magenta, Color.Purple,
		};

		/// <summary>
		/// With allowTransparent the gallery also offers Transparent, for commands that keep a
		/// colour's alpha.
		/// </summary>
		public static void Bind(BaseGallery gallery, ProjectController controller, DorvetecCommand command, bool allowTransparent)
		{
			var group = new GalleryItemGroup();
			foreach (Color color in allowTransparent ? StandardColors.Concat(new[] { Color.Transparent }) : StandardColors)
			{
				group.Items.Add(new GalleryItem { Caption = color.Name, Value = color, Image = ColorPickerBinder.CreateSwatch(color) });
			}
			gallery.Groups.Add(group);
			gallery.ItemClick += (sender, e) => controller.SetCommandValue(command, (Color)e.Item.Value);
		}
	}

	/// <summary>
	/// Turns a ribbon button into a colour picker: its drop-down offers a colour dialog, and for
	/// commands that keep alpha no colour at all; the colour picked becomes the command's value and
	/// the command runs.
	/// </summary>
	internal static class ColorPickerBinder
	{
		public static void Bind(BarButtonItem button, RibbonControl ribbon, ProjectController controller, DorvetecCommand command, bool allowTransparent)
		{
			var menu = new PopupMenu(ribbon.Manager);
			var moreColors = new BarButtonItem(ribbon.Manager, "More Colors...");
			moreColors.ItemClick += (sender, e) =>
			{
				using (var dialog = new ColorDialog { FullOpen = true })
				{
					if (dialog.ShowDialog() == DialogResult.OK)
						controller.SetCommandValue(command, dialog.Color);
				}
			};
			menu.ItemLinks.Add(moreColors);
			if (allowTransparent)
			{
				var noColor = new BarButtonItem(ribbon.Manager, "No Color");
				noColor.ItemClick += (sender, e) => controller.SetCommandValue(command, Color.Transparent);
				menu.ItemLinks.Add(noColor);
			}
			button.ButtonStyle = BarButtonStyle.DropDown;
			button.DropDownControl = menu;
			button.DropDownEnabled = true;
		}

		/// <summary>
		/// A 16 by 16 square of the colour with a grey border.
		/// </summary>
		internal static Image CreateSwatch(Color color)
		{
			var swatch = new Bitmap(16, 16);
			using (Graphics graphics = Graphics.FromImage(swatch))
			using (var brush = new SolidBrush(color))
			{
				graphics.FillRectangle(brush, 0, 0, 15, 15);
				graphics.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
			}
			return swatch;
		}
	}
}
namespace App.ResourceLocations
{
	/// <summary>
	/// The main window's views as the idle loop drives them: on each idle pass and each tick of
	/// the render timer the 3D views are drawn, unless the device is lost.
	/// </summary>
	internal partial class IIdleTarget
	{
		private readonly ControlHostFactory hostFactory;
		private readonly App.RenderEngine engine;
		private readonly System.Windows.Forms.Timer renderTimer;
		private readonly App.Resources.IdleBinder idleBinder;
		private Action<object> activationHandler;
		private ServiceHost host;

		public IIdleTarget(ControlHostFactory hostFactory, App.RenderEngine engine, System.Windows.Forms.Timer renderTimer)
		{
			this.hostFactory = hostFactory;
			this.engine = engine;
			this.renderTimer = renderTimer;
			this.renderTimer.Tick += DrawFrame;
			idleBinder = new App.Resources.IdleBinder(this);
			viewHost = hostFactory.CreatePrimary();
		}

		/// <summary>
		/// The handler told of each view that is shown, so the window can select its page.
		/// </summary>
		public void SetActivationHandler(Action<object> handler)
		{
			activationHandler = handler;
		}

		/// <summary>
		/// The controller's view refreshes count as idle passes.
		/// </summary>
		public void Attach(global::Commands.ProjectController controller)
		{
			idleBinder.Attach(controller);
			this.controller = controller;
		}

		public void Attach(ServiceHost serviceHost)
		{
			host = serviceHost;
		}

		/// <summary>
		/// One idle pass or timer tick: draws the frame.
		/// </summary>
		public void DrawFrame(object sender, EventArgs e)
		{
			if (engine.IsDeviceLost() == false)
				engine.UpdateFrame();
		}

		/// <summary>
		/// A view whose control is made later; those waiting on it are told once it is there.
		/// </summary>
		public class DeferredView
		{
			private object view;
			private EventHandler viewReady;

			public object GetView() => view;

			public void AddViewReady(EventHandler handler)
			{
				viewReady += handler;
			}

			public void SetView(object value)
			{
				view = value;
				EventHandler handlers = viewReady;
				viewReady = null;
				handlers?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
namespace App.Elements2
{
	/// <summary>
	/// Imports CAD drawings (DXF and DWG) after asking for the import options.
	/// </summary>
	internal class VectorImporterFactory : IImporterInfo
	{
		/// <summary>
		/// Extensions are listed without the leading dot.
		/// </summary>
		public string[] FileExtensions => new string[] { "dxf", "dwg" };

		public string FileDescription => "CAD Drawing";

		/// <summary>
		/// Null when the options are cancelled.
		/// </summary>
		public IGraphicsImporter CreateImporterFor(string fileName, IImportOptionsPrompt prompt)
		{
			var options = new App.Interop.ImportOptions();
			if (prompt.PromptForOptions(options) == false)
				return null;
			if (string.Equals(Path.GetExtension(fileName), ".dwg", StringComparison.OrdinalIgnoreCase))
				return new DwgImporter(fileName, options);
			return new DxfImporter(fileName, options);
		}
	}
}
namespace App.Elements2
{
	/// <summary>
	/// Imports the raster image files the image file importer does not list (TIFF and DDS
	/// textures) as an image plane, with the same importer.
	/// </summary>
	internal class RasterImporterFactory : IImporterInfo
	{
		/// <summary>
		/// Extensions are listed without the leading dot.
		/// </summary>
		public string[] FileExtensions => new string[] { "tif", "tiff", "dds" };

		public string FileDescription => "Raster Image";

		public IGraphicsImporter CreateImporterFor(string fileName, IImportOptionsPrompt prompt)
		{
			return new App.EditHelpers.ImageGeometryImporter(fileName);
		}
	}
}
namespace App
{
	/// <summary>
	/// What the render engine asks of the program: the main window's handle, the renderer's root
	/// from the Ogre plug-in, timers, the application's configuration settings, and the makers of
	/// the chart, gauge and plot sources and of their looks.
	/// </summary>
	internal class RenderWindowHost : IPlatformServices
	{
		private readonly Form window;
		private readonly Dorvetec.OgrePluginSetup pluginSetup;

		public RenderWindowHost(Form window, Dorvetec.OgrePluginSetup pluginSetup)
		{
			this.window = window;
			this.pluginSetup = pluginSetup;
		}

		public Func<nint> MainWindowHandleFunc => () => window.Handle;

		public Func<string, IPostCallback, RenderApi, IOgreRoot> CreateRootFunc => pluginSetup.CreateRoot;

		public Func<ITimer> CreateTimerFunc => () => new RenderTimer();

		/// <summary>
		/// The value of the key in the application's configuration file; null when it has none.
		/// </summary>
		public string GetConfigSetting(string key) => ConfigurationManager.AppSettings[key];

		public string StartupPath => Application.StartupPath;

		public Func<App.ModelHelper.ILookCollection> CreateBarLookProvider => () => new StatusChartLooks();

		public Func<App.ModelHelper.ILookCollection> CreateCircleGaugeLookProvider => () => new CircleGaugeLookProvider();

		public Func<App.ModelHelper.ILookCollection> CreateLinearGaugeLookProvider => () => new LinearGaugeLookProvider();

		public Func<App.ModelHelper.ILookCollection> CreatePieLookProvider => () => new PieChartLooks();

		public Func<App.ModelHelper.ILookCollection> CreatePlotLookProvider => () => new PlotChartLooks(this);

		public Func<ChartHostFactory, AutoCompleteUi.IChartAxis> CreateCircularGaugeProviderFunc => factory => new CircularGaugeAdapter(factory);

		public Func<ChartHostFactory, AutoCompleteUi.IOrientable> CreateLinearGaugeProviderFunc => factory => new LinearGaugeAdapter(factory);

		public Func<AutoCompleteUi.ITimeRangeSettings, AutoCompleteUi.IChartControl> CreateCorePlotFunc => settings => new ChartAdapter(settings);

		public Func<Action, AutoCompleteUi.IPieChart> CreatePieSourceFunc => changed => new PieChartModel(changed);

		public Func<Action, AutoCompleteUi.IStatusChart> CreateChartSourceFunc => changed => new StatusChartModel(changed);

		/// <summary>
		/// A timer ticking on the window's thread.
		/// </summary>
		private sealed class RenderTimer : System.Windows.Forms.Timer, ITimer
		{
		}
	}
}
namespace App.ResourceLocations
{
	/// <summary>
	/// The workbench services the main window gives the project controller: its log, settings,
	/// views, folders, resource locations and notices, over the window's parts.
	/// </summary>
	internal class ServiceHost : global::Commands.IWorkbenchServices
	{
		private readonly Dorvetec.DorvetecDesign form;
		private readonly App.RenderEngine engine;
		private readonly IIdleTarget idleTarget;
		private readonly ViewManager viewManager;
		private readonly DevExpress.XtraBars.Docking2010.DocumentManager documentManager;
		private readonly DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView tabbedView;
		private readonly FileLogger logger;
		private readonly SettingsAdapter settings = new SettingsAdapter();
		private readonly FileOpenRequests fileOpenRequests = new FileOpenRequests();
		private CompositeResourceLoader symbolLoader;
		private CompositeResourceLoader textureLoader;
		private CompositeResourceLoader skyBoxLoader;
		private CompositeResourceLoader libraryLoader;
		private CompositeResourceLoader pathDecoratorLoader;
		private global::Commands.ProjectController controller;

		public ServiceHost(Dorvetec.DorvetecDesign form, App.RenderEngine engine, IIdleTarget idleTarget, ViewManager viewManager,
			DevExpress.XtraBars.Docking2010.DocumentManager documentManager, DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView tabbedView, FileLogger logger)
		{
			this.form = form;
			this.engine = engine;
			this.idleTarget = idleTarget;
			this.viewManager = viewManager;
			this.documentManager = documentManager;
			this.tabbedView = tabbedView;
			this.logger = logger;
		}

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern IntPtr GetFocus();

		/// <summary>
		/// The log file, in the local application data folder that the start checks it can write
		/// to before the logger is made.
		/// </summary>
		public static string GetLogFilePath()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorvetecLog.txt");
		}

		/// <summary>
		/// The native window with the keyboard focus (a grid's cell editor, a list view's label
		/// editor); zero when none of this thread's windows has it.
		/// </summary>
		public static nint GetFocusedWindowHandle()
		{
			return GetFocus();
		}

		/// <summary>
		/// The control that holds the focused window: the focused control itself, or for a native
		/// editor window the control it edits in. Null when nothing has the focus.
		/// </summary>
		public static Control GetEditingParent()
		{
			nint handle = GetFocusedWindowHandle();
			if (handle == IntPtr.Zero)
				return null;
			return Control.FromChildHandle(handle);
		}

		/// <summary>
		/// The controller the services work for; set once it is made over them.
		/// </summary>
		public void Attach(global::Commands.ProjectController controller)
		{
			this.controller = controller;
		}

		public ILogSink Log => logger;

		public global::Commands.IAppSettings AppSettingsStorage => settings;

		public global::Commands.IViewManager StaticViewContainer => viewManager;

		/// <summary>
		/// A notice with details: the first text is its title, the others are shown below one
		/// another, leaving out the empty ones.
		/// </summary>
		public void NotifyInformationExtended(string message, string details, string helpLink, string filePath)
		{
			string text = string.Join(Environment.NewLine + Environment.NewLine, new[] { details, helpLink, filePath }.Where(part => string.IsNullOrEmpty(part) == false));
			if (notificationWriter != null)
				notificationWriter(message + Environment.NewLine + text);
			else
				MessageBox.Show(form, text, message, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Whether the folder of a kind exists: the examples (Option4) and the sample models
		/// (Option9) that the start page lists beside the user's models.
		/// </summary>
		public bool FolderExists(FileFilterKind directory)
		{
			string folder = FolderOf(directory);
			return folder != null && Directory.Exists(folder);
		}

		public string GetExamplesFolder() => Path.Combine(Application.StartupPath, "Examples");

		public string GetSampleModelsFolder() => Path.Combine(Application.StartupPath, "SampleModels");

		/// <summary>
		/// Tells its subscribers (the start page's recent lists) of each project file opened.
		/// </summary>
		public FileOpenRequests GetFileOpenRequests() => fileOpenRequests;

		public CompositeResourceLoader GetSymbolLoader() => symbolLoader ??= CreateLoader("Symbols", "*" + global::App.Support2.LocalizedStrings.SymbolFileNameExt());

		public CompositeResourceLoader GetTextureLoader() => textureLoader ??= CreateLoader("Textures", "*.png,*.jpg,*.bmp,*.dds,*.zip");

		public CompositeResourceLoader GetSkyBoxLoader() => skyBoxLoader ??= CreateLoader("SkyBoxes", "*.ktx");

		public CompositeResourceLoader GetLibraryLoader() => libraryLoader ??= CreateLoader("Libraries", "*.spfx");

		public IResourceLoader CreateSymbolResourceLocation() => GetSymbolLoader();

		public IResourceLoader CreateMaterialResourceLocation() => GetTextureLoader();

		public IResourceLoader CreateSkyBoxResourceLocation() => GetSkyBoxLoader();

		/// <summary>
		/// The path decorators, in the files their export writes.
		/// </summary>
		public IResourceLoader CreatePathDecoratorResourceLocation() => pathDecoratorLoader ??= CreateLoader("PathDecorators", "*" + global::App.Support2.LocalizedStrings.jM());

		/// <summary>
		/// Edits a report layout in the report designer over the data; gives the layout saved.
		/// </summary>
		public byte[] OpenReportDesigner(byte[] reportDefinition, string reportFile, object parentModelLocation)
		{
			return new App.Editors.ReportDesignLauncher().DesignReportBytes(form, parentModelLocation, reportDefinition);
		}

		/// <summary>
		/// The dashboard designer over the dashboard's layout (none for a new one), titled with
		/// its name, the data sources named and their values read through the callback; the
		/// chart items are the designer's own, changed in place. The layout saved, or null when
		/// nothing was saved, which the callers read as cancelled. Relative spreadsheet paths
		/// resolve against the project's asset folder (the last argument).
		/// </summary>
		public byte[] OpenDashboardDesigner(Stream input, string initialFilePath, Func<string, object> clone,
			IEnumerable<string> srcs, ref Dictionary<string, Dorvetec.Containers.DashboardChartItem> tags, string text)
		{
			using (var designer = new global::App.Dashboards.DashboardDesignerForm())
			{
				designer.SetTitle(initialFilePath);
				designer.CurrentFilePath = text;
				designer.DataProvider = clone;
				designer.SetChartItems(tags);
				if (input != null)
					designer.LoadDashboard(input);
				designer.SetDataSourceNames(srcs);
				designer.ShowDialog(form);
				return designer.DashboardBytes;
			}
		}

		/// <summary>
		/// The report designer over the data, its reports kept in the folder of that name under
		/// the default report folder (the log kinds pass their summary type's name, the results
		/// none).
		/// </summary>
		public void OpenReportDesigner(object i, string location)
		{
			new App.Editors.ReportDesignLauncher().ShowDesignerForFile(form, i, location);
		}

		/// <summary>
		/// The folder of a kind under the install folder, then under My Documents as
		/// "Dorvetec" + name, as the add-ins are found; the files load when the window is shown.
		/// </summary>
		private CompositeResourceLoader CreateLoader(string name, string filter)
		{
			string[] folders = [Path.Combine(Application.StartupPath, name), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dorvetec" + name)];
			return new CompositeResourceLoader(folders, filter, SynchronizationContext.Current, false, Log);
		}

		/// <summary>
		/// The reports the designer keeps under My Documents' report folder: the results' in the
		/// folder itself, each log's in the subfolder of its summary type, as OpenReportDesigner
		/// passes them.
		/// </summary>
		public IResourceLoader CreateReportResourceLocation() => reportLoader ??= CreateReportLoader(string.Empty);

		public IResourceLoader CreateResourceLogReportResourceLocation() => resourceLogReportLoader ??= CreateReportLoader("ResourceUsage");

		public IResourceLoader CreateConstraintsReportResourceLocation() => constraintsReportLoader ??= CreateReportLoader("Constraints");

		public IResourceLoader CreateResourceStateReportResourceLocation() => resourceStateReportLoader ??= CreateReportLoader("ResourceState");

		private CompositeResourceLoader reportLoader;
		private CompositeResourceLoader resourceLogReportLoader;
		private CompositeResourceLoader constraintsReportLoader;
		private CompositeResourceLoader resourceStateReportLoader;

		private CompositeResourceLoader CreateReportLoader(string kind)
		{
			string[] folders = [Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), global::App.Editors.ReportSettings.DefaultReportFolder, kind)];
			return new CompositeResourceLoader(folders, "*.repx", SynchronizationContext.Current, false, Log);
		}

		/// <summary>
		/// One file as a resource, its changes watched.
		/// </summary>
		public global::Publishing.IResourceFile CreateResourceFor(string path) => new global::App.EditHelpers.SingleFileWatcher(path, SynchronizationContext.Current, Log);

		public bool HeadMountedDisplay3DEnabled { get; set; }

		public string ApplicationExePath => Application.ExecutablePath;

		public string OSName => Environment.OSVersion.VersionString;

		public int MyPID => Process.GetCurrentProcess().Id;

		/// <summary>
		/// The ids of every running instance of this program, this one included.
		/// </summary>
		public int[] DorvetecPIDs => Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Select(process => process.Id).ToArray();

		public void DoApplicationEvents()
		{
			Application.DoEvents();
		}

		/// <summary>
		/// Runs the action on the window's thread once the current message is handled.
		/// </summary>
		public void DeferExecution(Action action)
		{
			form.BeginInvoke(action);
		}

		public void CloseApplication()
		{
			form.Close();
		}

		public bool FileExists(string path) => File.Exists(path);

		public bool FileExistsAndCanBeWrittenTo(string path) => File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) == 0;

		/// <summary>
		/// Null when there is no such file: the open command tells the user so, and the optional
		/// files beside a project (its write dependencies, a template) are passed over.
		/// </summary>
		public Stream CreateReadStream(string path) => File.Exists(path) ? File.OpenRead(path) : null;

		public Stream CreateWriteStream(string path) => File.Create(path);

		/// <summary>
		/// False when the copy fails; an existing target is overwritten.
		/// </summary>
		public bool CopyFile(string sourceTarget, string targetTarget)
		{
			try
			{
				File.Copy(sourceTarget, targetTarget, true);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// A folder of the install folder (given relative to it) made again under My Documents,
		/// where it can be written to; null when it cannot be made.
		/// </summary>
		public string CreateWritableDirectory(string path)
		{
			try
			{
				return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dorvetec", path)).FullName;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// The copy a project is saved to before it is overwritten.
		/// </summary>
		public void CreateBackupCopyOf(string path)
		{
			if (File.Exists(path))
				File.Copy(path, BackupPathOf(path), true);
		}

		/// <summary>
		/// The backup copy of a project, or null when it has none, so a failed load offers it only
		/// when it is there.
		/// </summary>
		public string GetBackupNameOf(string originalPath)
		{
			string backup = BackupPathOf(originalPath);
			return File.Exists(backup) ? backup : null;
		}

		private static string BackupPathOf(string path) => path + ".backup";

		public bool OpenLink(string link)
		{
			try
			{
				Process.Start(link);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void ShowDocument(string filePath)
		{
			Process.Start(filePath);
		}

		/// <summary>
		/// Yes, No or Cancel as the callers read them: Option0 yes (save), Option1 no, Option2
		/// cancel.
		/// </summary>
		public YesNoCancelAnswer AskYesNoCancelQuestion(string message, object parent = null)
		{
			switch (MessageBox.Show(parent as IWin32Window ?? form, message, Application.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
			{
				case DialogResult.Yes:
					return YesNoCancelAnswer.Option0;
				case DialogResult.No:
					return YesNoCancelAnswer.Option1;
				default:
					return YesNoCancelAnswer.Option2;
			}
		}

		public bool AskYesNoQuestion(string question)
		{
			return MessageBox.Show(form, question, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>
		/// A passive notice goes to the notification bar; any other is a message box.
		/// </summary>
		public void NotifyError(string message, bool passive = false)
		{
			if (notificationWriter != null)
				notificationWriter(message);
			else if (passive)
				viewManager.DoPassiveNotification(this, message, false, NotificationKind.Option2, null, true);
			else
				MessageBox.Show(form, message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public void NotifyInformation(string message, bool passive = false)
		{
			if (notificationWriter != null)
				notificationWriter(message);
			else if (passive)
				viewManager.DoPassiveNotification(this, message, false, NotificationKind.Information, null, true);
			else
				MessageBox.Show(form, message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Calls endTimer with data once, after the given time, on the window's thread; the timer
		/// returned stops it when passed to CancelCountdown first.
		/// </summary>
		public object StartCountdown(int milliseconds, object data, Action<object> endTimer)
		{
			var timer = new System.Windows.Forms.Timer { Interval = milliseconds };
			timer.Tick += (sender, e) =>
			{
				timer.Stop();
				timer.Dispose();
				endTimer(data);
			};
			timer.Start();
			return timer;
		}

		public void CancelCountdown(object timer)
		{
			if (timer is System.Windows.Forms.Timer countdown)
			{
				countdown.Stop();
				countdown.Dispose();
			}
		}

		private IGeographicTools geographicTools;

		/// <summary>
		/// Geocoding and routing of the maps, over the online services.
		/// </summary>
		public IGeographicTools GeographicTools => geographicTools ??= new Dorvetec.ArcGISOnlineGeographicTools();

		/// <summary>
		/// Starts the program with the arguments, such as the explorer on a folder.
		/// </summary>
		public Process CreateProcess(string filename, string arguments)
		{
			return Process.Start(filename, arguments);
		}

		/// <summary>
		/// A new name in the program's temp folder; the callers add the extension they need.
		/// </summary>
		public string GetTemporaryFileName(FileDialogMode type)
		{
			return global::App.OwnerGantt.TempFolder.Default.GetTempFile();
		}

		public void RemoveTemporaryFile(string path)
		{
			if (File.Exists(path))
				File.Delete(path);
		}

		/// <summary>
		/// Where the automatic recovery keeps its copies, one folder per open project.
		/// </summary>
		public string RecoveryFilesDirectory => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorvetecRecovery")).FullName;

		/// <summary>
		/// The project templates in the install folder's ProjectTemplates folder.
		/// </summary>
		public IEnumerable<string> AvailableProjectTemplates => FilesIn("ProjectTemplates");

		/// <summary>
		/// The SimBits in the install folder's SimBits folder.
		/// </summary>
		public IEnumerable<string> AvailableSimBits => FilesIn("SimBits");

		private static IEnumerable<string> FilesIn(string name)
		{
			string folder = Path.Combine(Application.StartupPath, name);
			return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
		}

		/// <summary>
		/// A question whose default answer is No.
		/// </summary>
		public bool AskYesNoQuestionAndPreferNo(string question, string yesText = null, string noText = null)
		{
			return MessageBox.Show(form, question, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
		}

		/// <summary>
		/// The wait cursor until the returned handle is disposed.
		/// </summary>
		public IDisposable NotifyInLongOperation()
		{
			return new WaitCursor(form);
		}

		/// <summary>
		/// User code runs under the wait cursor too.
		/// </summary>
		public IDisposable NotifyUserCodeRunning()
		{
			return new WaitCursor(form);
		}

		public string GetFolderName(string initialPath)
		{
			using (var dialog = new FolderBrowserDialog { SelectedPath = initialPath })
				return dialog.ShowDialog(form) == DialogResult.OK ? dialog.SelectedPath : null;
		}

		private sealed class WaitCursor : IDisposable
		{
			private readonly Control control;
			private readonly Cursor previous;

			public WaitCursor(Control control)
			{
				this.control = control;
				previous = control.Cursor;
				control.Cursor = Cursors.WaitCursor;
			}

			public void Dispose()
			{
				control.Cursor = previous;
			}
		}

		/// <summary>
		/// Picks a file of the kind the mode names, starting in the folder of the folder kind; a
		/// project picked (Option0) is also told to the start page. Null when cancelled.
		/// </summary>
		public string GetOpenFileName(FileDialogMode type, FileFilterKind folder)
		{
			return GetOpenFileName(type, FolderOf(folder));
		}

		public string GetOpenFileName(FileDialogMode type, string initialPath)
		{
			string fileName = ShowFileDialog(new OpenFileDialog(), FilterFor(type), initialPath, null);
			if (fileName != null && type == FileDialogMode.Option0)
				fileOpenRequests.Raise(fileName);
			return fileName;
		}

		/// <summary>
		/// One filter line per entry, in the entries' order (extensions without the dot).
		/// </summary>
		public string GetOpenFileName(List<FileFilterEntry> types, FileFilterKind folder)
		{
			string filter = string.Join("|", types.Select(entry =>
			{
				string patterns = string.Join(";", entry.Extensions.Select(extension => "*." + extension));
				return entry.Description + " (" + patterns + ")|" + patterns;
			}));
			return ShowFileDialog(new OpenFileDialog(), filter, FolderOf(folder), null);
		}

		public string GetSaveFileName(FileDialogMode type, string suggestedName, FileFilterKind folder)
		{
			return ShowFileDialog(new SaveFileDialog(), FilterFor(type), FolderOf(folder), suggestedName);
		}

		/// <summary>
		/// A file picked with the caller's own dialog filter.
		/// </summary>
		public string GetFileName(string initialDirectory, string type)
		{
			return ShowFileDialog(new OpenFileDialog(), type, initialDirectory, null);
		}

		private string ShowFileDialog(FileDialog dialog, string filter, string initialDirectory, string fileName)
		{
			using (dialog)
			{
				dialog.Filter = filter;
				if (string.IsNullOrEmpty(initialDirectory) == false)
					dialog.InitialDirectory = initialDirectory;
				if (fileName != null)
					dialog.FileName = fileName;
				return dialog.ShowDialog(form) == DialogResult.OK ? dialog.FileName : null;
			}
		}

		/// <summary>
		/// The folder a dialog starts in: the examples or sample models; null (the dialog's last
		/// folder) for the other kinds.
		/// </summary>
		private string FolderOf(FileFilterKind folder)
		{
			return folder == FileFilterKind.Option4 ? GetExamplesFolder() : folder == FileFilterKind.Option9 ? GetSampleModelsFolder() : null;
		}

		/// <summary>
		/// The file kind of each dialog mode, as its callers use it: projects, symbols and path
		/// decorators (their own extensions), material images, CSV tables, dashboards, reports,
		/// neural network models, sky boxes and text logs.
		/// </summary>
		private static string FilterFor(FileDialogMode type)
		{
			switch (type)
			{
				case FileDialogMode.Option0:
					return "Dorvetec Projects (*.spfx)|*.spfx";
				case FileDialogMode.Option2:
					return "Symbols (*" + global::App.Support2.LocalizedStrings.SymbolFileNameExt() + ")|*" + global::App.Support2.LocalizedStrings.SymbolFileNameExt();
				case FileDialogMode.Option3:
					return "Path Decorators (*" + global::App.Support2.LocalizedStrings.jM() + ")|*" + global::App.Support2.LocalizedStrings.jM();
				case FileDialogMode.Option4:
					return "Images and PBR Materials (*.png;*.jpg;*.jpeg;*.bmp;*.dds;*.zip)|*.png;*.jpg;*.jpeg;*.bmp;*.dds;*.zip";
				case FileDialogMode.Option5:
					return "CSV Files (*.csv)|*.csv";
				case FileDialogMode.Option10:
					return "Dashboards (*.xml)|*.xml";
				case FileDialogMode.Option11:
					return "Reports (*.repx)|*.repx";
				case FileDialogMode.Option12:
					return "ONNX Models (*.onnx)|*.onnx";
				case FileDialogMode.Option13:
					return "Sky Boxes (*.ktx)|*.ktx";
				case FileDialogMode.Option14:
					return "Text Files (*.txt)|*.txt";
				default:
					return "All Files (*.*)|*.*";
			}
		}

		private Action<string> notificationWriter;

		/// <summary>
		/// From now on notices are written to the action (the console of a run-and-exit start)
		/// instead of being shown.
		/// </summary>
		public void SuppressInteractiveNotifications(Action<string> action)
		{
			notificationWriter = action;
		}

		/// <summary>
		/// Opens the project in another instance of this program; this window is then minimized
		/// when asked.
		/// </summary>
		public void OpenProjectInNewInstance(string path, bool hideMainForm)
		{
			Process.Start(Application.ExecutablePath, "\"" + path + "\"");
			if (hideMainForm)
				form.WindowState = FormWindowState.Minimized;
		}

		/// <summary>
		/// A notice on the notification bar: its title, text, details and where or when it
		/// happened, one per line.
		/// </summary>
		public void NotifyInformationPassive(string title, string message, string details, string location, bool stopExclusiveKeyboard = false)
		{
			string text = string.Join(Environment.NewLine, new[] { title, message, details, location }.Where(part => string.IsNullOrEmpty(part) == false));
			if (notificationWriter != null)
				notificationWriter(text);
			else
				viewManager.DoPassiveNotification(this, text, false, NotificationKind.Information, null, true);
		}

		/// <summary>
		/// The text entered, or null when cancelled; the validator's message keeps the dialog
		/// open.
		/// </summary>
		public string PromptForString(string title, string promptMessage, string initialValue, StringTransform validator)
		{
			return PromptForAutocompleteString(title, promptMessage, initialValue, null, validator);
		}

		/// <summary>
		/// As PromptForString, the options offered as the text is typed.
		/// </summary>
		public string PromptForAutocompleteString(string title, string promptMessage, string initialValue, string[] options, StringTransform validator)
		{
			using (var prompt = new App.Views.PromptForStringForm(title, promptMessage, initialValue, options, validator))
				return prompt.ShowDialog(form) == DialogResult.OK ? prompt.EnteredText : null;
		}

		/// <summary>
		/// Text of several lines (the rearranged data sources and the protected views are edited
		/// one per line); null when cancelled, as the callers read it.
		/// </summary>
		public string PromptForText(string title, string message, string initialText) => PromptForText(title, message, initialText, null, null);

		/// <summary>
		/// As PromptForText, with a button, captioned by its description, that puts back the
		/// reset text (the protected views' full layout, the data sources' first order).
		/// </summary>
		public string PromptForText(string title, string message, string initialText, string resetText, string resetDescription)
		{
			using (var prompt = new Form { Text = title, ShowInTaskbar = false, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(400, 300) })
			{
				var text = new TextBox { Text = initialText, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
				var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
				var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
				buttons.Controls.Add(cancel);
				buttons.Controls.Add(new Button { Text = "OK", DialogResult = DialogResult.OK });
				if (resetText != null)
				{
					var reset = new Button { Text = resetDescription, AutoSize = true };
					reset.Click += (sender, e) => text.Text = resetText;
					buttons.Controls.Add(reset);
				}
				prompt.Controls.Add(text);
				prompt.Controls.Add(buttons);
				prompt.Controls.Add(new Label { Text = message, Dock = DockStyle.Top, AutoSize = true });
				prompt.CancelButton = cancel;
				return prompt.ShowDialog(form) == DialogResult.OK ? text.Text : null;
			}
		}

		/// <summary>
		/// The object's properties in a grid, edited in place; true when accepted. The callers
		/// hand a copy where cancelling must leave the original alone (the named view's edit).
		/// </summary>
		public bool PromptWithObject(object cb, string title) => PromptWithPropertyGrid(cb, title, null, System.Windows.Forms.PropertySort.NoSort);

		/// <summary>
		/// As PromptWithObject, the properties in their categories, with the hint above them.
		/// </summary>
		public bool PromptWithCategorizedObject(object cb, string title, string emphasis) => PromptWithPropertyGrid(cb, title, emphasis, System.Windows.Forms.PropertySort.Categorized);

		private bool PromptWithPropertyGrid(object item, string title, string hint, System.Windows.Forms.PropertySort sort)
		{
			using (var prompt = new Form { Text = title, ShowInTaskbar = false, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(400, 450) })
			{
				var grid = new System.Windows.Forms.PropertyGrid { SelectedObject = item, PropertySort = sort, ToolbarVisible = false, Dock = DockStyle.Fill };
				AddPromptButtons(prompt, grid, hint);
				return prompt.ShowDialog(form) == DialogResult.OK;
			}
		}

		/// <summary>
		/// Fills a prompt: its content, OK and Cancel at the bottom (OK accepts, Cancel cancels)
		/// and, when there is one, the hint above.
		/// </summary>
		private static void AddPromptButtons(Form prompt, Control content, string hint)
		{
			var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			prompt.Controls.Add(content);
			prompt.Controls.Add(buttons);
			if (!string.IsNullOrEmpty(hint))
				prompt.Controls.Add(new Label { Text = hint, Dock = DockStyle.Top, AutoSize = true });
			prompt.AcceptButton = ok;
			prompt.CancelButton = cancel;
		}

		/// <summary>
		/// The date and time picked, starting at the given one; DateTime.MinValue when cancelled,
		/// as the Gantt's start date prompt reads it.
		/// </summary>
		public DateTime PromptForDateTime(string title, string caption, DateTime dt)
		{
			using (var prompt = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(300, 100) })
			{
				var label = new Label { Text = caption, Location = new Point(12, 9), AutoSize = true };
				var picker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern, Value = dt, Location = new Point(12, 30), Width = 276 };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(132, 65) };
				var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(213, 65) };
				prompt.Controls.AddRange(new Control[] { label, picker, ok, cancel });
				prompt.AcceptButton = ok;
				prompt.CancelButton = cancel;
				return prompt.ShowDialog(form) == DialogResult.OK ? picker.Value : DateTime.MinValue;
			}
		}

		/// <summary>
		/// The number entered at the screen point, or null when cancelled.
		/// </summary>
		public int? PromptForInteger(string title, string message, Point screenLocation, int? defaultValue, IntegerLabelFormatter formatter)
		{
			using (var prompt = new App.Views.PromptForIntegerForm(title, message, screenLocation, defaultValue, formatter))
				return prompt.ShowDialog(form) == DialogResult.OK ? prompt.GetEnteredNumber() : null;
		}

		/// <summary>
		/// One of the values, chosen from a list; null when cancelled.
		/// </summary>
		public object PromptForSelection(string title, string message, object[] values)
		{
			using (var prompt = new App.Views.PromptForSelectionForm())
			{
				prompt.Text = title;
				prompt.PromptLabel.Text = message;
				prompt.SelectionComboBox.Properties.Items.AddRange(values);
				if (values.Length > 0)
					prompt.SelectionComboBox.SelectedIndex = 0;
				return prompt.ShowDialog(form) == DialogResult.OK ? prompt.SelectionComboBox.SelectedItem : null;
			}
		}

		/// <summary>
		/// The values' histogram in the given number of bins, with the facts below it.
		/// </summary>
		public void ShowHistogram(IEnumerable<double> values, int intervals, IEnumerable<KeyValuePair<string, string>> information, string title)
		{
			using (var dialog = new HistogramDialog())
			{
				dialog.Text = title;
				dialog.ShowHistogram(values, intervals, information);
				dialog.ShowDialog(form);
			}
		}

		private readonly SystemClipboard clipboard = new SystemClipboard();

		/// <summary>
		/// The system clipboard, one session per copy or paste.
		/// </summary>
		public global::App.Memory.ISessionProvider ClipboardService => clipboard;

		private sealed class SystemClipboard : global::App.Memory.ISessionProvider
		{
			public global::App.Memory.IClipboardPayload GetSession() => new Session();

			/// <summary>
			/// Each call reads or writes the clipboard at once; a text read is null when the
			/// clipboard holds none.
			/// </summary>
			private sealed class Session : global::App.Memory.IClipboardPayload
			{
				public void SetString(string text) => Clipboard.SetText(text);

				public string GetString() => Clipboard.ContainsText() ? Clipboard.GetText() : null;

				public void SetData(object data) => Clipboard.SetDataObject(data, true);

				public object GetData() => Clipboard.GetDataObject();

				public void SetImage(Image image) => Clipboard.SetImage(image);

				public void Dispose()
				{
				}
			}
		}

		private Point repeatingEditorLocation;
		private Size repeatingEditorSize;
		private int repeatingEditorSplitter;

		/// <summary>
		/// The editor of a repeating property, opened where the last one was closed, at its size
		/// and splitter position (the first one opens at the designer's place).
		/// </summary>
		public IEditorHost CreateRepeatingPropertyEditor(IRowEditor array)
		{
			return new App.Grid.TimeEditors.RepeatingPropertyEditor(form, controller, array, repeatingEditorLocation, repeatingEditorSize, repeatingEditorSplitter, (location, size, splitter) =>
			{
				repeatingEditorLocation = location;
				repeatingEditorSize = size;
				repeatingEditorSplitter = splitter;
			});
		}

		/// <summary>
		/// The factory of the views shown in the window's views area.
		/// </summary>
		public global::Commands.IViewFactory PrimaryViewContainer => idleTarget;

		/// <summary>
		/// No view layout of the window's own: the built-in layouts are used (see ModelViewManager).
		/// </summary>
		public string ModelViewConfiguration => null;

		/// <summary>The help file, beside the program.</summary>
		private static string HelpFilePath => Path.Combine(Application.StartupPath, "Dorvetec.chm");

		/// <summary>The help, or the notice that the help file was not found.</summary>
		public void ShowHelp()
		{
			if (File.Exists(HelpFilePath))
				Help.ShowHelp(form, HelpFilePath);
			else
				NotifyError(ImageResources.HelpFileNotFound(), false);
		}

		/// <summary>The help's index at the topic searched for.</summary>
		public void ShowDocumentationFor(string searchTopic)
		{
			if (File.Exists(HelpFilePath))
				Help.ShowHelp(form, HelpFilePath, HelpNavigator.KeywordIndex, searchTopic);
			else
				NotifyError(ImageResources.HelpFileNotFound(), false);
		}

		/// <summary>
		/// The information support asks for: the program's version, the system and the process.
		/// </summary>
		public void ShowInformationBox()
		{
			string text = string.Join(Environment.NewLine, new[]
			{
				Application.ProductName + " " + Application.ProductVersion,
				OSName,
				(Environment.Is64BitProcess ? "64" : "32") + "-bit process " + MyPID,
				ApplicationExePath,
			});
			MessageBox.Show(form, text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// A warning with its location; the answer says whether it is to be hidden from now on
		/// (Option1, when offered) and whether it is to be reported (Option2, when offered).
		/// </summary>
		public global::Commands.ReportFlags NotifyWarning(string title, string text, string location, bool showHideOption, bool report)
		{
			string message = string.Join(Environment.NewLine, new[] { text, location }.Where(part => string.IsNullOrEmpty(part) == false));
			if (notificationWriter != null)
			{
				notificationWriter(title + Environment.NewLine + message);
				return global::Commands.ReportFlags.Option0;
			}
			using (var prompt = new Form { Text = title, ShowInTaskbar = false, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(400, 160) })
			{
				var label = new Label { Text = message, Dock = DockStyle.Fill };
				var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
				buttons.Controls.Add(ok);
				var reportButton = new Button { Text = "Report", DialogResult = DialogResult.Yes, Visible = report };
				buttons.Controls.Add(reportButton);
				var hide = new CheckBox { Text = "Do not show again", AutoSize = true, Visible = showHideOption };
				buttons.Controls.Add(hide);
				prompt.Controls.Add(label);
				prompt.Controls.Add(buttons);
				prompt.AcceptButton = ok;
				prompt.CancelButton = ok;
				DialogResult result = prompt.ShowDialog(form);
				global::Commands.ReportFlags flags = global::Commands.ReportFlags.Option0;
				if (showHideOption && hide.Checked)
					flags |= global::Commands.ReportFlags.Option1;
				if (report && result == DialogResult.Yes)
					flags |= global::Commands.ReportFlags.Option2;
				return flags;
			}
		}

		/// <summary>
		/// An unexpected error: closed (Option0), its report copied to the clipboard (Option1) or
		/// sent (Option2), as the controller's handler reads the answer.
		/// </summary>
		public global::Commands.ExceptionResult NotifyException(Exception e)
		{
			if (notificationWriter != null)
			{
				notificationWriter(e.ToString());
				return global::Commands.ExceptionResult.Option0;
			}
			using (var prompt = new Form { Text = Application.ProductName, ShowInTaskbar = false, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(450, 200) })
			{
				var text = new TextBox { Text = e.Message, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
				var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
				var close = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
				buttons.Controls.Add(close);
				buttons.Controls.Add(new Button { Text = "Send Report", DialogResult = DialogResult.Yes, AutoSize = true });
				buttons.Controls.Add(new Button { Text = "Copy Report", DialogResult = DialogResult.No, AutoSize = true });
				prompt.Controls.Add(text);
				prompt.Controls.Add(buttons);
				prompt.CancelButton = close;
				switch (prompt.ShowDialog(form))
				{
					case DialogResult.No:
						return global::Commands.ExceptionResult.Option1;
					case DialogResult.Yes:
						return global::Commands.ExceptionResult.Option2;
					default:
						return global::Commands.ExceptionResult.Option0;
				}
			}
		}

		/// <summary>
		/// An editor over the name in the focused control, at the given bounds: Enter hands the
		/// text to the validator and closes when it accepts, Escape or leaving closes without it.
		/// </summary>
		public void OpenRenameInPlaceEditor(Rectangle cellBounds, string previousValue, global::Commands.StringValidator validator)
		{
			Control parent = GetEditingParent() ?? form;
			var editor = new TextBox { Text = previousValue, Bounds = cellBounds };
			bool closed = false;
			void Close()
			{
				if (closed)
					return;
				closed = true;
				parent.Controls.Remove(editor);
				editor.Dispose();
			}
			editor.KeyDown += (sender, e) =>
			{
				if (e.KeyCode == Keys.Enter)
				{
					e.SuppressKeyPress = true;
					if (editor.Text == previousValue || validator(editor.Text))
						Close();
				}
				else if (e.KeyCode == Keys.Escape)
				{
					e.SuppressKeyPress = true;
					Close();
				}
			};
			editor.LostFocus += (sender, e) => Close();
			parent.Controls.Add(editor);
			editor.BringToFront();
			editor.SelectAll();
			editor.Focus();
		}

		/// <summary>A dialog editing one object in the property grid the controller fills.</summary>
		public global::Commands.IPropertyEditorHost CreatePropertyGridEditor(IPropertySource property)
		{
			var editor = new PropertyEditorDialog(form);
			editor.PropertyEditor.PropertySource = property;
			return editor;
		}

		private sealed class PropertyEditorDialog : global::Commands.IPropertyEditorHost
		{
			private readonly IWin32Window owner;
			private readonly GridHost grid = new GridHost { Dock = DockStyle.Fill };

			public PropertyEditorDialog(IWin32Window owner)
			{
				this.owner = owner;
			}

			public global::Commands.IPropertyGrid PropertyEditor => grid;

			public void DoModalEdit(string title)
			{
				using (var dialog = new Form { Text = title, ShowInTaskbar = false, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(450, 450) })
				{
					var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
					var close = new Button { Text = "Close", DialogResult = DialogResult.OK };
					buttons.Controls.Add(close);
					dialog.Controls.Add(grid);
					dialog.Controls.Add(buttons);
					dialog.AcceptButton = close;
					dialog.CancelButton = close;
					dialog.ShowDialog(owner);
					grid.CommitPendingEdit();
					dialog.Controls.Remove(grid);
				}
			}
		}

		/// <summary>
		/// The transform edited as text, starting from the one given; null when cancelled, as the
		/// property grid's transform editor reads it.
		/// </summary>
		public string PromptForXSLT(string location, string title, string message, string initialText)
		{
			return PromptForText(title, message, initialText);
		}

		/// <summary>Whether the symbol is to be imported.</summary>
		public bool PromptForImport(AnimationTarget pfi)
		{
			return AskYesNoQuestion(string.Format(CultureInfo.CurrentCulture, "Import '{0}'?", pfi.GetName()));
		}

		/// <summary>Whether the symbol is to be edited.</summary>
		public bool PromptForEdit(AnimationTarget pfi)
		{
			return AskYesNoQuestion(string.Format(CultureInfo.CurrentCulture, "Edit '{0}'?", pfi.GetName()));
		}

		/// <summary>A trace file made at the path and named after it; empty when it cannot be made.</summary>
		public global::Commands.StreamEntry OpenTraceStream(string path)
		{
			try
			{
				return new global::Commands.StreamEntry { Content = File.Create(path), Name = Path.GetFileName(path) };
			}
			catch (IOException)
			{
				return global::Commands.StreamEntry.Empty;
			}
			catch (UnauthorizedAccessException)
			{
				return global::Commands.StreamEntry.Empty;
			}
		}

		/// <summary>
		/// A new message in the mail program, to the address, with the subject and the text the
		/// callers pass third; a mail link carries no attachment, so an attachment's path is put in
		/// the text. False when no mail program opens.
		/// </summary>
		public bool SendEmailTo(string address, string subject, string attachmentLocation, string message, bool emailOption)
		{
			string body = attachmentLocation ?? string.Empty;
			if (!string.IsNullOrEmpty(message))
				body += Environment.NewLine + message;
			return OpenLink("mailto:" + address + "?subject=" + Uri.EscapeDataString(subject ?? string.Empty) + "&body=" + Uri.EscapeDataString(body));
		}

		/// <summary>
		/// The rows in a grid to tick and edit; true when accepted. With fix set, rows cannot be
		/// added or removed; with pastable set, text pasted into the grid fills the cells from the
		/// current one.
		/// </summary>
		public bool PromptWithDataList(object bg, string title, string text, bool fix = false, bool pastable = false)
		{
			using (var prompt = new Form { Text = title, ShowInTaskbar = false, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(500, 400) })
			{
				var grid = new DataGridView { DataSource = bg, Dock = DockStyle.Fill, AllowUserToAddRows = !fix, AllowUserToDeleteRows = !fix };
				if (pastable)
				{
					grid.KeyDown += (sender, e) =>
					{
						if (e.Control && e.KeyCode == Keys.V && Clipboard.ContainsText() && grid.CurrentCell != null)
						{
							string[] lines = Clipboard.GetText().Replace("\r", string.Empty).Split('\n');
							for (int i = 0; i < lines.Length && grid.CurrentCell.RowIndex + i < grid.RowCount; i++)
							{
								string[] cells = lines[i].Split('\t');
								for (int j = 0; j < cells.Length && grid.CurrentCell.ColumnIndex + j < grid.ColumnCount; j++)
								{
									DataGridViewCell cell = grid[grid.CurrentCell.ColumnIndex + j, grid.CurrentCell.RowIndex + i];
									if (!cell.ReadOnly)
										cell.Value = cells[j];
								}
							}
							e.Handled = true;
						}
					};
				}
				AddPromptButtons(prompt, grid, text);
				bool accepted = prompt.ShowDialog(form) == DialogResult.OK;
				grid.EndEdit();
				return accepted;
			}
		}

		/// <summary>
		/// The transform that turns a project's documentation into the page shown, beside the
		/// program; null when there is none.
		/// </summary>
		public Stream LoadDocumentTransform()
		{
			string path = Path.Combine(Application.StartupPath, "DocumentTransform.xslt");
			return File.Exists(path) ? File.OpenRead(path) : null;
		}

		/// <summary>
		/// A dashboard's definition with each data source renamed: its component name, and every
		/// item's DataSource attribute that names it.
		/// </summary>
		public byte[] RenameDashboardDataSourceReferences(Stream data, Func<string, string> cloner)
		{
			System.Xml.Linq.XDocument document = System.Xml.Linq.XDocument.Load(data);
			foreach (System.Xml.Linq.XElement element in document.Descendants())
			{
				System.Xml.Linq.XAttribute reference = element.Attribute("DataSource");
				if (reference != null)
					reference.Value = cloner(reference.Value);
				if (element.Parent != null && element.Parent.Name.LocalName == "DataSources")
				{
					System.Xml.Linq.XAttribute name = element.Attribute("ComponentName");
					if (name != null)
						name.Value = cloner(name.Value);
				}
			}
			return SaveDashboard(document);
		}

		/// <summary>
		/// A dashboard's definition with the fields of one data source renamed: the DataMember of
		/// every binding inside the items bound to it.
		/// </summary>
		public byte[] RenameDashboardFieldReferences(Stream b, string dataSourceName, Func<string, string> denseNameChange)
		{
			System.Xml.Linq.XDocument document = System.Xml.Linq.XDocument.Load(b);
			foreach (System.Xml.Linq.XElement item in document.Descendants().Where(element => (string)element.Attribute("DataSource") == dataSourceName).ToList())
			{
				foreach (System.Xml.Linq.XElement binding in item.Descendants())
				{
					System.Xml.Linq.XAttribute member = binding.Attribute("DataMember");
					if (member != null)
						member.Value = denseNameChange(member.Value);
				}
			}
			return SaveDashboard(document);
		}

		private static byte[] SaveDashboard(System.Xml.Linq.XDocument document)
		{
			using (var stream = new MemoryStream())
			{
				document.Save(stream);
				return stream.ToArray();
			}
		}

		private readonly KeyboardInput keyboardInput = new KeyboardInput();

		/// <summary>
		/// The keyboard as the controller asks it: the modifier keys held now (Shift or Control
		/// while a run or load starts) and the character a key gives.
		/// </summary>
		public IInputHelper InputHelper => keyboardInput;

		private sealed class KeyboardInput : IInputHelper
		{
			private const uint MAPVK_VK_TO_CHAR = 2;

			[System.Runtime.InteropServices.DllImport("user32.dll")]
			private static extern uint MapVirtualKey(uint code, uint mapType);

			/// <summary>
			/// The character of the key without modifiers (letters come back upper case), lower
			/// case unless Shift is among the modifiers.
			/// </summary>
			public char CharFromVirtualKey(ColumnFlags v, ColumnFlags m)
			{
				char character = (char)MapVirtualKey((uint)v, MAPVK_VK_TO_CHAR);
				return m.HasFlag(ColumnFlags.Shift) ? char.ToUpperInvariant(character) : char.ToLowerInvariant(character);
			}

			public ColumnFlags CurrentModifierKeys => (ColumnFlags)Control.ModifierKeys;
		}

		/// <summary>
		/// A wait window over the main window while a load, save or import reports its progress;
		/// it closes when the reporter is disposed.
		/// </summary>
		public global::Presentation.IProgressReporter CreateProgressNotification()
		{
			return new ProgressNotification(form);
		}

		private sealed class ProgressNotification : global::Presentation.IProgressReporter
		{
			private readonly DevExpress.XtraSplashScreen.SplashScreenManager manager;

			public ProgressNotification(Form owner)
			{
				manager = new DevExpress.XtraSplashScreen.SplashScreenManager(owner, typeof(AutoCompleteUi.ProgressWaitForm), false, false);
				manager.ShowWaitForm();
			}

			/// <summary>
			/// The message as the caption, the fraction done as a percentage below it.
			/// </summary>
			public void OnProgress(string message, double fraction)
			{
				manager.SetWaitFormCaption(message);
				manager.SetWaitFormDescription(fraction.ToString("P0", CultureInfo.CurrentCulture));
			}

			public void Dispose()
			{
				manager.CloseWaitForm();
				manager.Dispose();
			}
		}

		/// <summary>
		/// The project files opened, as the start page's recent lists take them.
		/// </summary>
		internal class FileOpenRequests
		{
			private event Action<string> opened;

			public void Subscribe(Action<string> handler)
			{
				opened += handler;
			}

			public void Raise(string path)
			{
				opened?.Invoke(path);
			}
		}
	}
}
