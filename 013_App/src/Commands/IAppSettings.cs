/*
 * Read-write application settings, reached through IWorkbenchServices.AppSettingsStorage. They
 * cover the graphics type and rendering device, hardware feature options, which libraries to load,
 * display and authoring preferences, auto-recovery timing, the path, arguments and debugging port
 * of an external IDE, and web-service URLs used for geographic lookups.
 */
using Dorvetec.Subdermal;

namespace Commands
{
	internal interface IAppSettings
	{
		GraphicsType GraphicsType { get; set; }

		string GraphicsRenderingDevice { get; set; }

		// Hardware Support.
		GraphicOption CompressedTextureHardwareSupport { get; set; }
		GraphicOption HardwareInstancingDrawSupport { get; set; }
		GraphicOption AntiAliasingSupport { get; set; }
		GraphicOption HardwareSkeletalAnimationSupport { get; set; }

		// External library settings.
		bool LoadStandardLibrary { get; set; }
		bool LoadFlowLibrary { get; set; }
		bool LoadExtrasLibrary { get; set; }
		/// <summary>
		/// A single free-form string of further libraries, unlike the three boolean library flags
		/// above it.
		/// </summary>
		string AdditionalLibrariesToLoad { get; set; }

		string DefaultPublishResultsUrl { get; set; }
		string[] CommonSteps { get; set; }
		string[] ReplicationRunnerAddresses { get; set; }
		/// <summary>
		/// Declared unsigned, so the limit on generated scenarios cannot be negative.
		/// </summary>
		uint ScenarioGeneratorMaxScenarios { get; set; }
		bool ShowVersionInTitleBar { get; set; }
		bool RestoreDockingWindowLocations { get; set; }
		bool ActAsScheduling { get; set; }

		bool AllowAddinsToCreatePropertiesWithInvalidNames { get; set; }
		bool DisplayDeprecatedSteps { get; set; }
		bool DisplayDeprecatedProperties { get; set; }
		bool DisplayDeprecatedObjectOrElementTypes { get; set; }
		int MinutesBetweenAutoRecoverySave { get; set; }
		bool SaveAutoRecoveryBeforeRun { get; set; }
		/// <summary>
		/// Font scale is held as a whole-number percentage.
		/// </summary>
		int FontScalePercent { get; set; }
		bool CacheDashboardDatasources { get; set; }
		bool ShowObsoleteTableBindings { get; set; }
		bool ShowObsoleteDesignAddIns { get; set; }
		string PythonIDEPath { get; set; }
		string PythonIDEArgs { get; set; }
		/// <summary>
		/// The debugging port is a plain int, next to the IDE path and arguments it goes with.
		/// </summary>
		int PythonDebuggingPort { get; set; }

		// ArcGIS settings.
		string ArcGISTokenUrl { get; set; }
		bool ArcGISUseAuthentication { get; set; }
		string ArcGISFindAddressCandidatesUrl { get; set; }
		string ArcGISSolveUrl { get; set; }
		string ArcGISSuggestUrl { get; set; }
		string ArcGISWorldStreetMapUrl { get; set; }
		string ArcGISWorldImageryUrl { get; set; }
	}
}
