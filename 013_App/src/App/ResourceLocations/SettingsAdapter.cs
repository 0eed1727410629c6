/*
 * Exposes the application's persisted settings through the IAppSettings interface by reading and
 * writing Dorvetec.Settings.Default on every access, so the adapter keeps no state of its own.
 * Most members pass values straight through. A few convert: the graphics type is stored as a
 * string and folded onto two enum values, string collections are copied to and from arrays, the
 * scenario count is capped on write, and several graphics options are stored as enum names and
 * parsed back with Auto as the fallback. Nothing in this class saves the settings store.
 */
namespace App.ResourceLocations {
    internal class SettingsAdapter : global::Commands.IAppSettings {
        /// <summary>
        /// Upper bound applied by the ScenarioGeneratorMaxScenarios setter.
        /// </summary>
        private const uint MaxScenarioLimit = 100000u;
        /// <summary>
        /// Stored as a free-form string, so the getter has to recognise several spellings while the
        /// setter writes only two canonical ones.
        /// </summary>
        public Dorvetec.Subdermal.GraphicsType GraphicsType {
            get {
                // Several stored spellings collapse to one enum value, so reading "DirectX11" and
                // writing the result back replaces the stored string with "DirectX".
                if (Dorvetec.Settings.Default.GraphicsType == "DirectX" || Dorvetec.Settings.Default.GraphicsType == "DirectX9" || Dorvetec.Settings.Default.GraphicsType == "DirectX9Ex" || Dorvetec.Settings.Default.GraphicsType == "DirectX11") {
                    return Dorvetec.Subdermal.GraphicsType.DirectX;
                }
                if (Dorvetec.Settings.Default.GraphicsType == "OpenGL") {
                    return Dorvetec.Subdermal.GraphicsType.DirectX;
                }
                // The software variants likewise collapse to SoftwareDirectX, and writing that
                // value back stores "SoftwareDirectX".
                if (Dorvetec.Settings.Default.GraphicsType == "SoftwareDirectX" || Dorvetec.Settings.Default.GraphicsType == "SoftwareDirectX9" || Dorvetec.Settings.Default.GraphicsType == "SoftwareDirectX11") {
                    return Dorvetec.Subdermal.GraphicsType.SoftwareDirectX;
                }
                // Any string not matched above, including null or empty, falls back to DirectX.
                return Dorvetec.Subdermal.GraphicsType.DirectX;
            }
            set {
                // Only these two enum values are written; any other value leaves the stored string
                // unchanged.
                switch (value) {
                    case Dorvetec.Subdermal.GraphicsType.DirectX:
                        Dorvetec.Settings.Default.GraphicsType = "DirectX";
                        return;
                    case Dorvetec.Subdermal.GraphicsType.SoftwareDirectX:
                        Dorvetec.Settings.Default.GraphicsType = "SoftwareDirectX";
                        return;
                }
            }
        }
        /// <summary>
        /// The device name is passed through without validation.
        /// </summary>
        public string GraphicsRenderingDevice {
            get {
                return Dorvetec.Settings.Default.GraphicsRenderingDevice;
            }
            set {
                Dorvetec.Settings.Default.GraphicsRenderingDevice = value;
            }
        }
        /// <summary>
        /// The standard, flow and extras library flags are independent booleans with no rule
        /// linking them.
        /// </summary>
        public bool LoadStandardLibrary {
            get {
                return Dorvetec.Settings.Default.LoadStandardLibrary;
            }
            set {
                Dorvetec.Settings.Default.LoadStandardLibrary = value;
            }
        }
        public bool LoadFlowLibrary {
            get {
                return Dorvetec.Settings.Default.LoadFlowLibrary;
            }
            set {
                Dorvetec.Settings.Default.LoadFlowLibrary = value;
            }
        }
        public bool LoadExtrasLibrary {
            get {
                return Dorvetec.Settings.Default.LoadExtrasLibrary;
            }
            set {
                Dorvetec.Settings.Default.LoadExtrasLibrary = value;
            }
        }
        /// <summary>
        /// Kept as one string; no splitting or parsing happens here.
        /// </summary>
        public string AdditionalLibrariesToLoad {
            get {
                return Dorvetec.Settings.Default.AdditionalLibrariesToLoad;
            }
            set {
                Dorvetec.Settings.Default.AdditionalLibrariesToLoad = value;
            }
        }
        public string DefaultPublishResultsUrl {
            get {
                return Dorvetec.Settings.Default.DefaultPublishResultsUrl;
            }
            set {
                Dorvetec.Settings.Default.DefaultPublishResultsUrl = value;
            }
        }
        /// <summary>
        /// The getter returns a fresh array copy, so changes a caller makes to it do not alter the
        /// stored collection. A null collection stays null rather than becoming an empty array, and
        /// an empty collection gives a zero-length array.
        /// </summary>
        public string[] CommonSteps {
            get {
                if (Dorvetec.Settings.Default.CommonSteps == null) {
                    return null;
                }
                string[] steps = new string[Dorvetec.Settings.Default.CommonSteps.Count];
                Dorvetec.Settings.Default.CommonSteps.CopyTo(steps, 0);
                return steps;
            }
            set {
                // The null check preserves null in the store, and it also keeps AddRange from
                // receiving a null array.
                if (value == null) {
                    Dorvetec.Settings.Default.CommonSteps = null;
                    return;
                }
                // The whole collection is replaced rather than mutated in place, so earlier arrays
                // handed out by the getter are unaffected.
                System.Collections.Specialized.StringCollection steps = new System.Collections.Specialized.StringCollection();
                steps.AddRange(value);
                Dorvetec.Settings.Default.CommonSteps = steps;
            }
        }
        /// <summary>
        /// Follows the same copy-in and copy-out pattern as CommonSteps, with null kept as null in
        /// both directions.
        /// </summary>
        public string[] ReplicationRunnerAddresses {
            get {
                if (Dorvetec.Settings.Default.ReplicationRunnerAddresses == null) {
                    return null;
                }
                string[] addresses = new string[Dorvetec.Settings.Default.ReplicationRunnerAddresses.Count];
                Dorvetec.Settings.Default.ReplicationRunnerAddresses.CopyTo(addresses, 0);
                return addresses;
            }
            set {
                if (value == null) {
                    Dorvetec.Settings.Default.ReplicationRunnerAddresses = null;
                    return;
                }
                System.Collections.Specialized.StringCollection addresses = new System.Collections.Specialized.StringCollection();
                addresses.AddRange(value);
                Dorvetec.Settings.Default.ReplicationRunnerAddresses = addresses;
            }
        }
        /// <summary>
        /// Only the setter clamps, so a value above the limit that is already in the store is
        /// returned as stored.
        /// </summary>
        public uint ScenarioGeneratorMaxScenarios {
            get {
                return Dorvetec.Settings.Default.ScenarioGeneratorMaxScenarios;
            }
            set {
                // For example, 250000 is stored as 100000, while 500 is stored unchanged.
                value = System.Math.Min(MaxScenarioLimit, value);
                Dorvetec.Settings.Default.ScenarioGeneratorMaxScenarios = value;
            }
        }
        /// <summary>
        /// The option is stored as its enum name and parsed back on each read. The generic TryParse
        /// used here is case-sensitive, so a null, empty, unknown or differently cased name yields
        /// Auto.
        /// </summary>
        public Dorvetec.Subdermal.GraphicOption CompressedTextureHardwareSupport {
            get {
                // This initial value is overwritten by TryParse. On failure the out value is the
                // enum's default, so the explicit return below is what guarantees Auto.
                Dorvetec.Subdermal.GraphicOption enumValue= Dorvetec.Subdermal.GraphicOption.Auto;
                if (System.Enum.TryParse<Dorvetec.Subdermal.GraphicOption>(Dorvetec.Settings.Default.HardwareDXTSupport, out enumValue)) {
                    return enumValue;
                }
                return Dorvetec.Subdermal.GraphicOption.Auto;
            }
            set {
                // ToString writes the enum name, which is the form the getter parses back.
                Dorvetec.Settings.Default.HardwareDXTSupport = value.ToString();
            }
        }
        /// <summary>
        /// Uses the same store-by-name, parse-with-Auto-fallback pattern, backed by the
        /// HardwareInstancing key.
        /// </summary>
        public Dorvetec.Subdermal.GraphicOption HardwareInstancingDrawSupport {
            get {
                Dorvetec.Subdermal.GraphicOption enumValue= Dorvetec.Subdermal.GraphicOption.Auto;
                if (System.Enum.TryParse<Dorvetec.Subdermal.GraphicOption>(Dorvetec.Settings.Default.HardwareInstancing, out enumValue)) {
                    return enumValue;
                }
                return Dorvetec.Subdermal.GraphicOption.Auto;
            }
            set {
                Dorvetec.Settings.Default.HardwareInstancing = value.ToString();
            }
        }
        /// <summary>
        /// Uses the same pattern, backed by the AntiAliasing key.
        /// </summary>
        public Dorvetec.Subdermal.GraphicOption AntiAliasingSupport {
            get {
                Dorvetec.Subdermal.GraphicOption enumValue= Dorvetec.Subdermal.GraphicOption.Auto;
                if (System.Enum.TryParse<Dorvetec.Subdermal.GraphicOption>(Dorvetec.Settings.Default.AntiAliasing, out enumValue)) {
                    return enumValue;
                }
                return Dorvetec.Subdermal.GraphicOption.Auto;
            }
            set {
                Dorvetec.Settings.Default.AntiAliasing = value.ToString();
            }
        }
        /// <summary>
        /// Uses the same pattern, backed by the HardwareSkeletalAnimation key.
        /// </summary>
        public Dorvetec.Subdermal.GraphicOption HardwareSkeletalAnimationSupport {
            get {
                Dorvetec.Subdermal.GraphicOption enumValue= Dorvetec.Subdermal.GraphicOption.Auto;
                if (System.Enum.TryParse<Dorvetec.Subdermal.GraphicOption>(Dorvetec.Settings.Default.HardwareSkeletalAnimation, out enumValue)) {
                    return enumValue;
                }
                return Dorvetec.Subdermal.GraphicOption.Auto;
            }
            set {
                Dorvetec.Settings.Default.HardwareSkeletalAnimation = value.ToString();
            }
        }
        public bool ShowVersionInTitleBar {
            get {
                return Dorvetec.Settings.Default.ShowVersionInTitleBar;
            }
            set {
                Dorvetec.Settings.Default.ShowVersionInTitleBar = value;
            }
        }
        public bool RestoreDockingWindowLocations {
            get {
                return Dorvetec.Settings.Default.RestoreDockingWindowLocations;
            }
            set {
                Dorvetec.Settings.Default.RestoreDockingWindowLocations = value;
            }
        }
        /// <summary>
        /// The property name differs from the settings key ActAsScheduler, and both accessors use
        /// that same key.
        /// </summary>
        public bool ActAsScheduling {
            get {
                return Dorvetec.Settings.Default.ActAsScheduler;
            }
            set {
                Dorvetec.Settings.Default.ActAsScheduler = value;
            }
        }
        public bool AllowAddinsToCreatePropertiesWithInvalidNames {
            get {
                return Dorvetec.Settings.Default.AllowAddinsToCreatePropertiesWithInvalidNames;
            }
            set {
                Dorvetec.Settings.Default.AllowAddinsToCreatePropertiesWithInvalidNames = value;
            }
        }
        public bool DisplayDeprecatedSteps {
            get {
                return Dorvetec.Settings.Default.DisplayDeprecatedSteps;
            }
            set {
                Dorvetec.Settings.Default.DisplayDeprecatedSteps = value;
            }
        }
        public bool DisplayDeprecatedProperties {
            get {
                return Dorvetec.Settings.Default.DisplayDeprecatedProperties;
            }
            set {
                Dorvetec.Settings.Default.DisplayDeprecatedProperties = value;
            }
        }
        public bool DisplayDeprecatedObjectOrElementTypes {
            get {
                return Dorvetec.Settings.Default.DisplayDeprecatedObjectOrElementTypes;
            }
            set {
                Dorvetec.Settings.Default.DisplayDeprecatedObjectOrElementTypes = value;
            }
        }
        /// <summary>
        /// No range check is applied, so zero or negative values are stored as given.
        /// </summary>
        public int MinutesBetweenAutoRecoverySave {
            get {
                return Dorvetec.Settings.Default.MinutesBetweenAutoRecoverySave;
            }
            set {
                Dorvetec.Settings.Default.MinutesBetweenAutoRecoverySave = value;
            }
        }
        public bool SaveAutoRecoveryBeforeRun {
            get {
                return Dorvetec.Settings.Default.SaveAutoRecoveryBeforeRun;
            }
            set {
                Dorvetec.Settings.Default.SaveAutoRecoveryBeforeRun = value;
            }
        }
        /// <summary>
        /// The percentage is stored without any range check.
        /// </summary>
        public int FontScalePercent {
            get {
                return Dorvetec.Settings.Default.FontScalePercent;
            }
            set {
                Dorvetec.Settings.Default.FontScalePercent = value;
            }
        }
        public bool CacheDashboardDatasources {
            get {
                return Dorvetec.Settings.Default.CacheDashboardDatasources;
            }
            set {
                Dorvetec.Settings.Default.CacheDashboardDatasources = value;
            }
        }
        public bool ShowObsoleteTableBindings {
            get {
                return Dorvetec.Settings.Default.ShowObsoleteTableBindings;
            }
            set {
                Dorvetec.Settings.Default.ShowObsoleteTableBindings = value;
            }
        }
        public bool ShowObsoleteDesignAddIns {
            get {
                return Dorvetec.Settings.Default.ShowObsoleteDesignAddIns;
            }
            set {
                Dorvetec.Settings.Default.ShowObsoleteDesignAddIns = value;
            }
        }
        /// <summary>
        /// Exposed as a get and set method pair rather than a property, but backed by the single
        /// PythonDirectory key.
        /// </summary>
        public string GetPythonDirectory() {
            return Dorvetec.Settings.Default.PythonDirectory;
        }
        public void SetPythonDirectory(string directory) {
            Dorvetec.Settings.Default.PythonDirectory = directory;
        }
        public string PythonIDEPath {
            get {
                return Dorvetec.Settings.Default.PythonIDEPath;
            }
            set {
                Dorvetec.Settings.Default.PythonIDEPath = value;
            }
        }
        public string PythonIDEArgs {
            get {
                return Dorvetec.Settings.Default.PythonIDEArgs;
            }
            set {
                Dorvetec.Settings.Default.PythonIDEArgs = value;
            }
        }
        /// <summary>
        /// The port number is stored without a range check.
        /// </summary>
        public int PythonDebuggingPort {
            get {
                return Dorvetec.Settings.Default.PythonDebuggingPort;
            }
            set {
                Dorvetec.Settings.Default.PythonDebuggingPort = value;
            }
        }
        /// <summary>
        /// The ArcGIS endpoints are plain strings, and no URL validation happens in this class.
        /// </summary>
        public string ArcGISTokenUrl {
            get {
                return Dorvetec.Settings.Default.ArcGISTokenUrl;
            }
            set {
                Dorvetec.Settings.Default.ArcGISTokenUrl = value;
            }
        }
        /// <summary>
        /// This flag is stored independently of the token URL; nothing here requires the URL to be
        /// set when the flag is true.
        /// </summary>
        public bool ArcGISUseAuthentication {
            get {
                return Dorvetec.Settings.Default.ArcGISUseAuthentication;
            }
            set {
                Dorvetec.Settings.Default.ArcGISUseAuthentication = value;
            }
        }
        public string ArcGISFindAddressCandidatesUrl {
            get {
                return Dorvetec.Settings.Default.ArcGISFindAddressCandidatesUrl;
            }
            set {
                Dorvetec.Settings.Default.ArcGISFindAddressCandidatesUrl = value;
            }
        }
        public string ArcGISSolveUrl {
            get {
                return Dorvetec.Settings.Default.ArcGISSolveUrl;
            }
            set {
                Dorvetec.Settings.Default.ArcGISSolveUrl = value;
            }
        }
        public string ArcGISSuggestUrl {
            get {
                return Dorvetec.Settings.Default.ArcGISSuggestUrl;
            }
            set {
                Dorvetec.Settings.Default.ArcGISSuggestUrl = value;
            }
        }
        public string ArcGISWorldStreetMapUrl {
            get {
                return Dorvetec.Settings.Default.ArcGISWorldStreetMapUrl;
            }
            set {
                Dorvetec.Settings.Default.ArcGISWorldStreetMapUrl = value;
            }
        }
        public string ArcGISWorldImageryUrl {
            get {
                return Dorvetec.Settings.Default.ArcGISWorldImageryUrl;
            }
            set {
                Dorvetec.Settings.Default.ArcGISWorldImageryUrl = value;
            }
        }
    }
}
