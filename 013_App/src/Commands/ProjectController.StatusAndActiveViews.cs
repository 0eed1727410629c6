/*
 * Supplies the project controller's status-bar and command-state handlers. Each Update method
 * takes a CommandItem and sets its availability, enabled and visible flags or its current value
 * from engine state, the active run or experiment, and the project context. The paired action
 * methods act on the selection of whichever list view is active. License and maintenance expiry
 * become a message and priority held in the searchText and displayDefaults fields, and
 * ShowNotification pushes the context's status text to the static view container. The active-view
 * getters return a view only while activeViewKey matches the primary view host's key for that view
 * type, so commands for a list view stay inert while another view is shown.
 */
using App.Support2;
using ChartSettings = AgentModel.ChartSettings;
namespace Commands {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using Humanizer;
    using Dorvetec.Engine.Libraries;
    using Dorvetec.DorvetecEnums;
    using Dorvetec.Subdermal;
    using AgentModel;
    using AgentPopulations;
    using App.Adapters;
    using App.Caching;
    using App.Commands;
    using App.Commands.Tables;
    using App.Diagnostics;
    using App.Edits;
    using App.Experimentation;
    using App.Facility;
    using App.ListViews;
    using App.ResourceLogs;
    using App.Tokens;
    using App.ViewStates;
    using Constraints;
    using Containers;
    using Csv;
    using ExperimentRunner = AddInRegistry.ExperimentRunner;
    using AddInDataSource = AddInRegistry.AddInDataSource;
    using Displays;
    using Editing;
    using Engine;

    sealed partial class ProjectController:IDisposable {

        /// <summary>
        /// All three flags follow whether the engine's nullable ReturnLicenseOnExit holds a value.
        /// The item therefore disappears entirely, rather than greying out, when no return option
        /// exists. Whether that value is true or false does not matter here.
        /// </summary>
        void UpdateReturnLicenseState(CommandItem command) {
            bool hasReturnOption = this.GetEngine().a().ReturnLicenseOnExit.HasValue;
            command.SetAvailable(hasReturnOption);
            command.SetEnabled(hasReturnOption);
            command.SetVisible(hasReturnOption);
        }

        /// <summary>
        /// Exits the application with ReturnLicenseOnExit forced to false, then restores the saved
        /// value; with no value it does nothing. The restore runs only after ExitApplication
        /// returns, so if the call comes back, a stored true is true again afterwards.
        /// </summary>
        void ToggleReturnLicenseOnExit(CommandItem command) {
            if(!this.GetEngine().a().ReturnLicenseOnExit.HasValue) {
                return;
            }
            bool returnLicense = this.GetEngine().a().ReturnLicenseOnExit.Value;
            this.GetEngine().a().ReturnLicenseOnExit = false;
            this.ExitApplication(command);
            this.GetEngine().a().ReturnLicenseOnExit = returnLicense;
        }

        #region Methods
        /// <summary>
        /// Executed by the Application Manager when the license state is changed so this class may update its own state
        /// if needed (like the status updates).
        /// </summary>
        public void RefreshNotification() {
            // Forwards to the private ShowNotification, so outside callers go through the same
            // null checks.
            this.ShowNotification();
        }

        /// <summary>
        /// This method updates the status text and any other requesite state of this application manager to reflect changes.
        /// </summary>
        void ShowNotification() {
            // Both the context's A() result and host must be non-null; otherwise no notification
            // call is made at all.
            if(this.GetProjectContext().A() != null && this.host != null) {
                string statusMessge = this.GetProjectContext().A().HWm;
                // A null, empty or whitespace-only HWm is sent as null rather than as blank text.
                // Every other argument is identical in both branches, and a null
                // StaticViewContainer skips the call through the ?. operator.
                if(!string.IsNullOrWhiteSpace(statusMessge)) {
                    this.host.StaticViewContainer?.DoPassiveNotification(this.GetProjectContext().A(), statusMessge,
                        false, NotificationKind.Option0, null, true);
                }
                else {
                    this.host.StaticViewContainer?.DoPassiveNotification(this.GetProjectContext().A(), null,
                        false, NotificationKind.Option0, null, true);
                }

            }

        }

        void UpdateRunCommandState(CommandItem command) {

            // To enable the return license menu items when running, the license must not be floating network and have options to return an the exit time.
            bool enableReturnMenu = true;
            // If A() is null, ?.Bp() yields null, and null == false is false, so the flag stays
            // true. It turns false only for the default ProcessState together with an explicit
            // false from Bp().
            if(this.GetEngine().f() == default(ProcessState) && this.GetProjectContext().A()?.Bp() == false) {
                enableReturnMenu = false;
            }
            // Captured before the engine's A call and ShowNotification run, so the test below
            // compares the state from before those calls with the state after them.
            bool runningModelDestroyed = (this.GetEngine().f() == ProcessState.Invalid || this.GetEngine().f() == ProcessState.Unsigned);  // do this check before setup

            // Passes the computed flag to the engine's A together with null. The status refresh
            // follows, so the text reflects the state after that call.
            this.GetEngine().A(enableReturnMenu, null);

            // Update the Status Text based on the state of the object
            // This also ensures the status is set when the license is aquired but otherwise hasn't changes the state of this object.
            this.ShowNotification();

            // When the engine has left Invalid or Unsigned during this update and no project is
            // open, a new project is created with NewProject(null). For example, Unsigned before
            // and Ok after triggers it. If the state was already valid, or a project exists,
            // nothing happens.
            if (runningModelDestroyed && this.GetEngine().f() != ProcessState.Invalid && this.GetEngine().f() != ProcessState.Unsigned &&
                this.GetProjectContext().A() == null) {
                this.NewProject(null);
            }
        }

        void UpdateStopCommandState(CommandItem command) {
            // Stop is enabled for the Invalid, Ok and Unsigned engine states and for no other.
            // Visibility copies the enabled flag read back from the command, so the item is hidden
            // whenever it cannot be used.
            command.SetEnabled(this.GetEngine().f() == ProcessState.Invalid ||
                this.GetEngine().f() == ProcessState.Ok ||
                this.GetEngine().f() == ProcessState.Unsigned);
            command.SetVisible(command.IsEnabled());
        }

        /// <summary>
        /// Recomputes the license warning into searchText and displayDefaults. Both are cleared
        /// first, so a null host or StaticViewContainer, or a default or Invalid engine state,
        /// leaves no message at Option0 priority.
        /// </summary>
        private void UpdateLicenseStatus() {
            // Reset what we will set now
            this.searchText = null;
            this.displayDefaults = NotificationKind.Option0;

            if(this.host != null && this.host.StaticViewContainer != null &&
                this.GetEngine().f() != default(ProcessState) && this.GetEngine().f() != ProcessState.Invalid) {
                DateTime expiration = this.GetEngine().L();
                // When K() is true, the expired message is chosen if the expiration date is
                // already past, and the not-started message otherwise. Both use Option4 and then
                // end the method through the early return below.
                if(this.GetEngine().K()) {
                    // license can expire while running, so set the priority here before we do comparison
                    if(DateTime.Now > expiration) {
                        this.searchText = string.Format(LocalizedStrings.LicensingLicenseExpiredMessage(), expiration.ToShortDateString());
                    }
                    else {
                        this.searchText = string.Format(LocalizedStrings.LicensingLicenseNotStartedMessage());
                    }
                    this.displayDefaults = NotificationKind.Option4;
                }
                else if (expiration != DateTime.MinValue && expiration != DateTime.MaxValue) {
                    // Some types don't expire so don't warn on those
                    int days = this.DaysUntil(expiration);
                    // Only dates within 60 days produce a license message, and expiration values
                    // of MinValue or MaxValue never reach here. A date already past gives a
                    // negative day count, which also passes this test.
                    if(days <= 60) {
                        bool isRoamedLicense = this.GetEngine().a().IsRoamedLicense;
                        // Special message for roaming licenses
                        if(isRoamedLicense) {
                            // ExactDaysUntil returns fractional days, and truncating to one
                            // decimal turns 3.47 into 34.7, then 34, then 3.4. That value is what
                            // the roaming message shows alongside the date.
                            double hours = this.ExactDaysUntil(expiration);
                            hours = Math.Truncate(hours * 10) / 10;
                            this.searchText = string.Format(LocalizedStrings.LicensingRoamEndingMessage(), expiration.ToShortDateString(), hours);
                        }
                        else {
                            this.searchText = string.Format(LocalizedStrings.LicensingLicenseExpiringMessage(), expiration.ToShortDateString(), days);
                        }
                        // Only set warning priority if not roaming license.
                        if(!isRoamedLicense) {
                            // Non-roamed licenses get Option4 at 30 days or fewer and Option3 from
                            // 31 to 60. Roamed licenses keep Option0 even though their message is
                            // set. For example, 45 days on a non-roamed license gives the expiring
                            // message at Option3.
                            if(days <= 30) {
                                this.displayDefaults = NotificationKind.Option4;
                            }
                            else {
                                this.displayDefaults = NotificationKind.Option3;
                            }
                        }
                    }
                }
                // If a notification was set, return. Otherwises we will keep looking.
                if(this.searchText != null) {
                    // Any license message takes precedence over maintenance. A license more than
                    // 60 days out, or one that never expires, leaves searchText null and falls
                    // through to the maintenance date.
                    return;
                }
                // Get maintenance expiration
                expiration = this.GetEngine().l();
                // If not defined, no need to warn
                if(expiration == DateTime.MinValue) {
                    return;
                }
                // If license is expired due to maintenance expiration, message is different
                if(DateTime.Now > expiration) {
                    // A past maintenance date reports the expired message at Option4 and stops.
                    this.searchText = string.Format(LocalizedStrings.LicensingMaintenanceExpiredMessage(), expiration.ToShortDateString());
                    this.displayDefaults = NotificationKind.Option4;
                    return;
                }
                int iDaysMaintenance = this.DaysUntil(expiration);
                // Show if less than 2 months otherwise ignore
                if(iDaysMaintenance <= 60) {
                    this.searchText = string.Format(LocalizedStrings.LicensingMaintenanceExpiringMessage(), expiration.ToShortDateString(), iDaysMaintenance);
                    if(iDaysMaintenance <= 30) {
                        this.displayDefaults = NotificationKind.Option3;
                    }
                }
            }
        }

        /// <summary>
        /// Whole days left, rounded down. A date 10.7 days ahead gives 10, and a date 0.3 days past
        /// gives -1, because Floor rounds toward negative infinity.
        /// </summary>
        private int DaysUntil(DateTime expirationDate) {
            return (int) Math.Floor((expirationDate - DateTime.Now).TotalDays);
        }

        /// <summary>
        /// Unrounded days, used only by the roaming message, which truncates the value to one
        /// decimal itself.
        /// </summary>
        private double ExactDaysUntil(DateTime expirationDate) {
            return (expirationDate - DateTime.Now).TotalDays;
        }
        #endregion

        /// <summary>
        /// Always returns true; no state of this controller affects it.
        /// </summary>
        internal bool IsEnabled() {
            return true;
        }

        /// <summary>
        /// Opens the application-settings dialog over a copy of the stored settings. Every field is
        /// copied out of host.AppSettingsStorage, and the user edits the copy. Only when
        /// PromptWithCategorizedObject returns true is each field copied back, so a declined prompt
        /// changes nothing stored. A new setting has to be added to both copy blocks, or its edited
        /// value is never written back to storage.
        /// </summary>
        public void SaveApplicationSettings(CommandItem command) {

            //Provide an ApplicationSettings object to prompt with
            if(this.host != null) {
                // With a null host or null storage, the command does nothing.
                IAppSettings applicationSettings = this.host.AppSettingsStorage;
                if(applicationSettings != null) {
                    ApplicationSettings settings = new ApplicationSettings();
                    // A Cancelled engine state swaps in ApplicationSettingsInternal, which derives
                    // from ApplicationSettings since it is assigned to the same variable. The
                    // field copying below treats both the same way.
                    if(this.GetEngine().f() == ProcessState.Cancelled) {
                        settings = new ApplicationSettingsInternal();
                    }

                    settings.GraphicsType = applicationSettings.GraphicsType;
                    settings.GraphicsRenderingDevice = applicationSettings.GraphicsRenderingDevice;
                    settings.CompressedTextureHardwareSupport = applicationSettings.CompressedTextureHardwareSupport;
                    settings.HardwareInstancingDrawSupport = applicationSettings.HardwareInstancingDrawSupport;
                    // Two names differ between the objects. AntiAliasedSupport here pairs with
                    // storage's AntiAliasingSupport, and DorvetecPortalURL below pairs with
                    // DefaultPublishResultsUrl; the write-back keeps the same pairing.
                    settings.AntiAliasedSupport = applicationSettings.AntiAliasingSupport;
                    settings.HardwareSkeletalAnimationSupport = applicationSettings.HardwareSkeletalAnimationSupport;
                    settings.LoadStandardLibrary = applicationSettings.LoadStandardLibrary;
                    settings.LoadFlowLibrary = applicationSettings.LoadFlowLibrary;
                    settings.LoadExtrasLibrary = applicationSettings.LoadExtrasLibrary;
                    settings.AdditionalLibrariesToLoad = applicationSettings.AdditionalLibrariesToLoad;
                    settings.ReplicationRunnerAddresses = applicationSettings.ReplicationRunnerAddresses;
                    settings.ScenarioGeneratorMaxScenarios = applicationSettings.ScenarioGeneratorMaxScenarios;
                    settings.ShowVersionInTitleBar = applicationSettings.ShowVersionInTitleBar;
                    settings.RestoreDockingWindowLocations = applicationSettings.RestoreDockingWindowLocations;
                    settings.ActAsScheduling = applicationSettings.ActAsScheduling;
                    settings.DisplayDeprecatedSteps = applicationSettings.DisplayDeprecatedSteps;
                    settings.DisplayDeprecatedProperties = applicationSettings.DisplayDeprecatedProperties;
                    settings.DisplayDeprecatedObjectOrElementTypes = applicationSettings.DisplayDeprecatedObjectOrElementTypes;
                    settings.AllowAddinsToCreatePropertiesWithInvalidNames = applicationSettings.AllowAddinsToCreatePropertiesWithInvalidNames;
                    settings.ShowObsoleteTableBindings = applicationSettings.ShowObsoleteTableBindings;
                    settings.ShowObsoleteDesignAddIns = applicationSettings.ShowObsoleteDesignAddIns;
                    settings.MinutesBetweenAutoRecoverySave = applicationSettings.MinutesBetweenAutoRecoverySave;
                    settings.SaveAutoRecoveryBeforeRun = applicationSettings.SaveAutoRecoveryBeforeRun;
                    settings.DorvetecPortalURL = applicationSettings.DefaultPublishResultsUrl;
                    settings.FontScalePercent = applicationSettings.FontScalePercent;
                    settings.CacheDashboardDatasources = applicationSettings.CacheDashboardDatasources;
                    settings.PythonIDEPath = applicationSettings.PythonIDEPath;
                    settings.PythonIDEArgs = applicationSettings.PythonIDEArgs;
                    settings.PythonDebuggingPort = applicationSettings.PythonDebuggingPort;
                    settings.ArcGISTokenUrl = applicationSettings.ArcGISTokenUrl;
                    settings.ArcGISUseAuthentication = applicationSettings.ArcGISUseAuthentication;
                    settings.ArcGISFindAddressCandidatesUrl = applicationSettings.ArcGISFindAddressCandidatesUrl;
                    settings.ArcGISSolveUrl = applicationSettings.ArcGISSolveUrl;
                    settings.ArcGISSuggestUrl = applicationSettings.ArcGISSuggestUrl;
                    settings.ArcGISWorldStreetMapUrl = applicationSettings.ArcGISWorldStreetMapUrl;
                    settings.ArcGISWorldImageryUrl = applicationSettings.ArcGISWorldImageryUrl;
                    // The values written back are read from the same settings object passed to the
                    // prompt; a false result skips the write-back and all the refresh calls.
                    if(this.host.PromptWithCategorizedObject(settings, LocalizedStrings.ApplicationSettingsTitle(), LocalizedStrings.ApplicationSettingsHint())) {
                        applicationSettings.GraphicsType = settings.GraphicsType;
                        applicationSettings.GraphicsRenderingDevice = settings.GraphicsRenderingDevice;
                        applicationSettings.CompressedTextureHardwareSupport = settings.CompressedTextureHardwareSupport;
                        applicationSettings.HardwareInstancingDrawSupport = settings.HardwareInstancingDrawSupport;
                        applicationSettings.AntiAliasingSupport = settings.AntiAliasedSupport;
                        applicationSettings.HardwareSkeletalAnimationSupport = settings.HardwareSkeletalAnimationSupport;
                        applicationSettings.LoadStandardLibrary = settings.LoadStandardLibrary;
                        applicationSettings.LoadFlowLibrary = settings.LoadFlowLibrary;
                        applicationSettings.LoadExtrasLibrary = settings.LoadExtrasLibrary;
                        applicationSettings.AdditionalLibrariesToLoad = settings.AdditionalLibrariesToLoad;
                        applicationSettings.ReplicationRunnerAddresses = settings.ReplicationRunnerAddresses;
                        applicationSettings.ScenarioGeneratorMaxScenarios = settings.ScenarioGeneratorMaxScenarios;
                        applicationSettings.ShowVersionInTitleBar = settings.ShowVersionInTitleBar;
                        applicationSettings.RestoreDockingWindowLocations = settings.RestoreDockingWindowLocations;
                        applicationSettings.ActAsScheduling = settings.ActAsScheduling;
                        applicationSettings.DisplayDeprecatedSteps = settings.DisplayDeprecatedSteps;
                        applicationSettings.DisplayDeprecatedProperties = settings.DisplayDeprecatedProperties;
                        applicationSettings.DisplayDeprecatedObjectOrElementTypes = settings.DisplayDeprecatedObjectOrElementTypes;
                        applicationSettings.AllowAddinsToCreatePropertiesWithInvalidNames = settings.AllowAddinsToCreatePropertiesWithInvalidNames;
                        applicationSettings.ShowObsoleteTableBindings = settings.ShowObsoleteTableBindings;
                        applicationSettings.ShowObsoleteDesignAddIns = settings.ShowObsoleteDesignAddIns;
                        applicationSettings.MinutesBetweenAutoRecoverySave = settings.MinutesBetweenAutoRecoverySave;
                        applicationSettings.SaveAutoRecoveryBeforeRun = settings.SaveAutoRecoveryBeforeRun;
                        applicationSettings.DefaultPublishResultsUrl = settings.DorvetecPortalURL;
                        applicationSettings.FontScalePercent = settings.FontScalePercent;
                        applicationSettings.CacheDashboardDatasources = settings.CacheDashboardDatasources;
                        applicationSettings.PythonIDEPath = settings.PythonIDEPath;
                        applicationSettings.PythonIDEArgs = settings.PythonIDEArgs;
                        applicationSettings.PythonDebuggingPort = settings.PythonDebuggingPort;
                        applicationSettings.ArcGISTokenUrl = settings.ArcGISTokenUrl;
                        applicationSettings.ArcGISUseAuthentication = settings.ArcGISUseAuthentication;
                        applicationSettings.ArcGISFindAddressCandidatesUrl = settings.ArcGISFindAddressCandidatesUrl;
                        applicationSettings.ArcGISSolveUrl = settings.ArcGISSolveUrl;
                        applicationSettings.ArcGISSuggestUrl = settings.ArcGISSuggestUrl;
                        applicationSettings.ArcGISWorldStreetMapUrl = settings.ArcGISWorldStreetMapUrl;
                        applicationSettings.ArcGISWorldImageryUrl = settings.ArcGISWorldImageryUrl;

                        // Now update replication addresses and ArcGIS Urls.
                        AddInLoader.ReplicationRunnerRegistry.SetAddresses(applicationSettings.ReplicationRunnerAddresses);
                        // These calls come after the write-back, so the registry receives the
                        // addresses just stored and the map providers get the street-map and
                        // imagery URLs the user accepted. OnSettingsChanged is raised last, after
                        // every value is in place.
                        MapProviders.LoadProviders(settings.ArcGISWorldStreetMapUrl, settings.ArcGISWorldImageryUrl);
                        this.GetViewFactory().OnSettingsChanged();
                    }
                }

            }
        }

        /// <summary>
        /// The Manage Licenses command: the licence screen over the licence manager the licence
        /// gate handed over (activation keys, the licence server, roaming); the licence status is
        /// shown anew once it closes. Without a licence manager there is nothing to manage.
        /// </summary>
        void ManageLicenses(CommandItem command) {
            // The pattern match opens the screen only when GetLicense returns a
            // Timeline.LicenseManager; any other result, null included, skips the whole command.
            // The using block disposes the form once ShowDialog returns, and OnStateChanged then
            // fires with this controller as sender.
            if(this.GetEngine().GetLicense() is Timeline.LicenseManager manager) {
                using(var screen = new App.Interop.LicenseManagementForm(manager, null)) {
                    screen.ShowDialog();
                }
                this.OnStateChanged(this, EventArgs.Empty);
            }
        }

        #region License Utility Functions

        // The extra entropy the stored secrets were protected with is not part of the source;
        // none is used, so DPAPI protects them with the user's key alone.
        private static readonly byte[] EncodedReportKey = null;

        /// <summary>
        /// Encodes text as Base64 of its UTF-8 bytes, protecting them first with DPAPI under the
        /// current user's scope when running on Windows. Null, empty or whitespace-only input
        /// returns null. On other platforms the bytes are encoded unchanged, so the text is
        /// recovered by Base64 decoding alone.
        /// </summary>
        public static string ProtectValue(string plainText) {
            if(string.IsNullOrWhiteSpace(plainText)) {
                return null;
            }

            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            byte[] encryptedBytes = plainBytes;
            if(OperatingSystem.IsWindows()) {
                encryptedBytes = System.Security.Cryptography.ProtectedData.Protect(plainBytes, EncodedReportKey, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            }
            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Reverses ProtectValue, and blank input returns null. Text that is not valid Base64 makes
        /// Convert.FromBase64String throw a FormatException. On Windows, ProtectedData.Unprotect
        /// throws a CryptographicException for data protected under another user's key.
        /// </summary>
        private static string UnprotectValue(string encryptedBase64) {
            if(string.IsNullOrWhiteSpace(encryptedBase64)) {
                return null;
            }

            byte[] encryptedBytes = Convert.FromBase64String(encryptedBase64);
            byte[] plainBytes = encryptedBytes;
            if(OperatingSystem.IsWindows()) {
                plainBytes = System.Security.Cryptography.ProtectedData.Unprotect(encryptedBytes, EncodedReportKey, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            }
            return Encoding.UTF8.GetString(plainBytes);
        }
        #endregion

        /// <summary>
        /// Fills, only on Windows, the five icon fields that UpdateIconCommandState shows;
        /// elsewhere the fields keep whatever values they already had. The mapping is: iconOpen
        /// gets StatusRun, iconSave gets StatusPause, iconRun gets StatusBreakpoint, iconQuaternary
        /// gets StatusStop and iconPause gets StatusEndOfRun.
        /// </summary>
        private void LoadStandardIcons() {
            if(OperatingSystem.IsWindows()) {
                this.iconOpen = LocalizedStrings.StatusRun;
                this.iconSave = LocalizedStrings.StatusPause;
                this.iconRun = LocalizedStrings.StatusBreakpoint;
                this.iconQuaternary = LocalizedStrings.StatusStop;
                this.iconPause = LocalizedStrings.StatusEndOfRun;
            }
        }

        void UpdateIconCommandState(CommandItem command) {

            // An active run takes precedence over the active experiment. With neither, the state
            // stays Member4, which shows the stop icon and the stopped label below.
            ReplicationState viewType = ReplicationState.Member4;
            if(this.ActiveRun != null) {
                viewType = this.ActiveRun.GetRunState();
            }
            else if(this.GetActiveExperiment() != null) {
                viewType = this.GetActiveExperiment().RunStatus();
            }
            // Each handled state sets a two-element array, icon first and label second. Member0
            // and Member1 share iconOpen with the initializing and running labels. Any state not
            // listed returns without touching the command, so its previous icon and text remain.
            switch(viewType) {
                case ReplicationState.Member0:
                    command.SetCurrentValue(new object[] {
                        this.iconOpen,
                        LocalizedStrings.StatusInitializingStr});
                    break;
                case ReplicationState.Member1:
                    command.SetCurrentValue(new object[] {
                        this.iconOpen,
                        LocalizedStrings.StatusRunStr});
                    break;
                case ReplicationState.Member2:
                    command.SetCurrentValue(new object[] {
                        this.iconSave,
                        LocalizedStrings.StatusPauseStr});
                    break;
                case ReplicationState.Member3:
                    command.SetCurrentValue(new object[] {
                        this.iconRun,
                        LocalizedStrings.StatusBreakpointStr});
                    break;
                case ReplicationState.Member4:
                    command.SetCurrentValue(new object[] {
                        this.iconQuaternary,
                        LocalizedStrings.StatusStoppedStr});
                    break;
                case ReplicationState.Member5:
                    command.SetCurrentValue(new object[] {
                        this.iconPause,
                        LocalizedStrings.StatusEndOfRunStr});
                    break;
                default:
                    return;
            }
        }

        void UpdateRunTimeCommandState(CommandItem command) {

            // The clock is shown only for an active run whose simulated time is not NaN and whose
            // run mode is not GenerateNeuralNetworkTrainingData. A null ActiveModel makes ?.
            // produce null, which differs from that mode, so the clock still shows. Every other
            // case hides the item and clears its value to an empty string.
            if(this.ActiveRun != null && !double.IsNaN(this.ActiveRun.GetSimulatedTime())) {
                if(this.ActiveRun.ActiveModel?.GetRunMode() != ExperimentRunner.RunMode.GenerateNeuralNetworkTrainingData) {
                    command.SetVisible(true);

                    double timeAdvanceTime = 0;
                    string timeAdvanceUnits = "Hours";
                    if(this.ActiveRun.GetSettings() != null) {
                        // With run settings, the base-unit simulated time is converted into the
                        // settings' time unit by index and labelled with its status units. Without
                        // settings, the raw base value is shown under the literal label Hours.
                        // ToString("F") gives fixed-point text with the culture's default
                        // decimals, for example 7.5 as 7.50 where that default is two.
                        timeAdvanceTime = UnitConverter.ConvertFromBase(UnitType.Time, this.ActiveRun.GetSettings().GetTimeUnitIndex(), (IUnitFilterSource)this.ActiveRun.UnitConversions, this.ActiveRun.GetSimulatedTime());
                        timeAdvanceUnits = this.ActiveRun.GetSettings().GetStatusTimeUnits();
                    }
                    else {
                        timeAdvanceTime = this.ActiveRun.GetSimulatedTime();
                    }
                    command.SetCurrentValue(string.Format(LocalizedStrings.StatusTimeDateDisplayStr,
                        timeAdvanceTime.ToString("F"),
                        timeAdvanceUnits,
                        this.ActiveRun.GetRunStartTime().ToLongDateString(),
                        this.ActiveRun.GetRunStartTime().ToLongTimeString()));
                    return;
                }
            }
            command.SetVisible(false);
            command.SetCurrentValue(string.Empty);
        }

        /// <summary>
        /// A finite progress ratio from an active run whose Be() is true is shown as a whole
        /// percentage, truncated, so 0.425 gives 42. Otherwise a running experiment's Progress() is
        /// shown the same way. With neither, the item is hidden and disabled. A positive-infinite
        /// ratio is left to UpdateCompletionCommandState.
        /// </summary>
        void UpdateProgressCommandState(CommandItem command) {
            // Use current application if there
            if(this.ActiveRun != null && this.ActiveRun.Be() && !float.IsPositiveInfinity(this.ActiveRun.GetProgressRatio())) {
                command.SetVisible(true);
                command.SetEnabled(true);
                command.SetCurrentValue((int)(this.ActiveRun.GetProgressRatio() * 100));
            }
            else if (this.GetActiveExperiment() != null && this.GetActiveExperiment().IsRunning()) {
                command.SetVisible(true);
                command.SetEnabled(true);
                command.SetCurrentValue((int)(this.GetActiveExperiment().Progress() * 100));
            }
            else {
                command.SetEnabled(false);
                command.SetVisible(false);
            }

        }

        /// <summary>
        /// The interactive results' status label (the results grid's and the interactive logs'):
        /// shown, with the reason, while the active run's interactive results are out of date
        /// (InteractiveStaleReason: the model changed since the run that made them).
        /// </summary>
        void UpdateInteractiveResultsStatus(CommandItem command) {
            // A null InteractiveStaleReason hides and disables the label and sets an empty value.
            // Any non-null reason shows the label with that text.
            string reason = this.ActiveRun?.InteractiveStaleReason;
            command.SetVisible(reason != null);
            command.SetEnabled(reason != null);
            command.SetCurrentValue(reason ?? string.Empty);
        }

        void UpdateCompletionCommandState(CommandItem command) {
            // Counterpart of UpdateProgressCommandState: shown only when the active run's Be() is
            // true and its ratio is positive infinity. The value is 1 once IsRunEnding() is true
            // and 0 before that. A finite ratio or no active run hides the item.
            if(this.ActiveRun != null && this.ActiveRun.Be() && float.IsPositiveInfinity(this.ActiveRun.GetProgressRatio())) {
                command.SetVisible(true);
                command.SetEnabled(true);
                if(this.ActiveRun.IsRunEnding()) {
                    command.SetCurrentValue(1);
                }
                else {
                    command.SetCurrentValue(0);
                }
            }
            else {
                command.SetEnabled(false);
                command.SetVisible(false);
            }
        }

        /// <summary>
        /// The plan results' status label: shown, with the reason, while the active run's plan
        /// results are out of date (its planning or data revision changed since the plan run).
        /// </summary>
        void UpdatePlanResultsStatus(CommandItem command) {
            // Same shape as the interactive label but keyed on StaleReason; null hides and
            // disables the label and clears its value.
            string reason = this.ActiveRun?.StaleReason;
            command.SetVisible(reason != null);
            command.SetEnabled(reason != null);
            command.SetCurrentValue(reason ?? string.Empty);
        }

        /// <summary>
        /// The experiment results' status label (the response, results grid and input sensitivity
        /// views'): shown, with each such scenario and its status, while scenarios of the active
        /// experiment hold results their run left stale (IsResultsStale: the run was ended early).
        /// </summary>
        void UpdateExperimentResultsStatus(CommandItem command) {
            // Builds one "Name (StatusWrapper)" entry per stale scenario, in the order
            // GetScenarios() yields them, joined with ", " (for example "A (s1), B (s2)"). With no
            // active experiment or no stale scenario, the list stays empty and the label is
            // hidden, disabled and set to an empty string.
            List<string> stale = new List<string>();
            if (this.GetActiveExperiment() != null) {
                foreach (ExperimentScenario scenario in this.GetActiveExperiment().GetScenarios()) {
                    if (scenario.IsResultsStale) {
                        stale.Add(scenario.Name + " (" + scenario.StatusWrapper + ")");
                    }
                }
            }
            command.SetVisible(stale.Count > 0);
            command.SetEnabled(stale.Count > 0);
            command.SetCurrentValue(string.Join(", ", stale));
        }

        void UpdateProgressIndicator(CommandItem command) {
            // A fresh PercentageSetting is built on every call and always assigned at the end.
            // When nothing is running, the command receives it with whatever percent and mode its
            // constructor sets.
            PercentageSetting pbData = new PercentageSetting();
            // Use current ai application if there
            if(this.ActiveRun != null && this.ActiveRun.Be()) {
                // A positive-infinite ratio switches the mode to Indeterminate only once the run
                // is ending; before that, the mode keeps its initial value and no percent is set.
                if(float.IsPositiveInfinity(this.ActiveRun.GetProgressRatio())) {
                    if(this.ActiveRun.IsRunEnding()) {
                        pbData.SetMode(DisplayMode.Indeterminate);
                    }
                }
                else {
                    float pct = this.ActiveRun.GetProgressRatio();
                    if(float.IsNaN(pct)) {
                        // This should never be NaN if not Infinity, but checking anyway to avoid exception in conversion below.
                        pbData.SetPercent(0);
                    }
                    else {
                        // The cast truncates, so 0.999 gives 99 and stays Running, while exactly
                        // 1.0 gives 100 and switches to Complete through the test below.
                        pbData.SetPercent((int)(pct * 100));
                    }
                    // Reaching 100 percent switches to the Complete mode even if the run has not
                    // reported ending.
                    if(this.ActiveRun.IsRunEnding() || pbData.GetPercent() == 100) {
                        pbData.SetMode(DisplayMode.Complete);
                    }
                    else {
                        pbData.SetMode(DisplayMode.Running);
                    }
                }
            }
            else if (this.GetActiveExperiment() != null) {
                // For an experiment, pending runs take priority and select Paused. Otherwise,
                // IsRunning() being true or a value of 100 selects Complete. Only the remaining
                // case, not running and below 100, selects Running.
                pbData.SetPercent((int)(this.GetActiveExperiment().Progress() * 100));
                if(this.GetActiveExperiment().HasPendingRuns()) {
                    pbData.SetMode(DisplayMode.Paused);
                }
                else if(this.GetActiveExperiment().IsRunning() || pbData.GetPercent() == 100) {
                    pbData.SetMode(DisplayMode.Complete);
                }
                else {
                    pbData.SetMode(DisplayMode.Running);
                }
            }

            command.SetCurrentValue(pbData);
        }
        #region Timer Event
        /// <summary>
        /// Refreshes the cached text at most once a second, measured from lastActivity; between
        /// refreshes it returns gcStatusText unchanged. GC.GetTotalMemory(false) reads the managed
        /// heap size without forcing a collection. Humanizer renders byte counts as readable sizes,
        /// for example 1,572,864 bytes as 1.5 MB.
        /// </summary>
        private string MemoryUsageText() {
            // Every second update allocated memory
            if(DateTime.Now - this.lastActivity > TimeSpan.FromSeconds(1)) {
                this.gcStatusText = $"GC: {GC.GetTotalMemory(false).Bytes().Humanize()}, Process: {Process.GetCurrentProcess().PrivateMemorySize64.Bytes().Humanize()}";
                this.lastActivity = DateTime.Now;
            }

            return this.gcStatusText;
        }

        #endregion

        void UpdateTitleCommandState(CommandItem command) {
            // HUX's Description() becomes the title unless the view factory's e() returns true, in
            // which case LocalizedStrings.KP() replaces it.
            string result = this.GetProjectContext().HUX.Description();
            if(this.GetViewFactory().e()) {
                result = LocalizedStrings.KP();
            }
            command.SetCurrentValue(result);
        }

        private void ShowInformationMessage(CommandItem command) {
            // Shows the output buffer's StatusMessageDetail only in the Cancelled engine state,
            // and only when both outputBuffer and host are non-null; otherwise nothing happens.
            if(this.GetEngine().f() == ProcessState.Cancelled) {
                if(this.outputBuffer != null && this.host != null) {
                    this.host.NotifyInformation(this.outputBuffer.StatusMessageDetail, false);
                }

            }
        }

        /// <summary>
        /// Returns the models list view only while activeViewKey is non-null and equals the key the
        /// primary view host gives for ProjectViewType.Models; otherwise it returns null. The other
        /// Active...View getters below follow the same rule for their own view types and host
        /// fields.
        /// </summary>
        private ModelListView ActiveModelView2() {
            if(this.activeViewKey != null && this.GetPrimaryViewHost() != null && this.activeViewKey == this.GetPrimaryViewHost().A(ProjectViewType.Models)) {
                return this.GetPrimaryViewHost().cky;
            }
            return null;
        }

        void UpdateModelViewEnabled(CommandItem command) {
            // Need to initialize to false, if not in modeling project
            // first for comparisons below.
            command.SetEnabled(false);
            // Enabled only while the models view is active and the engine's V() returns true.
            if(ActiveModelView2() != null && this.GetEngine().V()) {
                command.SetEnabled(true);
            }
        }

        void UpdateModelViewHasItem(CommandItem command) {
            // Need to initialize to false, if not in modeling project
            // first for comparisons below.
            command.SetEnabled(false);
            // Enabled when the models view is active and its ad() is non-null. The state methods
            // below start from this result and narrow it further.
            if(ActiveModelView2() != null && ActiveModelView2().ad() != null) {
                command.SetEnabled(true);
            }
        }

        /// <summary>
        /// Calls OpenSelected on the models view; when another view is active, nothing happens.
        /// </summary>
        void RunModelView(CommandItem command) {
            ModelListView layoutControl = this.ActiveModelView2();
            if(layoutControl != null) {
                layoutControl.OpenSelected();
            }
        }

        /// <summary>
        /// Calls DeleteSelected on the models view when it is active.
        /// </summary>
        void ShowModelViewDetails(CommandItem command) {
            ModelListView layoutControl = this.ActiveModelView2();
            if(layoutControl != null) {
                layoutControl.DeleteSelected();
            }
        }

        /// <summary>
        /// Builds on UpdateModelViewHasItem: an enabled result is narrowed to the selected item,
        /// taken as an ExperimentRunner, not being editable. The V() check comes last, so a false
        /// V() hides the item entirely and overrides everything set before it.
        /// </summary>
        void UpdateModelViewCheckedState(CommandItem command) {
            command.SetAvailable(true);
            this.UpdateModelViewHasItem(command);
            if(command.IsEnabled()) {
                command.SetEnabled(!(this.ActiveModelView2().ad().Item as ExperimentRunner).IsEditable());
            }
            if(this.GetEngine().V() == false) {
                command.SetAvailable(false);
                command.SetVisible(false);
                command.SetEnabled(false);
            }
        }

        /// <summary>
        /// Calls RenameSelected on the models view when it is active.
        /// </summary>
        void ResetModelView(CommandItem command) {
            ModelListView layoutControl = this.ActiveModelView2();
            if(layoutControl != null) {
                layoutControl.RenameSelected();
            }
        }

        /// <summary>
        /// Mirror of the checked-state update with the opposite test: enabled when the selected
        /// item is editable. While V() is true and an item is selected, exactly one of this item
        /// and the checked-state item is enabled.
        /// </summary>
        void UpdateModelViewFlagState(CommandItem command) {
            command.SetAvailable(true);
            this.UpdateModelViewHasItem(command);
            if(command.IsEnabled()) {
                command.SetEnabled((this.ActiveModelView2().ad().Item as ExperimentRunner).IsEditable());
            }
            if(this.GetEngine().V() == false) {
                command.SetAvailable(false);
                command.SetVisible(false);
                command.SetEnabled(false);
            }
        }

        /// <summary>
        /// Calls ClearSelected on the models view when it is active.
        /// </summary>
        void ExecuteModelViewM(CommandItem command) {
            ModelListView layoutControl = this.ActiveModelView2();
            if(layoutControl != null) {
                layoutControl.ClearSelected();
            }
        }

        /// <summary>
        /// Uses the same not-editable test as the checked-state update. It is hidden when either
        /// V() or BO() on the engine returns false.
        /// </summary>
        void UpdateModelViewLockState(CommandItem command) {
            command.SetAvailable(true);
            this.UpdateModelViewHasItem(command);
            if(command.IsEnabled()) {
                command.SetEnabled(!(this.ActiveModelView2().ad().Item as ExperimentRunner).IsEditable());
            }
            if(this.GetEngine().V() == false || this.GetEngine().BO() == false) {
                command.SetAvailable(false);
                command.SetVisible(false);
                command.SetEnabled(false);
            }
        }

        /// <summary>
        /// Calls EditProtectedView on the models view when it is active.
        /// </summary>
        void ExecuteModelViewN(CommandItem command) {
            ModelListView layoutControl = this.ActiveModelView2();
            if(layoutControl != null) {
                layoutControl.EditProtectedView();
            }
        }

        /// <summary>
        /// When V() is true, the enabled flag follows UpdateModelViewHasItem, and visibility is not
        /// touched on that path. When V() is false, availability, visibility and enabled are all
        /// cleared.
        /// </summary>
        void UpdateModelViewVisibility(CommandItem command) {
            command.SetAvailable(true);
            if(this.GetEngine().V()) {
                this.UpdateModelViewHasItem(command);
            }
            else {
                command.SetAvailable(false);
                command.SetVisible(false);
                command.SetEnabled(false);
            }
        }

        /// <summary>
        /// Calls ShowSelectedDetails on the models view when it is active.
        /// </summary>
        void ExecuteModelViewO(CommandItem command) {
            ModelListView layoutControl = this.ActiveModelView2();
            if(layoutControl != null) {
                layoutControl.ShowSelectedDetails();
            }
        }

        void UpdateLibraryCommandState(CommandItem command) {
            command.SetAvailable(true);
            command.SetEnabled(false);
            // Enabled only when the context's A() and its bd() are non-null and bd() reports at
            // least one library. A false V() then hides the item regardless.
            if(this.GetProjectContext().A() != null
                && this.GetProjectContext().A().bd() != null
                && this.GetProjectContext().A().bd().NumberOfLibraries > 0) {
                command.SetEnabled(true);
            }

            if(this.GetEngine().V() == false) {
                command.SetAvailable(false);
                command.SetVisible(false);
                command.SetEnabled(false);
            }
        }

        /// <summary>
        /// Builds the submenu for the three library choose commands. It adds one CommandMenuItem
        /// per available object of every non-internal library, carrying the object's name,
        /// DragDropID, description and icon. Each choose command is mapped to its concrete
        /// counterpart, and any other command yields DorvetecCommand.None for every item. An empty
        /// result is returned as null rather than as an empty list.
        /// </summary>
        private object GetLibraryCommandItems(CommandItem command) {
            if(this.GetProjectContext().A() != null &&
                this.GetProjectContext().A().bd().NumberOfLibraries > 0) {
                var scts = new List<IMenuItem>();
                ILibraryCollection libs = this.GetProjectContext().A().bd();
                for(int i = 0; i < libs.NumberOfLibraries; i++) {
                    ILibrary2 lib = libs[i];
                    if(lib.IsInternal) {
                        // Skip internal libraries (Standard, etc.)
                        continue;
                    }
                    // Only objects whose Available is true become items. Internal libraries are
                    // skipped whole before their objects are examined.
                    foreach(IExternalObject elementType in lib.Objects) {
                        if(elementType.Available) {
                            Dorvetec.Subdermal.DorvetecCommand cmd = Dorvetec.Subdermal.DorvetecCommand.None;
                            switch(command.GetCommand()) {
                                case Dorvetec.Subdermal.DorvetecCommand.ChooseSubclassModelFromLibrary:
                                    cmd = Dorvetec.Subdermal.DorvetecCommand.SubclassModelFromLibrary;
                                    break;
                                case Dorvetec.Subdermal.DorvetecCommand.ChooseCopyModelFromLibrary:
                                    cmd = Dorvetec.Subdermal.DorvetecCommand.CopyModelFromLibrary;
                                    break;
                                case Dorvetec.Subdermal.DorvetecCommand.ChooseCopyModelFromLibraryForModification:
                                    cmd = Dorvetec.Subdermal.DorvetecCommand.CopyModelFromLibraryForModification;
                                    break;
                            }
                            scts.Add(new CommandMenuItem(elementType.Name, cmd, elementType.DragDropID, elementType.Description, elementType.Icon));
                        }
                    }
                }
                if(scts.Count > 0) {
                    return scts;
                }
            }
            return null;
        }

        bool IsViewEditable(App.Facility.FacilityModel view) {
            // A library's model is subclassed unless its run is going (IsReadOnly reads the
            // model's parse option for element functions, not whether it may be subclassed).
            return view.Runtime == null || !view.Runtime.IsRunning();
        }

        /// <summary>
        /// Library-model predicate passed as a LibraryModelCheck delegate; it accepts a model when
        /// its IsEnabled() is true.
        /// </summary>
        bool IsViewSelectable(App.Facility.FacilityModel view) {
            return view.IsEnabled();
        }

        /// <summary>
        /// Library-model predicate that accepts a model unless its IsHidden() is true.
        /// </summary>
        bool IsViewVisible(App.Facility.FacilityModel view) {
            return !view.IsHidden();
        }

        /// <summary>
        /// Clones the library model named by the command's current value, through the context's A
        /// with IsViewEditable as the filter. The from and to values from GetCurrentView are taken
        /// before the model is added and are passed to Record with the AddModelAction. When no
        /// clone comes back, nothing is recorded.
        /// </summary>
        void AddModelFromLibrary(CommandItem command) {
            object from, to;
            this.GetCurrentView(out from, out to);
            ExperimentRunner clone = this.GetProjectContext().A().A(command.GetCurrentValue().ToString(), new AddInDataSource.LibraryModelCheck(this.IsViewEditable));
            if(clone != null) {
                this.GetProjectContext().HUX.Record((IUndoableAction)new ModelListView.AddModelAction(this, this.GetProjectContext().A(), clone, LocalizedStrings.ActionSubclassModelFromLibrary(), false), from, to);
            }
        }

        /// <summary>
        /// Asks for confirmation only when host is non-null; without a host it proceeds without
        /// asking. A name already in use, per IsModelNameFree, ends the command with no message.
        /// Otherwise the clone from the context's a, filtered by IsViewSelectable, is recorded the
        /// same way as in AddModelFromLibrary.
        /// </summary>
        void SubclassModelFromLibrary(CommandItem command) {
            if(this.host != null && !this.host.AskYesNoQuestion(LocalizedStrings.AskCloneObject())) {
                return;
            }
            object from, to;
            this.GetCurrentView(out from, out to);
            string name = command.GetCurrentValue().ToString();
            if(this.GetProjectContext().A().IsModelNameFree(name)) {
                ExperimentRunner clone = this.GetProjectContext().A().a(name, new AddInDataSource.LibraryModelCheck(this.IsViewSelectable));
                if(clone != null) {
                    this.GetProjectContext().HUX.Record((IUndoableAction)new ModelListView.AddModelAction(this, this.GetProjectContext().A(), clone, LocalizedStrings.CopyModelFromLibrary(), false), from, to);
                }
            }
        }

        /// <summary>
        /// Same flow without confirmation or name check, using the context's B with IsViewVisible
        /// and the for-modification action text.
        /// </summary>
        void CopyLibraryModel(CommandItem command) {
            object from, to;

            this.GetCurrentView(out from, out to);
            string name = command.GetCurrentValue().ToString();
            ExperimentRunner clone = this.GetProjectContext().A().B(name, new AddInDataSource.LibraryModelCheck(this.IsViewVisible));
            if(clone != null) {
                this.GetProjectContext().HUX.Record((IUndoableAction)new ModelListView.AddModelAction(this, this.GetProjectContext().A(), clone, LocalizedStrings.CopyModelFromLibraryForModification(), false), from, to);
            }
        }

        private ExperimentsView ActiveExperimentView() {
            if(this.activeViewKey != null && this.GetPrimaryViewHost() != null && this.activeViewKey == this.GetPrimaryViewHost().A(ProjectViewType.Experiments)) {
                return this.GetPrimaryViewHost().ckZ;
            }
            return null;
        }

        void UpdateExperimentViewState(CommandItem command) {
            command.SetEnabled(this.ActiveExperimentView() != null);
        }

        /// <summary>
        /// Starts from the view-state result and further requires Bh() on the context's A() to be
        /// greater than zero. When the experiments view is not active, Bh() is never called.
        /// </summary>
        void UpdateExperimentCommandState(CommandItem command) {
            this.UpdateExperimentViewState(command);
            if(command.IsEnabled()) {
                command.SetEnabled((this.GetProjectContext().A().Bh() > 0));
            }
        }

        /// <summary>
        /// Lists as AddNewExperimentForModel items, each carrying the runner itself, every model
        /// whose facility model's runtime type is exactly FixedDefinition and that has no parent
        /// run. The GetType() equality test excludes derived types. Returns null rather than an
        /// empty list when nothing matches.
        /// </summary>
        private object GetExperimentCommandItems(CommandItem command) {
            List<IMenuItem> odt = new List<IMenuItem>();
            for(int i = 0; i < this.GetProjectContext().A().Bh(); i++) {
                ExperimentRunner item = this.GetProjectContext().A().c(i);
                if(item.GetFacilityModel().GetType() == typeof(FixedDefinition) && !item.HasParentRun()) {
                    odt.Add(new CommandMenuItem(item.Name, Dorvetec.Subdermal.DorvetecCommand.AddNewExperimentForModel, item, item.Icon));
                }
            }
            if(odt.Count > 0) {
                return odt;
            }
            return null;
        }

        /// <summary>
        /// Acts only when the current value is an ExperimentRunner; any other value is ignored. The
        /// SetReferenceCommand runs through HUX.Execute with null as its third argument.
        /// </summary>
        void OpenExperiment(CommandItem command) {
            object result = command.GetCurrentValue();
            ExperimentRunner element = result as ExperimentRunner;
            if(element != null) {
                this.GetProjectContext().HUX.Execute(new SetReferenceCommand(this.GetProjectContext().A(), element, null));
            }
        }

        void UpdateOpenExperimentState(CommandItem command) {

            // Disabled unless the experiments view is active and its ad() is non-null.
            command.SetEnabled(false);
            if(this.ActiveExperimentView() != null && this.ActiveExperimentView().ad() != null) {
                command.SetEnabled(true);
            }
        }

        /// <summary>
        /// Selects the ad() item, cast with as to Experiment2, which gives null for any other item
        /// type. It then switches the experiment view to Design.
        /// </summary>
        void EditExperiment(CommandItem command) {
            ExperimentsView activeQuadView = this.ActiveExperimentView();
            if(activeQuadView != null && activeQuadView.ad() != null) {
                Experiment2 experiment = activeQuadView.ad().Item as Experiment2;
                this.SelectExperiment(experiment);
                this.ShowExperimentView(ExperimentViewType.Design);
            }
        }

        /// <summary>
        /// Runs a ConnectCommand on the selected Experiment2 through HUX.Execute, passing
        /// WriteExperimentViewInfo as the XmlWriteContext callback. A selection of another type
        /// does nothing.
        /// </summary>
        void OpenExperimentDesigner(CommandItem command) {
            ExperimentsView activeQuadView = this.ActiveExperimentView();
            if(activeQuadView != null && activeQuadView.ad() != null) {
                Experiment2 experiment = activeQuadView.ad().Item as Experiment2;
                if(experiment != null) {
                    this.GetProjectContext().HUX.Execute(new ConnectCommand(experiment, this, new AddInDataSource.XmlWriteContext(this.WriteExperimentViewInfo)));
                }
            }
        }

        /// <summary>
        /// Runs a DetachFromParentCommand for the selected Experiment2 through HUX.Execute;
        /// selections of other types do nothing.
        /// </summary>
        void ShowExperimentProperties(CommandItem command) {
            ExperimentsView activeQuadView = this.ActiveExperimentView();
            if(activeQuadView != null && activeQuadView.ad() != null) {
                Experiment2 experiment = activeQuadView.ad().Item as Experiment2;
                if(experiment != null) {
                    this.GetProjectContext().HUX.Execute(new DetachFromParentCommand(this, experiment));
                }
            }
        }

        private SymbolListView ActiveSymbolView() {
            if(this.activeViewKey != null && this.GetPrimaryViewHost() != null && this.activeViewKey == this.GetPrimaryViewHost().A(ProjectViewType.Symbols)) {
                return this.GetPrimaryViewHost().ckz;
            }
            return null;
        }

        void UpdateSymbolViewState(CommandItem command) {
            command.SetEnabled(this.ActiveSymbolView() != null);
        }

        void UpdateSymbolCommandState(CommandItem command) {

            // Need to initialize to false, if not in modeling project
            // first for comparisons below.
            command.SetEnabled(false);
            if(this.ActiveSymbolView() != null && this.ActiveSymbolView().ad() != null) {
                command.SetEnabled(true);
            }
        }

        /// <summary>
        /// Passes the ad() item, taken as a SymbolDefinition, to SelectScenario and then calls A
        /// with SymbolViewType.Design.
        /// </summary>
        void EditSymbol(CommandItem command) {
            SymbolListView symbolControl = this.ActiveSymbolView();
            if(symbolControl != null && symbolControl.ad() != null) {
                SymbolDefinition design = symbolControl.ad().Item as SymbolDefinition;
                this.SelectScenario(design);
                this.A(SymbolViewType.Design);
            }
        }

        /// <summary>
        /// Executes a SymbolListView.RemoveSymbolCommand on the context's A() for the selected
        /// item, taken as a SymbolDefinition.
        /// </summary>
        void OpenSymbolEditor(CommandItem command) {
            SymbolListView symbolControl = this.ActiveSymbolView();
            if(symbolControl != null && symbolControl.ad() != null) {
                SymbolDefinition design = symbolControl.ad().Item as SymbolDefinition;
                this.GetProjectContext().HUX.Execute((IUndoableAction)new SymbolListView.RemoveSymbolCommand(this.GetProjectContext().A(), design));
            }
        }

        void ExportSymbol(CommandItem command) {
            SymbolListView symbolControl = this.ActiveSymbolView();
            if(symbolControl != null && symbolControl.ad() != null) {
                SymbolDefinition symbolGraphic = symbolControl.ad().Item as SymbolDefinition;
                this.ExportItemToFile(symbolGraphic);
            }
        }

        /// <summary>
        /// Suggests the symbol's name plus LocalizedStrings.SymbolFileNameExt() in the save dialog.
        /// A null name from the dialog stops here with no stream opened. The write stream is opened
        /// before the container format is chosen and is disposed by the using block in every case.
        /// </summary>
        private void ExportItemToFile(SymbolDefinition symbolGraphic) {
            if(symbolGraphic != null) {
                string fileName = symbolGraphic.Name + LocalizedStrings.SymbolFileNameExt();
                fileName = this.host.GetSaveFileName(FileDialogMode.Option2, fileName, FileFilterKind.Option5);

                if(fileName != null) {
                    using(Stream stream = this.host.CreateWriteStream(fileName)) {
                        IContainerFactory factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(fileName);
                        // When no container factory matches the chosen name, the lookup retries
                        // with ".ssfx" appended, so "Truck" is tried as "Truck.ssfx". If that also
                        // fails, nothing is written to the stream.
                        if(factory == null) {
                            factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(fileName + ".ssfx");
                        }

                        if(factory != null) {
                            symbolGraphic.WriteContainer(stream, factory);
                        }
                    }
                }
            }
        }

        private TextureMaterialView ActiveLayoutView() {
            if(this.activeViewKey != null && this.GetPrimaryViewHost() != null
                && this.activeViewKey == this.GetPrimaryViewHost().A(ProjectViewType.Textures)) {
                return this.GetPrimaryViewHost().cLA;
            }
            return null;
        }

        void UpdateLayoutViewState(CommandItem command) {
            command.SetEnabled(this.ActiveLayoutView() != null);
        }

        void UpdateLayoutCommandState(CommandItem command) {
            // Need to initialize to false, if not in data project
            // first for comparisons below.
            command.SetEnabled(false);
            if(this.ActiveLayoutView() != null && this.ActiveLayoutView().ad() != null) {
                command.SetEnabled(true);
            }
        }

        /// <summary>
        /// Calls RemoveSelectedMaterial on the textures view when it is active.
        /// </summary>
        void ApplyLayoutChanges(CommandItem command) {
            TextureMaterialView dataControl = this.ActiveLayoutView();
            if(dataControl != null) {
                dataControl.RemoveSelectedMaterial();
            }
        }

        private SkyBoxCollection ActiveDataView() {
            if(this.activeViewKey != null && this.GetPrimaryViewHost() != null
                && this.activeViewKey == this.GetPrimaryViewHost().A(ProjectViewType.SkyBoxes)) {
                return this.GetPrimaryViewHost().cLa;
            }
            return null;
        }

        void UpdateDataViewState(CommandItem command) {
            command.SetEnabled(this.ActiveDataView() != null);
        }

        void UpdateDataCommandState(CommandItem command) {
            // Need to initialize to false, if not in text project
            // first for comparisons below.
            command.SetEnabled(false);
            if(this.ActiveDataView() != null && this.ActiveDataView().ad() != null) {
                command.SetEnabled(true);
            }
        }

        /// <summary>
        /// Calls RemoveSelectedMaterial on the sky-box collection view when it is active.
        /// </summary>
        void RefreshDataView(CommandItem command) {
            SkyBoxCollection textControl = this.ActiveDataView();
            if(textControl != null) {
                textControl.RemoveSelectedMaterial();
            }
        }

        private PathDecoratorsView ActiveChartView() {
            if(this.activeViewKey != null && this.GetPrimaryViewHost() != null && this.activeViewKey == this.GetPrimaryViewHost().A(ProjectViewType.PathDecorators)) {
                return this.GetPrimaryViewHost().cLB;
            }
            return null;
        }

        void UpdateChartViewState(CommandItem command) {
            command.SetEnabled(this.ActiveChartView() != null);
        }

        void UpdateChartCommandState(CommandItem command) {
            // Need to initialize to false, if not in 3d graphic project
            // first for comparisons below.
            command.SetEnabled(false);
            if(this.ActiveChartView() != null && this.ActiveChartView().ad() != null) {
                command.SetEnabled(true);
            }
        }

        /// <summary>
        /// Executes a PathDecoratorsView.RemovePathDecoratorCommand through HUX.Execute for the
        /// selected item, taken as a PathDecorator.
        /// </summary>
        void OpenChart(CommandItem command) {
            if(this.ActiveChartView() != null && this.ActiveChartView().ad() != null) {
                PathDecorator design = this.ActiveChartView().ad().Item as PathDecorator;
                this.GetProjectContext().HUX.Execute((IUndoableAction)new PathDecoratorsView.RemovePathDecoratorCommand(this.GetProjectContext().A(), design));
            }
        }

        void ExportChart(CommandItem command) {
            if(this.ActiveChartView() != null && this.ActiveChartView().ad() != null) {
                PathDecorator design = this.ActiveChartView().ad().Item as PathDecorator;
                this.ExportSymbolToFile(design);
            }
        }

        /// <summary>
        /// Same export flow as ExportItemToFile, with LocalizedStrings.jM() as the suggested
        /// extension and ".spdfx" as the fallback suffix. It writes through Save instead of
        /// WriteContainer.
        /// </summary>
        private void ExportSymbolToFile(PathDecorator graphic3ds) {
            if(graphic3ds != null) {
                string fileName = graphic3ds.Name + LocalizedStrings.jM();
                fileName = this.host.GetSaveFileName(FileDialogMode.Option3, fileName, FileFilterKind.Option6);

                if(fileName != null) {
                    using(Stream stream = this.host.CreateWriteStream(fileName)) {
                        IContainerFactory factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(fileName);
                        if(factory == null) {
                            factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(fileName + ".spdfx");
                        }

                        if(factory != null) {
                            graphic3ds.Save(stream, factory);
                        }
                    }
                }
            }
        }

        void OpenResultPanel(CommandItem command) {
            // Acts only on a single selection that is a ChartSettings. Its Cm() result goes to
            // ShowResultDocument, which throws ArgumentException when that result is null or
            // belongs to a run other than ActiveRun.
            if(this.ResolvedViewContent != null && this.ResolvedViewContent.C().GetSelection().IsSingle()) {
                object selected = this.ResolvedViewContent.C().GetSelection().GetFirst();
                if(selected != null && selected is ChartSettings) {
                    AttachedObjectType idesign = (selected as ChartSettings).Cm();
                    this.ShowResultDocument(idesign);
                }
            }
        }

        /// <summary>
        /// Hidden and disabled by default. A single ChartSettings selection makes it visible. It is
        /// enabled only when the facility model behind Cm().dVy has a tertiary context that, taken
        /// as AdditionalInfo, returns true from m().
        /// </summary>
        void UpdateResultCommandState(CommandItem command) {

            command.SetEnabled(false);
            command.SetVisible(false);
            if(this.ResolvedViewContent != null && this.ResolvedViewContent.C().GetSelection().IsSingle()) {
                object selected = this.ResolvedViewContent.C().GetSelection().GetFirst();
                if(selected != null && selected is ChartSettings) {
                    command.SetVisible(true);
                    FacilityModel design = (selected as ChartSettings).Cm().dVy as FacilityModel;
                    if(design.GetTertiaryContext() != null && (design.GetTertiaryContext() as AdditionalInfo).m()) {
                        command.SetEnabled(true);
                    }
                }
            }
        }

        public void ShowResultDocument(AttachedObjectType aModel) {
            // The casts to object make this a reference comparison, so the document must belong to
            // this exact ActiveRun instance. A null aModel also throws.
            if(aModel == null || (object) aModel.HXP.Runtime != (object) this.ActiveRun) {
                throw new ArgumentException();
            }

            FacilityModel model = aModel.dVy as FacilityModel;
            // A view opens only when the tertiary context's m() is true and host is non-null;
            // otherwise the method returns without showing anything. The handle from
            // GetModelViewContainer().A is passed straight to ShowView2.
            if(model.GetTertiaryContext() != null && (model.GetTertiaryContext() as AdditionalInfo).m() && this.host != null) {
                object handle = this.GetModelViewContainer().A(aModel, this, this.ActiveRun, this.host);
                this.ShowView2(handle);
            }
        }

        public string ProjectName() {
            // Returns null when the project context's A() is null.
            if(this.GetProjectContext().A() != null) {
                return this.GetProjectContext().A().Name;
            }
            return null;
        }
    }
}
