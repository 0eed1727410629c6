using System;
using System.Runtime.CompilerServices;

using AgentStatistics;

using App.Interop;

using Timeline;

namespace Engine
{
    /// <summary>
    /// The edition and license capabilities of one model context (one per context; Main creates
    /// the program's own). Every licensed capability comes from the license the license manager
    /// grants: with no license checked out (or once the grace window has closed) each of them is
    /// off, and the license state is Ok, the capped state the model validator limits.
    /// </summary>
    internal sealed class ExportSettings
    {
        private static readonly ConditionalWeakTable<ModelContext, ExportSettings> instances = new ConditionalWeakTable<ModelContext, ExportSettings>();

        /// <summary>
        /// The edition flag of the RPS editions (see the license manager's edition tags).
        /// </summary>
        private const char RpsEdition = ';';

        private const char RpsRuntimeEdition = 'R';

        private const char PortalEdition = '_';

        private ILicenseManager license;

        private bool initialized;

        /// <summary>
        /// The store of the dated item Main hands over (Constraints.IDatedItem, whose file is not in
        /// the build yet); nothing reads it back here.
        /// </summary>
        public object DatedItem { get; set; }

        /// <summary>
        /// The settings of the context; the first request creates them and later requests return
        /// the same instance.
        /// </summary>
        public static ExportSettings GetInstance(ModelContext context) => instances.GetValue(context, _ => new ExportSettings());

        public static ExportSettings A(ModelContext context) => GetInstance(context);

        public static ExportSettings Get(ModelContext context) => GetInstance(context);

        public static ExportSettings For(ModelContext context) => GetInstance(context);

        public static ExportSettings From(ModelContext context) => GetInstance(context);

        public static ExportSettings GetConfiguration(ModelContext context) => GetInstance(context);

        public static ExportSettings FromProjectDefinition(ModelContext context) => GetInstance(context);

        /// <summary>
        /// Hands over the license the license gate checked out; the capabilities follow it from
        /// then on.
        /// </summary>
        internal void SetLicense(ILicenseManager grantedLicense)
        {
            license = grantedLicense;
        }

        public void SetInitialized(bool value)
        {
            initialized = value;
        }

        /// <summary>
        /// True while a license is checked out (the manager also answers true during its grace
        /// window).
        /// </summary>
        private bool Licensed => license != null && license.HasLicense;

        private bool HasEdition(char edition) => Licensed && license.HasFeature(edition);

        #region License state and details

        /// <summary>
        /// The license state: Ok (the default, under the model caps) when no license is checked
        /// out, Signed while one is.
        /// </summary>
        public ProcessState f() => Licensed ? ProcessState.Signed : ProcessState.Ok;

        public ProcessState GetLicenseState() => f();

        public ProcessState GetProcessState() => f();

        public ProcessState GetState() => f();

        public ProcessState GetAuthenticationType() => f();

        /// <summary>
        /// The license manager, or null when licensing has not handed one over.
        /// </summary>
        public ILicenseManager a() => license;

        public ILicenseManager GetLicense() => license;

        /// <summary>
        /// The edition name of a checked-out license; empty in any other state.
        /// </summary>
        public string C(ProcessState state)
        {
            if (state == ProcessState.Ok || !Licensed)
                return string.Empty;
            return (license as LicenseManager)?.GetEdition() ?? string.Empty;
        }

        public string GetLicenseTypeName(ProcessState state) => C(state);

        public string GetStateName(ProcessState state) => C(state);

        /// <summary>
        /// The license notice: null while a license is checked out, otherwise why there is none.
        /// </summary>
        public string Hsb => Licensed ? null : string.IsNullOrWhiteSpace(license?.FailureSummary) ? LicenseMessages.GetUnlicensedMessage() : license.FailureSummary;

        public string HsB => Hsb;

        public string PersonalInfo => null;

        public string GetLicenseeName() => Licensed ? license.Organization ?? string.Empty : string.Empty;

        /// <summary>The licensee's name, which the contact panel shows as its display name.</summary>
        public string Hsa => GetLicenseeName();

        public string GetUserName() => string.IsNullOrEmpty(license?.UserName) ? Environment.UserName : license.UserName;

        /// <summary>
        /// The expiration of the checked-out license; MinValue when there is none.
        /// </summary>
        public DateTime L() => Licensed ? license.KillDate : DateTime.MinValue;

        public DateTime GetLicenseExpiration() => L();

        /// <summary>
        /// The end of maintenance of the checked-out license; MinValue when there is none.
        /// </summary>
        public DateTime l() => Licensed ? license.EndMaintenanceDate : DateTime.MinValue;

        public DateTime GetMaintenanceExpiration() => l();

        /// <summary>
        /// True when the checked-out license is a temporary one.
        /// </summary>
        public bool K() => Licensed && (license as LicenseManager)?.IsTemporary() == true;

        public bool IsLicenseValid() => Licensed;

        public bool IsRestricted() => !Licensed;

        /// <summary>
        /// The base gate of the clipboard and save commands: it holds (the commands are hidden)
        /// without a license.
        /// </summary>
        public bool X() => !Licensed;

        /// <summary>
        /// Sets whether the license is returned on exit; a license without that preference keeps it
        /// unset.
        /// </summary>
        public void A(bool returnLicenseOnExit, string passphrase)
        {
            if (license?.ReturnLicenseOnExit.HasValue == true)
                license.ReturnLicenseOnExit = returnLicenseOnExit;
        }

        public void AddAuthenticationHandler(EventHandler<AuthenticationEventArgs> handler)
        {
            if (license != null)
                license.AuthenticationCompleted += handler;
        }

        public UsageTracker GetUsageTracker() => new UsageTracker(license);

        /// <summary>
        /// The license information written into copied fragments: the edition name.
        /// </summary>
        public string BY() => C(f());

        /// <summary>
        /// A pasted fragment is accepted only when it was copied under the same edition.
        /// </summary>
        public bool A(string licenseInfo, ref string message)
        {
            if (string.Equals(licenseInfo ?? string.Empty, BY(), StringComparison.Ordinal))
                return true;
            message = Hsb;
            return false;
        }

        #endregion

        #region Licensed capabilities

        public bool IsRpsLicensed() => HasEdition(RpsEdition) || HasEdition(RpsRuntimeEdition);

        public bool IsPortalModeActive() => HasEdition(PortalEdition);

        public bool IsExportAllowed() => Licensed;

        public bool IsExportEnabled() => Licensed;

        public bool ExportBindingsEnabled() => Licensed;

        public bool IsExportBindingsAvailable() => Licensed;

        public bool CanWriteLogsToExportTable() => Licensed;

        public bool CanLogToL2StageFile() => Licensed;

        public bool RuntimeLogExpressionsEnabled() => Licensed;

        public bool LogExpressionsEnabled() => Licensed;

        public bool IsRuntimeLogEnabled() => Licensed;

        public bool IsExpressionHandlersAvailable() => Licensed;

        public bool ResultHasTally() => Licensed;

        public bool IsBatchRunEnabled() => Licensed;

        public bool IncludesTableRows() => Licensed;

        public bool ShowTableRowProperties() => Licensed;

        public bool AllowsEditing() => Licensed;

        public bool AllowsExportBindings() => Licensed;

        public bool AllowsExportDefinitions() => Licensed;

        public bool AllowsExportOnStop() => Licensed;

        public bool AllowsImportBindings() => Licensed;

        public bool AllowsLayerEditing() => Licensed;

        public bool AllowsLayers() => Licensed;

        public bool AllowsNeuralNetworks() => Licensed;

        public bool AllowsPlanning() => Licensed;

        /// <summary>
        /// Whether the model has the planning feature, whose plan results a saved project carries.
        /// </summary>
        public bool HasPlan() => AllowsPlanning();

        public bool AllowsScriptExport() => Licensed;

        public bool CanEditCustomObjects() => Licensed;

        public bool CanEditModel() => Licensed;

        public bool CanExportData() => Licensed;

        public bool CanUseDataBindings() => Licensed;

        public bool HasDashboards() => Licensed;

        public bool HasDocumentationAccess() => Licensed;

        public bool HasPeriodicStatisticCapabilities() => Licensed;

        public bool IsClearingAllowed() => Licensed;

        public bool IsEditable() => Licensed;

        public bool IsEditingAllowed() => Licensed;

        public bool IsGanttEditingAllowed() => Licensed;

        public bool IsPlanEditingAllowed() => Licensed;

        public bool IsResultsEditingAllowed() => Licensed;

        public bool SupportsAdvancedElements() => Licensed;

        public bool SupportsMaterials() => Licensed;

        public bool SupportsPeriodicStatistics() => Licensed;

        public bool SupportsTableStates() => Licensed;

        public bool GetAllowCopyPasteSource() => Licensed;

        public bool GetAllowCopyPasteTarget() => Licensed;

        /// <summary>
        /// The model's property grid items (name, description and the rest, the frozen flag, the
        /// start offset, the run options), and the facility view, concurrent replication limit and
        /// enabled items, are shown under a license only.
        /// </summary>
        public bool ShowModelProperties() => Licensed;

        public bool ShowFacilityViewOption() => Licensed;

        public bool ShowRiskAnalysis() => Licensed;

        public bool ShowEnabledOption() => Licensed;

        public bool ShowFrozenOption() => Licensed;

        public bool ShowStartOffset() => Licensed;

        public bool ShowRunOptions() => Licensed;

        /// <summary>
        /// The model hands out its plan, and its grid data export connectors, under a license only.
        /// </summary>
        public bool IncludesPlan() => Licensed;

        public bool CanExportGridData() => Licensed;

        /// <summary>
        /// Add-ins load without the signature check (AddInLoaderBase.CanLoad).
        /// </summary>
        public bool Bt() => Licensed;

        /// <summary>
        /// The export bindings of tables and logs.
        /// </summary>
        public bool Bk() => Licensed;

        /// <summary>
        /// The runtime log expressions of logs.
        /// </summary>
        public bool Bj() => Licensed;

        /// <summary>
        /// The modelling helper add-ins.
        /// </summary>
        public bool Bh() => Licensed;

        public bool Be() => Licensed;

        public bool BE() => Licensed;

        public bool Bf() => Licensed;

        public bool BN() => Licensed;

        public bool BB() => Licensed;

        public bool Bn() => Licensed;

        public bool Bx() => Licensed;

        public bool Bd() => Licensed;

        public bool BD() => Licensed;

        public bool BF() => Licensed;

        public bool BG() => Licensed;

        public bool Bg() => Licensed;

        public bool BH() => Licensed;

        public bool BL() => Licensed;

        public bool Bl() => Licensed;

        public bool BO() => Licensed;

        public bool Bo() => Licensed;

        public bool Bq() => Licensed;

        public bool BR() => Licensed;

        /// <summary>
        /// Pasting a fragment that fails validation.
        /// </summary>
        public bool Bw() => Licensed;

        /// <summary>
        /// The design add-ins command.
        /// </summary>
        public bool aE() => Licensed;

        public bool N() => Licensed;

        public bool O() => Licensed;

        public bool P() => Licensed;

        /// <summary>
        /// The gate the log views read, as P, before a selected column is looked up.
        /// </summary>
        public bool IsSelected() => P();

        public bool OwnsActiveObject() => P();

        public bool R() => Licensed;

        public bool T() => Licensed;

        public bool U() => Licensed;

        public bool V() => Licensed;

        public bool W() => Licensed;

        public bool w() => Licensed;

        public bool q() => Licensed;

        public bool n() => Licensed;

        public bool v() => Licensed;

        public bool aD() => Licensed;

        public bool aF() => Licensed;

        public bool aG() => Licensed;

        public bool aJ() => Licensed;

        public bool aK() => Licensed;

        public bool aM() => Licensed;

        public bool aN() => Licensed;

        public bool aO() => Licensed;

        public bool aR() => Licensed;

        public bool aS() => Licensed;

        public bool aT() => Licensed;

        public bool aV() => Licensed;

        public bool ab() => Licensed;

        public bool ac() => Licensed;

        public bool ad() => Licensed;

        public bool ae() => Licensed;

        public bool af() => Licensed;

        public bool ag() => Licensed;

        public bool aj() => Licensed;

        public bool am() => Licensed;

        public bool an() => Licensed;

        public bool ao() => Licensed;

        public bool aq() => Licensed;

        public bool ar() => Licensed;

        public bool @as() => Licensed;

        public bool at() => Licensed;

        public bool av() => Licensed;

        /// <summary>
        /// Editing of the schema columns of property lists.
        /// </summary>
        public bool o() => Licensed;

        /// <summary>
        /// Interactive paths set on a model, and the revision count kept in place of the
        /// restricted editions' version.
        /// </summary>
        public bool AllowsInteractivePaths() => Licensed;

        public bool IgnoresExpressRevision() => Licensed;

        /// <summary>
        /// The entity states grid's watch window commands.
        /// </summary>
        public bool Use50pt2WatchWindow() => Licensed;

        #endregion

        #region States with no license behind them

        public bool IsQueryRunning() => false;

        public bool IsInteractiveExport() => false;

        public bool IsPlanExport() => false;

        public bool IsPlanningMode() => false;

        public bool IsBusy() => false;

        public bool HasSelection() => false;

        public bool KeepUnresolvedObjects() => false;

        public bool ShowModelOnWatch() => false;

        public bool ShowNotificationButton() => false;

        public bool ShowStatePageInRibbon() => false;

        #endregion

        /// <summary>
        /// The clock a model's creation time is read from: the machine's UTC time.
        /// </summary>
        public IClock GetClock() => SystemClock.Instance;

        private sealed class SystemClock : IClock
        {
            public static readonly SystemClock Instance = new SystemClock();

            public DateTime RightNowUTC => DateTime.UtcNow;
        }

        /// <summary>
        /// Records feature use with the license manager; without one nothing is recorded.
        /// </summary>
        internal sealed class UsageTracker
        {
            private readonly ILicenseManager license;

            public UsageTracker(ILicenseManager license)
            {
                this.license = license;
            }

            public void FeatureStart(string featureName) => license?.FeatureStart(featureName);

            public void FeatureEnd(string featureName) => license?.FeatureEnd(featureName);
        }
    }
}
