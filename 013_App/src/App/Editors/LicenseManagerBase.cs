/*
 * Holds the license state that concrete license managers fill in and that the rest of the app
 * reads: owner name, organization, serial number, dates, seat counts and feature checks. State
 * comes from three sources: a signed license XML file on disk (LoadLicenseFromFile), the license
 * web service (RefreshLicenseFromServer), and locally stored cookies (LoadCookies). Both loaders
 * compare each new value against the current one and call StoreCookies only when something
 * changed, so the cookies mirror the last known state for the next start. Derived classes
 * implement GetLicense and COOKIE_NAME and set the protected flags; HasLicense calls GetLicense
 * lazily.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AddInContexts;
using App.Memory;
using Csv;
using Engine;
using Timeline;
using LicenseMessages = App.Interop.LicenseMessages;

namespace App.Editors;

/// <summary>
/// Base for verifying a license
/// </summary>
internal abstract class LicenseManagerBase : App.Elements2.IHostContext {

    /// <summary>
    /// File name searched for by FindLicenseFile in two shared folders.
    /// </summary>
    private const string LicenseFileName = "LicenseFile.xml";

    /// <summary>
    /// Slot numbers under COOKIE_NAME used by StoreCookies and LoadCookies; each value must keep
    /// the same slot on both sides or stored data is read back into the wrong field.
    /// </summary>
    private const int UserNameCookieId = 1;
    private const int OrganizationCookieId = 2;
    private const int SpareCookieId3 = 3;
    private const int MaintenanceDateCookieId = 4;
    private const int SpareCookieId5 = 5;
    private const int SpareCookieId6 = 6;
    protected const int SpareCookieId7 = 7;
    private const int ExperimenterCountCookieId = 8;
    private const int SchedulerCountCookieId = 9;
    private const int OptQuestCountCookieId = 10;

    /// <summary>
    /// Compared with ProductID from licenseClient.d() to decide what GetCount, HasFeature and
    /// InstalledLicenseSummaries report.
    /// </summary>
    private const int LiteProductId = 1;
    private const int PortalProductId = 2;

    /// <summary>
    /// Returns the license owner's user name or null if no license is present.
    /// </summary>
    public string UserName {
        // Null until SetUserName is called, for example by LoadCookies or a loader;
        // ClearLicenseInfo resets it to null.
        get { return userName; }
    }


    private string userName;

    /// <summary>
    /// Sets the license owner's user name.
    /// </summary>
    protected void SetUserName(string value) {
        userName = value;
    }


    /// <summary>
    /// Returns the license owner's organization or null if no license is present.
    /// </summary>
    public string Organization {
        get { return organization; }
    }


    private string organization;

    /// <summary>
    /// Sets the license owner's organization.
    /// </summary>
    protected void SetOrganization(string value) {
        organization = value;
    }


    /// <summary>
    /// Returns the license serial number.
    /// </summary>
    public string SerialNumber {
        get { return serialNumber; }
    }


    private string serialNumber;

    /// <summary>
    /// Sets the license serial number.
    /// </summary>
    protected void SetSerialNumber(string value) {
        serialNumber = value;
    }


    /// <summary>
    /// Returns true if a license is present.
    /// </summary>
    public virtual bool HasLicense {
        get {
            // GetLicense runs on every read until licenseFetched is true, after which the cached
            // hasValidLicense is returned.
            if (!licenseFetched) {
                GetLicense();
            }
            return hasValidLicense;
        }
    }


    /// <summary>
    /// Returns true if there is a valid, roamed license.
    /// </summary>
    public bool IsRoamedLicense {
        // Unlike HasLicense, this does not trigger GetLicense, so it stays false until some other
        // call has fetched the license.
        get { return hasValidLicense && isRoamed; }
    }


    /// <summary>
    /// If HasLicense is false, a string describing why the license is not valid.
    /// </summary>
    public string FailureSummary {
        get { return failureSummary; }
    }


    /// <summary>
    /// Returns true if the feature is present.
    /// </summary>
    /// <param name="feature">Characters representing the feature to query.</param>
    public bool HasFeature(char feature) {
        // This test uses IsValid on licenseClient.d() rather than hasValidLicense; only the '_'
        // case also requires hasValidLicense.
        if (!licenseClient.d().IsValid()) {
            return false;
        }

        // Feature sets 0, 1 and 2 are cast to the private enums below; the cases compare the
        // edition and tier with ==, so a combined value matches only the case for that exact
        // combination, e.g. a BasicAndUnlimited edition (65) satisfies neither '~' nor 'R'.
        EditionType edition = (EditionType)licenseClient.d().GetFeatures(0);
        UsageTier tier = (UsageTier)licenseClient.d().GetFeatures(1);
        FeatureFlags flags = (FeatureFlags)licenseClient.d().GetFeatures(2);

        switch (feature) {
            case ';':
                return edition == EditionType.Academic;
            case 'R':
                return edition == EditionType.Unlimited;
            case '*':
                return edition == EditionType.Enterprise;
            case '=':
                return edition == EditionType.Professional;
            case '[':
                return edition == EditionType.Standard;
            case '!':
                return edition == EditionType.Trial;
            case '~':
                return edition == EditionType.Basic;
            case '(':
                return tier == UsageTier.Editor;
            case '#':
                return tier == UsageTier.Reader;
            case '-':
                return tier == UsageTier.Runner;
            case '$':
                return tier == UsageTier.Analyst;
            case '<':
                // Owner and Supervisor share the value 9 (Viewer | Administrator), so this test is
                // true for either name.
                return tier == UsageTier.Administrator;
            case '>':
                return tier == UsageTier.Owner;
            case '%':
                return flags.HasFlag(FeatureFlags.Extended);
            case '&':
                return flags.HasFlag(FeatureFlags.Optimization);
            case 'Q':
                return flags.HasFlag(FeatureFlags.Reporting);
            case '_':
                // True only when the license is valid and the product id is PortalProductId.
                return hasValidLicense && licenseClient.d().ProductID == PortalProductId;
            default:
                // Any character not listed above reports the feature as absent.
                return false;
        }
    }


    /// <summary>
    /// Bit values for feature set 0; only exact matches are tested in HasFeature.
    /// </summary>
    [Flags]
    private enum EditionType {
        Basic = 1,
        Trial = 1 << 1,
        Standard = 1 << 2,
        Professional = 1 << 3,
        Enterprise = 1 << 4,
        Academic = 1 << 5,
        Unlimited = 1 << 6,
        BasicAndUnlimited = Basic | Unlimited
    }


    /// <summary>
    /// Bit values for feature set 2, tested with HasFlag, so a value such as SchedulingAndReporting
    /// (5) satisfies the 'Q' check through its Reporting bit.
    /// </summary>
    [Flags]
    private enum FeatureFlags {
        Reporting = 1,
        Sdk = 1 << 1,
        ReportingAndSdk = Reporting | Sdk,
        Scheduling = 1 << 2,
        SchedulingAndReporting = Reporting | Scheduling,
        SchedulingAndSdk = Sdk | Scheduling,

        Optimization = 1 << 6,
        Extended = 1 << 7
    }


    /// <summary>
    /// Values for feature set 1; several names are bit unions, and Owner and Supervisor are
    /// numerically equal.
    /// </summary>
    [Flags]
    private enum UsageTier {
        Viewer = 1,
        Editor = 1 << 1,
        Runner = 1 << 2,
        Administrator = 1 << 3,
        Owner = Viewer | Administrator,
        Auditor = Editor | Administrator,
        Operator = Viewer | Editor | Administrator,
        Guest = Runner | Administrator,
        Analyst = Viewer | Runner,
        Reader = Editor | Viewer,
        Supervisor = Viewer | Administrator
    }


    /// <summary>
    /// Returns the count of the specified count parameter.
    /// </summary>
    /// <param name="parameter">The count parameter to return the count of.</param>
    public int GetCount(char parameter) {
        // Counts exist only for a valid license with PortalProductId; otherwise every parameter
        // returns 0.
        if (hasValidLicense && licenseClient.d().ProductID == PortalProductId) {
            switch (parameter) {
                case 'R':
                case 'T':
                    // 'R' and 'T' are accepted but fall through to return 0, as does any unlisted
                    // character.
                    break;
                case 'U':
                    return licenseClient.d().NumberOfLicenses;
                case 'E':
                    return experimenterCount;
                case 'S':
                    return schedulerCount;
                case 'Q':
                    return optQuestCount;
            }
        }

        return 0;
    }


    /// <summary>
    /// Gets the start date of the license, or if the license is loading or not present, the default value.
    /// </summary>
    public DateTime StartDate {
        get { return startDate; }
    }


    /// <summary>
    /// DateTime.MinValue marks an unknown date here, in KillDate and in EndMaintenanceDate, and
    /// ClearLicenseInfo restores it.
    /// </summary>
    private DateTime startDate = DateTime.MinValue;

    /// <summary>
    /// Sets the start date of the license.
    /// </summary>
    protected void SetStartDate(DateTime value) {
        startDate = value;
    }


    /// <summary>
    /// Returns the kill date of the license.
    /// </summary>
    public virtual DateTime KillDate {
        // RefreshLicenseFromServer sets MaxValue when the server reports no expiry date.
        get { return killDate; }
        protected set { killDate = value; }
    }


    private DateTime killDate = DateTime.MinValue;

    /// <summary>
    /// Returns the maintenance renewal date of the license.
    /// </summary>
    public DateTime EndMaintenanceDate {
        get { return endMaintenanceDate; }
    }


    private DateTime endMaintenanceDate = DateTime.MinValue;

    /// <summary>
    /// Sets the maintenance renewal date of the license.
    /// </summary>
    protected void SetEndMaintenanceDate(DateTime value) {
        endMaintenanceDate = value;
    }


    /// <summary>
    /// Returns a summary string for the installed license, or null if there is none to show.
    /// </summary>
    public IEnumerable<string> InstalledLicenseSummaries {
        get {
            if (hasValidLicense) {
                // The lite product and any unlisted product id yield null; only PortalProductId
                // builds a summary.
                switch (licenseClient.d().ProductID) {
                    case LiteProductId:
                        return null;

                    case PortalProductId:
                        // The user count is always included and each other count only when above
                        // zero, e.g. 10 users, 0 experimenters, 2 schedulers and 0 optimizer users
                        // gives a suffix of "Users:10 Schedulers:2".
                        string summary = $"Dorvetec Portal: Users:{licenseClient.d()
                            .NumberOfLicenses}";
                        if (experimenterCount > 0) {
                            summary += $" Experimenters:{experimenterCount}";
                        }
                        if (schedulerCount > 0) {
                            summary += $" Schedulers:{schedulerCount}";
                        }
                        if (optQuestCount > 0) {
                            summary += $" OptQuest users:{optQuestCount}";
                        }

                        // A one-element collection, so callers see exactly one summary line.
                        return [summary];
                }
            }

            return null;
        }
    }


    /// <summary>
    /// Raised when authentication has finished.
    /// </summary>
    public event EventHandler<AuthenticationEventArgs> AuthenticationCompleted;


    /// <summary>
    /// Empty hook that derived classes may override; FeatureStart and FeatureEnd below do nothing.
    /// </summary>
    public virtual void Selected(bool selected) {
    }


    public void FeatureStart(string featureName) {
    }


    public void FeatureEnd(string featureName) {
    }


    /// <summary>
    /// Set once in the constructor; FindLicenseRecord forwards lookups to it.
    /// </summary>
    protected readonly ActivationResults licenseHost;


    /// <summary>
    /// Returns the path to the license file in the public documents folder or in the common application data folder.
    /// <para>If no license file can be found, returns null.</para>
    /// </summary>
    private string FindLicenseFile() {
        // The public documents folder is checked first, so a file there wins over one in the
        // common application data folder.
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Dorvetec", LicenseFileName);
        if (File.Exists(path)) {
            return path;
        }

        // The second location uses the folder name supplied by StoreKeysCommonDataFolder on
        // licenseClient.d().
        path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            licenseClient.d().StoreKeysCommonDataFolder, LicenseFileName);
        if (File.Exists(path)) {
            return path;
        }

        return null;
    }


    /// <summary>
    /// Reads the license info from the license file, returns true if the license information changed.
    /// </summary>
    protected bool LoadLicenseFromFile() {
        string errorMessage;

        // Returns false both on any failure and when nothing changed, so callers cannot tell the
        // two apart; hasValidLicense is not touched here.
        string licenseFile = FindLicenseFile();
        if (licenseFile == null) {
            return false;
        }

        string licenseXml = File.ReadAllText(licenseFile);
        // The signature must verify against RsaPublicKey before any content of the file is used.
        if (!licenseClient.d().ValidateSignature(licenseXml, licenseClient.d().RsaPublicKey, out errorMessage)) {
            return false;
        }

        QlmLicenseLib.ILicenseInfo licenseInfo = licenseClient.d().ReadLicenseXml(licenseXml, string.Empty, out errorMessage);
        if (licenseInfo != null) {
            string activationKey;
            string computerKey;
            // The file is accepted only if keys are stored locally and both its activation key and
            // computer key match them.
            if (!ReadStoredKeys(out activationKey, out computerKey)) {
                return false;
            }

            if (!ValidateKeyPair(licenseInfo.ActivationKey, activationKey) || !ValidateKeyPair(licenseInfo.ComputerKey, computerKey)) {
                return false;
            }

            bool changed = false;

            // Only the maintenance date, organization, user name and counts are taken from the
            // file; serial number and kill date keep their current values.
            if (EndMaintenanceDate != licenseInfo.MaintenanceRenewalDate) {
                SetEndMaintenanceDate(licenseInfo.MaintenanceRenewalDate);
                changed = true;
            }

            IEnumerable<System.Xml.Linq.XElement> licenseElements = System.Xml.Linq.XDocument.Parse(licenseXml).Descendants("QuickLicenseManager");

            // A missing userCompany or userFullName element leaves the current value unchanged
            // instead of clearing it.
            string company = licenseElements.Elements("userCompany").FirstOrDefault()?.Value;
            if (company != null && Organization != company) {
                SetOrganization(company);
                changed = true;
            }

            string fullName = licenseElements.Elements("userFullName").FirstOrDefault()?.Value;
            if (fullName != null && UserName != fullName) {
                SetUserName(fullName);
                changed = true;
            }

            // Count properties are always read, even when the fields above are unchanged, so a
            // count-only change still triggers StoreCookies.
            QlmLicenseLib.QlmProductProperties properties = new(licenseInfo.ProductProperties);
            if (ReadCountProperties(properties)) {
                changed = true;
            }

            // Cookies are rewritten only on change, keeping them in step with the fields for
            // LoadCookies.
            if (changed) {
                StoreCookies();
            }

            return changed;
        }

        return false;
    }


    /// <summary>
    /// Gets the count properties from the product properties.
    /// Returns true if any count changed.
    /// </summary>
    private bool ReadCountProperties(QlmLicenseLib.IQlmProductProperties properties) {
        // Each count is replaced by the property value when it is an int and reset to 0 otherwise,
        // so a missing or non-int property clears a count; e.g. experimenterCount 5 with no
        // ExperimenterCount property becomes 0 and changed becomes true.
        bool changed = false;

        int previousExperimenters;
        int experimenters;
        int previousSchedulers;
        int schedulers;
        int previousOptQuest;
        int optQuest;

        previousExperimenters = experimenterCount;
        object value = properties.GetProperty(string.Empty, "ExperimenterCount")?.PropValue;
        if (value is int experimenterValue) {
            experimenters = experimenterValue;
            experimenterCount = experimenters;
        }
        else {
            experimenterCount = 0;
        }

        if (experimenterCount != previousExperimenters) {
            changed = true;
        }

        previousSchedulers = schedulerCount;
        value = properties.GetProperty(string.Empty, "SchedulerCount")?.PropValue;
        if (value is int schedulerValue) {
            schedulers = schedulerValue;
            schedulerCount = schedulers;
        }
        else {
            schedulerCount = 0;
        }

        if (schedulerCount != previousSchedulers) {
            changed = true;
        }

        previousOptQuest = optQuestCount;
        value = properties.GetProperty(string.Empty, "OptQuestCount")?.PropValue;
        if (value is int optQuestValue) {
            optQuest = optQuestValue;
            optQuestCount = optQuest;
        }
        else {
            optQuestCount = 0;
        }

        if (optQuestCount != previousOptQuest) {
            changed = true;
        }

        return changed;
    }


    /// <summary>
    /// Reads the stored activation key and computer key.
    /// </summary>
    protected bool ReadStoredKeys(out string activationKey, out string computerKey) {
        // Cleared first because the out parameters must be assigned before they are passed by ref.
        activationKey = null;
        computerKey = null;
        return licenseClient.d().ReadKeys(ref activationKey, ref computerKey);
    }


    /// <summary>
    /// Compares a license key with a stored key, ignoring dashes and surrounding spaces.
    /// </summary>
    protected bool ValidateKeyPair(string licenseKey, string storedKey) {
        // Both keys must be non-null since Replace is called on them; e.g. "AB-12 " and "AB12"
        // both become "AB12" before comparison.
        licenseKey = licenseKey.Replace("-", "").Trim();
        storedKey = storedKey.Replace("-", "").Trim();
        return NameComparer.A(licenseKey, storedKey);
    }


    /// <summary>
    /// Validates the specified license key and returns true unless it is invalid for the upgrade date.
    /// </summary>
    protected bool ActivateLicenseKey(string licenseKey) {
        bool keyResult = false;

        string errorMessage = null;
        // The key result and error message are not read; the return value depends only on the
        // status flags afterwards.
        licenseClient.A(licenseKey, string.Empty, string.Empty, ref keyResult, ref errorMessage);

        QlmLicenseLib.ELicenseStatus status = licenseClient.d().GetStatus();
        // True unless the InvalidForUpgradeDate flag is set, so other failure statuses still
        // return true.
        return !status.HasFlag(QlmLicenseLib.ELicenseStatus.InvalidForUpgradeDate);
    }


    /// <summary>
    /// Updates the license information from the license server.
    /// Returns true if the license has changed.
    /// </summary>
    protected bool RefreshLicenseFromServer() {
        QlmLicenseLib.QlmLicense license = licenseClient.d();

        string activationKey;
        string computerKey;
        // The stored activation key identifies the license to the web service; without it nothing
        // is queried.
        if (!ReadStoredKeys(out activationKey, out computerKey)) {
            return false;
        }

        string licenseDataXml;
        string response;
        QlmLicenseLib.ILicenseInfo licenseInfo;
        try {
            licenseInfo = license.GetLicenseInfo(license.DefaultWebServiceUrl, activationKey, false, out licenseDataXml, out response);
        }
        catch (QlmLicenseLib.QlmException) {
            return false;
        }

        if (licenseInfo != null) {
            bool changed = false;

            DateTime previousKillDate = KillDate;
            // MinValue from the server means no expiry, stored as MaxValue so later date
            // comparisons never treat it as expired.
            if (licenseInfo.ExpiryDate == DateTime.MinValue) {
                KillDate = DateTime.MaxValue;
            }
            else {
                KillDate = licenseInfo.ExpiryDate;
            }

            if (KillDate != previousKillDate) {
                changed = true;
            }

            if (EndMaintenanceDate != licenseInfo.MaintenanceRenewalDate) {
                SetEndMaintenanceDate(licenseInfo.MaintenanceRenewalDate);
                changed = true;
            }

            if (UserName != licenseInfo.FullName) {
                SetUserName(licenseInfo.FullName);
                changed = true;
            }

            if (Organization != licenseInfo.Company) {
                SetOrganization(licenseInfo.Company);
                changed = true;
            }

            // The serial number is set from the first row's LicenseID but does not count as a
            // change for the return value.
            if (!string.IsNullOrWhiteSpace(licenseDataXml)) {
                DataSet licenseData = new("info");
                // XmlResolver is null so the reader does not load external resources while parsing
                // the server response.
                System.Xml.XmlReader reader = new System.Xml.XmlTextReader(licenseDataXml, System.Xml.XmlNodeType.Document, null) { XmlResolver = null };
                _ = licenseData.ReadXml(reader);
                if (licenseData.Tables.Count > 0 && licenseData.Tables[0].Rows.Count > 0) {
                    int licenseId = (int)licenseData.Tables[0].Rows[0]["LicenseID"];
                    SetSerialNumber(licenseId.ToString());
                }
            }

            string productProperties = license.GetProductProperties(license.DefaultWebServiceUrl, activationKey, out response);

            if (!string.IsNullOrWhiteSpace(productProperties)) {
                // Previous counts are captured here because the unsigned branch clears the counts
                // without going through ReadCountProperties.
                int previousExperimenters = experimenterCount;
                int previousSchedulers = schedulerCount;
                int previousOptQuest = optQuestCount;
                QlmLicenseLib.QlmProductProperties properties = new();
                string errorMessage;
                // Unsigned or tampered properties reset all three counts to 0 instead of keeping
                // old values.
                if (properties.ValidateSignature(productProperties, licenseClient.d().RsaPublicKey, out errorMessage)) {
                    properties.Deserialize(productProperties);
                    ReadCountProperties(properties);
                }
                else {
                    experimenterCount = 0;
                    schedulerCount = 0;
                    optQuestCount = 0;
                }

                if (experimenterCount != previousExperimenters || schedulerCount != previousSchedulers || optQuestCount != previousOptQuest) {
                    changed = true;
                }
            }
            if (changed) {
                StoreCookies();
            }

            return changed;
        }

        return false;
    }


    /// <summary>
    /// Saves license info in cookies.
    /// </summary>
    protected void StoreCookies() {
        QlmLicenseLib.QlmLicense license = licenseClient.d();
        // Every slot is written on each call; slots 3, 5 and 6 receive null, and the maintenance
        // date is stored as a tick count that LoadCookies parses back.
        license.StoreCookie(UserName, COOKIE_NAME, UserNameCookieId, out _, out _, out _);
        license.StoreCookie(Organization, COOKIE_NAME, OrganizationCookieId, out _, out _, out _);
        license.StoreCookie(null, COOKIE_NAME, SpareCookieId3, out _, out _, out _);
        license.StoreCookie(EndMaintenanceDate.Ticks.ToString(), COOKIE_NAME, MaintenanceDateCookieId, out _, out _, out _);
        license.StoreCookie(null, COOKIE_NAME, SpareCookieId5, out _, out _, out _);
        license.StoreCookie(null, COOKIE_NAME, SpareCookieId6, out _, out _, out _);
        license.StoreCookie(experimenterCount.ToString(), COOKIE_NAME, ExperimenterCountCookieId, out _, out _, out _);
        license.StoreCookie(schedulerCount.ToString(), COOKIE_NAME, SchedulerCountCookieId, out _, out _, out _);
        license.StoreCookie(optQuestCount.ToString(), COOKIE_NAME, OptQuestCountCookieId, out _, out _, out _);
    }


    /// <summary>
    /// Reads license info from cookies.
    /// </summary>
    protected void LoadCookies() {
        QlmLicenseLib.QlmLicense license = licenseClient.d();
        // Each value is applied only when its cookie can be read, so missing cookies leave the
        // current field untouched.
        if (license.ReadCookie(COOKIE_NAME, UserNameCookieId, out string value)) {
            SetUserName(value);
        }

        if (license.ReadCookie(COOKIE_NAME, OrganizationCookieId, out value)) {
            SetOrganization(value);
        }

        // A tick string that does not parse as a long leaves the maintenance date unchanged.
        if (license.ReadCookie(COOKIE_NAME, MaintenanceDateCookieId, out value) && long.TryParse(value, out long ticks)) {
            SetEndMaintenanceDate(new DateTime(ticks));
        }

        // TryParse writes straight into the field; the explicit 0 covers an unparsable cookie
        // value.
        if (license.ReadCookie(COOKIE_NAME, ExperimenterCountCookieId, out value) && !int.TryParse(value, out experimenterCount)) {
            experimenterCount = 0;
        }

        if (license.ReadCookie(COOKIE_NAME, SchedulerCountCookieId, out value) && !int.TryParse(value, out schedulerCount)) {
            schedulerCount = 0;
        }

        if (license.ReadCookie(COOKIE_NAME, OptQuestCountCookieId, out value) && !int.TryParse(value, out optQuestCount)) {
            optQuestCount = 0;
        }
    }


    /// <summary>
    /// Clear the license information.
    /// </summary>
    protected virtual void ClearLicenseInfo() {
        // Resets every field to its unset value and deletes the whole cookie group, so a later
        // LoadCookies finds nothing to restore.
        SetUserName(null);
        SetOrganization(null);
        SetSerialNumber(null);
        SetStartDate(DateTime.MinValue);
        KillDate = DateTime.MinValue;
        SetEndMaintenanceDate(DateTime.MinValue);
        experimenterCount = 0;
        schedulerCount = 0;
        optQuestCount = 0;
        licenseClient.d().DeleteCookie(COOKIE_NAME);
    }


    /// <summary>
    /// Called to get the license information, or check the status.
    /// </summary>
    protected abstract void GetLicense();


    /// <summary>
    /// Names the cookie group used by StoreCookies, LoadCookies and ClearLicenseInfo.
    /// </summary>
    protected abstract string COOKIE_NAME { get; }


    /// <summary>
    /// Shared state set by derived classes: licenseFetched gates GetLicense in HasLicense, and
    /// hasValidLicense gates counts, summaries and the '_' feature.
    /// </summary>
    protected bool licenseFetched;
    protected bool hasValidLicense;
    protected bool isRoamed;

    protected string failureSummary;

    protected int experimenterCount;
    protected int schedulerCount;
    protected int optQuestCount;

    /// <summary>
    /// Chosen in the constructor; every license query in this class goes through licenseClient.d().
    /// </summary>
    protected LicenseClient licenseClient;

    /// <summary>
    /// Raises the AuthenticationCompleted event.
    /// </summary>
    protected void RaiseAuthenticationCompleted(string user, string company, bool flag) {
        // The third argument passed to AuthenticationEventArgs is always true; the caller controls
        // only user, company and flag.
        AuthenticationCompleted?.Invoke(this, new AuthenticationEventArgs(user, company, true, flag));
    }


    private string productName;


    /// <summary>
    /// Returns the path to the license settings file in the QLM folder beside the assembly.
    /// </summary>
    public string GetLicenseFilePath() {
        string fileName = this.productName + " 1.0.lw.xml";
        string assemblyPath = this.GetType().Assembly.CodeBase;
        if (assemblyPath.StartsWith("file:///")) {
            assemblyPath = assemblyPath.Replace("file:///", "");
        }

        return Path.Combine(Path.GetDirectoryName(assemblyPath), "QLM", fileName);
    }


    public LicenseManagerBase(string productName, ActivationResults licenseHost) {
        // productName is assigned before GetLicenseFilePath is called, since the path is built
        // from it.
        this.productName = productName;
        this.licenseHost = licenseHost;
        // A FileLicenseClient reading the settings file is used only when that file exists beside
        // the assembly; otherwise a plain LicenseClient is created.
        if (File.Exists(GetLicenseFilePath())) {
            licenseClient = new FileLicenseClient(GetLicenseFilePath());
        }
        else {
            licenseClient = new LicenseClient();
        }

        // These settings are applied after the branch, so both client kinds receive them.
        licenseClient.d().SdkLicense = "QLM-SDK-LICENSE-KEY-PLACEHOLDER";
        licenseClient.d().ValidateOnServer = false;
    }


    /// <summary>
    /// Returns true if the license is valid and has the SDK feature.
    /// </summary>
    protected bool IsSdkFeatureEnabled() {
        if (!licenseClient.d().IsValid()) {
            return false;
        }

        // Feature set 2 carries the bits in FeatureFlags; only the Sdk bit is tested.
        FeatureFlags features = (FeatureFlags)licenseClient.d().GetFeatures(2);
        return features.HasFlag(FeatureFlags.Sdk);
    }


    public ActivationResults.ActivationResult FindLicenseRecord(string name) {
        return licenseHost.c(name);
    }

    /// <summary>
    /// Explicit interface members forward to GetLicenseFilePath and FindLicenseRecord.
    /// </summary>
    string App.Elements2.IHostContext.l() => GetLicenseFilePath();

    ActivationResults.ActivationResult App.Elements2.IHostContext.d(string activationKey) => FindLicenseRecord(activationKey);


    /// <summary>
    /// Returns the status of the license.
    /// </summary>
    public QlmLicenseLib.ELicenseStatus GetLicenseStatus() {
        return licenseClient.d().GetStatus();
    }


    /// <summary>
    /// Checks the license status and the maintenance end date, and marks the license as not valid if needed.
    /// </summary>
    protected void CheckMaintenanceStatus() {
        QlmLicenseLib.ELicenseStatus status = licenseClient.d().GetStatus();

        // The first check fails a license that may be valid but has no maintenance date; the
        // second check runs regardless and, if it also fails, overwrites failureSummary.
        if (status.HasFlag(QlmLicenseLib.ELicenseStatus.LicenseMayBeValid) && EndMaintenanceDate == DateTime.MinValue) {
            failureSummary = LicenseMessages.j();
            hasValidLicense = false;
        }

        // The expiry date is used as the reference when it has positive ticks, otherwise the
        // current time; a maintenance end before that reference invalidates the license.
        DateTime referenceDate = ExpiryInfo.ExpiryDate.Ticks > 0 ? ExpiryInfo.ExpiryDate : DateTime.Now;
        if (EndMaintenanceDate != DateTime.MinValue && EndMaintenanceDate < referenceDate) {
            failureSummary = ResourceStrings.Ta();
            hasValidLicense = false;
        }
    }
}
