using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;

namespace Dorvetec
{
    /// <summary>
    /// The program's user settings, kept per user by the settings provider and saved with Save.
    /// A setting never saved reads as its type's default (null for texts and lists).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        public bool ActAsScheduler
        {
            get { return (bool)this["ActAsScheduler"]; }
            set { this["ActAsScheduler"] = value; }
        }

        [UserScopedSetting]
        public string AdditionalLibrariesToLoad
        {
            get { return (string)this["AdditionalLibrariesToLoad"]; }
            set { this["AdditionalLibrariesToLoad"] = value; }
        }

        [UserScopedSetting]
        public bool AllowAddinsToCreatePropertiesWithInvalidNames
        {
            get { return (bool)this["AllowAddinsToCreatePropertiesWithInvalidNames"]; }
            set { this["AllowAddinsToCreatePropertiesWithInvalidNames"] = value; }
        }

        [UserScopedSetting]
        public string AntiAliasing
        {
            get { return (string)this["AntiAliasing"]; }
            set { this["AntiAliasing"] = value; }
        }

        [UserScopedSetting]
        public string ArcGISFindAddressCandidatesUrl
        {
            get { return (string)this["ArcGISFindAddressCandidatesUrl"]; }
            set { this["ArcGISFindAddressCandidatesUrl"] = value; }
        }

        [UserScopedSetting]
        public string ArcGISSolveUrl
        {
            get { return (string)this["ArcGISSolveUrl"]; }
            set { this["ArcGISSolveUrl"] = value; }
        }

        [UserScopedSetting]
        public string ArcGISSuggestUrl
        {
            get { return (string)this["ArcGISSuggestUrl"]; }
            set { this["ArcGISSuggestUrl"] = value; }
        }

        [UserScopedSetting]
        public string ArcGISTokenUrl
        {
            get { return (string)this["ArcGISTokenUrl"]; }
            set { this["ArcGISTokenUrl"] = value; }
        }

        [UserScopedSetting]
        public bool ArcGISUseAuthentication
        {
            get { return (bool)this["ArcGISUseAuthentication"]; }
            set { this["ArcGISUseAuthentication"] = value; }
        }

        [UserScopedSetting]
        public string ArcGISWorldImageryUrl
        {
            get { return (string)this["ArcGISWorldImageryUrl"]; }
            set { this["ArcGISWorldImageryUrl"] = value; }
        }

        [UserScopedSetting]
        public string ArcGISWorldStreetMapUrl
        {
            get { return (string)this["ArcGISWorldStreetMapUrl"]; }
            set { this["ArcGISWorldStreetMapUrl"] = value; }
        }

        [UserScopedSetting]
        public Size AutoCompleteFormSize
        {
            get { return (Size)this["AutoCompleteFormSize"]; }
            set { this["AutoCompleteFormSize"] = value; }
        }

        [UserScopedSetting]
        public bool CacheDashboardDatasources
        {
            get { return (bool)this["CacheDashboardDatasources"]; }
            set { this["CacheDashboardDatasources"] = value; }
        }

        [UserScopedSetting]
        public StringCollection CommonSteps
        {
            get { return (StringCollection)this["CommonSteps"]; }
            set { this["CommonSteps"] = value; }
        }

        [UserScopedSetting]
        public string DefaultPublishResultsUrl
        {
            get { return (string)this["DefaultPublishResultsUrl"]; }
            set { this["DefaultPublishResultsUrl"] = value; }
        }

        [UserScopedSetting]
        public bool DisplayDeprecatedObjectOrElementTypes
        {
            get { return (bool)this["DisplayDeprecatedObjectOrElementTypes"]; }
            set { this["DisplayDeprecatedObjectOrElementTypes"] = value; }
        }

        [UserScopedSetting]
        public bool DisplayDeprecatedProperties
        {
            get { return (bool)this["DisplayDeprecatedProperties"]; }
            set { this["DisplayDeprecatedProperties"] = value; }
        }

        [UserScopedSetting]
        public bool DisplayDeprecatedSteps
        {
            get { return (bool)this["DisplayDeprecatedSteps"]; }
            set { this["DisplayDeprecatedSteps"] = value; }
        }

        [UserScopedSetting]
        public bool ExpressionEditorPinnedState
        {
            get { return (bool)this["ExpressionEditorPinnedState"]; }
            set { this["ExpressionEditorPinnedState"] = value; }
        }

        [UserScopedSetting]
        public Size ExpressionEditorUnpinnedSize
        {
            get { return (Size)this["ExpressionEditorUnpinnedSize"]; }
            set { this["ExpressionEditorUnpinnedSize"] = value; }
        }

        [UserScopedSetting]
        public Point ExpressionEditorUnpinnedWindowLocation
        {
            get { return (Point)this["ExpressionEditorUnpinnedWindowLocation"]; }
            set { this["ExpressionEditorUnpinnedWindowLocation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int FontScalePercent
        {
            get { return (int)this["FontScalePercent"]; }
            set { this["FontScalePercent"] = value; }
        }

        [UserScopedSetting]
        public string GraphicsRenderingDevice
        {
            get { return (string)this["GraphicsRenderingDevice"]; }
            set { this["GraphicsRenderingDevice"] = value; }
        }

        [UserScopedSetting]
        public string GraphicsType
        {
            get { return (string)this["GraphicsType"]; }
            set { this["GraphicsType"] = value; }
        }

        [UserScopedSetting]
        public string HardwareDXTSupport
        {
            get { return (string)this["HardwareDXTSupport"]; }
            set { this["HardwareDXTSupport"] = value; }
        }

        [UserScopedSetting]
        public string HardwareInstancing
        {
            get { return (string)this["HardwareInstancing"]; }
            set { this["HardwareInstancing"] = value; }
        }

        [UserScopedSetting]
        public string HardwareSkeletalAnimation
        {
            get { return (string)this["HardwareSkeletalAnimation"]; }
            set { this["HardwareSkeletalAnimation"] = value; }
        }

        [UserScopedSetting]
        public bool LoadExtrasLibrary
        {
            get { return (bool)this["LoadExtrasLibrary"]; }
            set { this["LoadExtrasLibrary"] = value; }
        }

        [UserScopedSetting]
        public bool LoadFlowLibrary
        {
            get { return (bool)this["LoadFlowLibrary"]; }
            set { this["LoadFlowLibrary"] = value; }
        }

        [UserScopedSetting]
        public bool LoadRecentProject
        {
            get { return (bool)this["LoadRecentProject"]; }
            set { this["LoadRecentProject"] = value; }
        }

        [UserScopedSetting]
        public bool LoadStandardLibrary
        {
            get { return (bool)this["LoadStandardLibrary"]; }
            set { this["LoadStandardLibrary"] = value; }
        }

        [UserScopedSetting]
        public string MainToolWindowLayout
        {
            get { return (string)this["MainToolWindowLayout"]; }
            set { this["MainToolWindowLayout"] = value; }
        }

        [UserScopedSetting]
        public Point MainWindowPosition
        {
            get { return (Point)this["MainWindowPosition"]; }
            set { this["MainWindowPosition"] = value; }
        }

        [UserScopedSetting]
        public Size MainWindowSize
        {
            get { return (Size)this["MainWindowSize"]; }
            set { this["MainWindowSize"] = value; }
        }

        [UserScopedSetting]
        public string MainWindowState
        {
            get { return (string)this["MainWindowState"]; }
            set { this["MainWindowState"] = value; }
        }

        [UserScopedSetting]
        public int MinutesBetweenAutoRecoverySave
        {
            get { return (int)this["MinutesBetweenAutoRecoverySave"]; }
            set { this["MinutesBetweenAutoRecoverySave"] = value; }
        }

        [UserScopedSetting]
        public string NavigationPaneState
        {
            get { return (string)this["NavigationPaneState"]; }
            set { this["NavigationPaneState"] = value; }
        }

        [UserScopedSetting]
        public bool NeedToUpgradeSettings
        {
            get { return (bool)this["NeedToUpgradeSettings"]; }
            set { this["NeedToUpgradeSettings"] = value; }
        }

        [UserScopedSetting]
        public int PropertyGridCommentHeight
        {
            get { return (int)this["PropertyGridCommentHeight"]; }
            set { this["PropertyGridCommentHeight"] = value; }
        }

        [UserScopedSetting]
        public int PythonDebuggingPort
        {
            get { return (int)this["PythonDebuggingPort"]; }
            set { this["PythonDebuggingPort"] = value; }
        }

        [UserScopedSetting]
        public string PythonDirectory
        {
            get { return (string)this["PythonDirectory"]; }
            set { this["PythonDirectory"] = value; }
        }

        [UserScopedSetting]
        public string PythonIDEArgs
        {
            get { return (string)this["PythonIDEArgs"]; }
            set { this["PythonIDEArgs"] = value; }
        }

        [UserScopedSetting]
        public string PythonIDEPath
        {
            get { return (string)this["PythonIDEPath"]; }
            set { this["PythonIDEPath"] = value; }
        }

        [UserScopedSetting]
        public string QuickAccessToolbarItems
        {
            get { return (string)this["QuickAccessToolbarItems"]; }
            set { this["QuickAccessToolbarItems"] = value; }
        }

        [UserScopedSetting]
        public string QuickAccessToolbarLocation
        {
            get { return (string)this["QuickAccessToolbarLocation"]; }
            set { this["QuickAccessToolbarLocation"] = value; }
        }

        [UserScopedSetting]
        public StringCollection RecentlyLoadedFromPlaces
        {
            get { return (StringCollection)this["RecentlyLoadedFromPlaces"]; }
            set { this["RecentlyLoadedFromPlaces"] = value; }
        }

        [UserScopedSetting]
        public StringCollection RecentlyLoadedProjects
        {
            get { return (StringCollection)this["RecentlyLoadedProjects"]; }
            set { this["RecentlyLoadedProjects"] = value; }
        }

        [UserScopedSetting]
        public StringCollection ReplicationRunnerAddresses
        {
            get { return (StringCollection)this["ReplicationRunnerAddresses"]; }
            set { this["ReplicationRunnerAddresses"] = value; }
        }

        [UserScopedSetting]
        public bool RestoreDockingWindowLocations
        {
            get { return (bool)this["RestoreDockingWindowLocations"]; }
            set { this["RestoreDockingWindowLocations"] = value; }
        }

        [UserScopedSetting]
        public bool RibbonMinimized
        {
            get { return (bool)this["RibbonMinimized"]; }
            set { this["RibbonMinimized"] = value; }
        }

        [UserScopedSetting]
        public bool SaveAutoRecoveryBeforeRun
        {
            get { return (bool)this["SaveAutoRecoveryBeforeRun"]; }
            set { this["SaveAutoRecoveryBeforeRun"] = value; }
        }

        [UserScopedSetting]
        public uint ScenarioGeneratorMaxScenarios
        {
            get { return (uint)this["ScenarioGeneratorMaxScenarios"]; }
            set { this["ScenarioGeneratorMaxScenarios"] = value; }
        }

        [UserScopedSetting]
        public bool ShowObsoleteDesignAddIns
        {
            get { return (bool)this["ShowObsoleteDesignAddIns"]; }
            set { this["ShowObsoleteDesignAddIns"] = value; }
        }

        [UserScopedSetting]
        public bool ShowObsoleteTableBindings
        {
            get { return (bool)this["ShowObsoleteTableBindings"]; }
            set { this["ShowObsoleteTableBindings"] = value; }
        }

        [UserScopedSetting]
        public bool ShowSplash
        {
            get { return (bool)this["ShowSplash"]; }
            set { this["ShowSplash"] = value; }
        }

        [UserScopedSetting]
        public bool ShowVersionInTitleBar
        {
            get { return (bool)this["ShowVersionInTitleBar"]; }
            set { this["ShowVersionInTitleBar"] = value; }
        }

        [UserScopedSetting]
        public string SkinName_v11
        {
            get { return (string)this["SkinName_v11"]; }
            set { this["SkinName_v11"] = value; }
        }

        [UserScopedSetting]
        public string SkinName_v5
        {
            get { return (string)this["SkinName_v5"]; }
            set { this["SkinName_v5"] = value; }
        }

        [UserScopedSetting]
        public string SvgPaletteName
        {
            get { return (string)this["SvgPaletteName"]; }
            set { this["SvgPaletteName"] = value; }
        }
    }
}
