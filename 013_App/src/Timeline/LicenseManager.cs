/*
 * Manages one native licensing session for the application. It opens a handle, checks out an
 * edition feature, watches that checkout through a periodic heartbeat, and exposes its dates,
 * counts and edition to callers. init opens the handle: it first takes a cloud edition list when
 * the "Driver" and "RoamedLicense" keys call for it, and otherwise uses the common application
 * data directory; it then registers the heartbeat. checkoutRlm picks the feature to check out from
 * the requested name, a single chosen edition, or the edition table in order. HasLicense,
 * onHeartbeat and licenseFailed share the grace-period fields, so a failing license stays usable
 * for up to 600 seconds while AuthenticationCompleted reports each change. Activation,
 * license-file writing and roaming all end by checking the license in and out again, mostly
 * through Restart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Engine;

using Csv;

using App.ResourceLocations;

using App.Editors;
using LicenseMessages = App.Interop.LicenseMessages;

using App.Memory;

using AddInContexts;


namespace Timeline
{
	internal sealed class LicenseManager : ILicenseManager, IDisposable
	{
		/// <summary>
		/// Accepts exactly four groups of four digits joined by hyphens, as in NNNN-NNNN-NNNN-NNNN;
		/// the two-second timeout bounds each match.
		/// </summary>
		public static readonly Regex SerialNumberPattern = new Regex(@"^\d{4}(-\d{4}){3}$", RegexOptions.Compiled, TimeSpan.FromSeconds(2));

		/// <summary>
		/// Matches a whole cloud connection line: group 1 is the customer, group 2 the server host
		/// and group 3 the port, which must be 5053 or 443; tryCloudLine builds a file name from
		/// these groups.
		/// </summary>
		private static readonly Regex RlmCloudLineRegex = new Regex(@"^CUSTOMER +(\w+) +ISV=dorvetec +SERVER=(\w+\.rlmcloud\.com) +PORT=(5053|443) +PASSWORD=\w+$", RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromSeconds(2));

		public string UserName => string.Empty;

		public string Organization
		{
			get
			{
				if (!IsHandleValid()) return string.Empty;

				// A rehost checkout's stored organization wins over the value read from the
				// checkout; the last fallback keeps the result non-null.
				return temporaryLicenseOrg
					?? RlmNative.aY(RlmNative.H(currentCheckout))
					?? string.Empty;
			}
		}

		public string SerialNumber => string.Empty;

		/// <summary>
		/// True when the checkout status is 0 or a failure is still inside the grace period; with
		/// no open handle it is false.
		/// </summary>
		public bool HasLicense
		{
			get
			{
				if (!IsHandleValid()) return false;

				int stat;
				lock (statusLock)
				{
					// The first query after a reset makes one checkout attempt for the
					// "DefaultLicense" value. reloadFirstAuthorizeRlm then blocks repeats until
					// softCheckinKey or Selected clears it, so a failing checkout is not retried
					// on every read.
					if (!HasCheckout() && !reloadFirstAuthorizeRlm)
					{
						var defLicense = new AppSettingsReader().a("DefaultLicense");

						// whenAuthorized makes checkoutRlm pass "0" as the roam value instead of
						// the stored "Roam" value.
						stat = checkoutRlm(defLicense, whenAuthorized: true);
						reloadFirstAuthorizeRlm = true;

						if (stat != 0)
						{
							var errbuf = new byte[INTERNAL_ERROR_TEXT_LEN+1];
							var msg = RlmNative.aY(RlmNative.A(stat, errbuf));
							Trace.WriteLine($"After Checkout, rlm_license_stat = {stat}: {msg}");
						}
					}
					else
					{
						stat = RlmNative.a(currentCheckout);
					}
				}

				if (stat == 0) return true;

				// Give some grace period before giving up.

				if (isInGracePeriod()) return true;

				if (HasCheckout())
				{
					// A checkout that has just started failing starts the grace clock here, so the
					// final isInGracePeriod call returns true on this same read. Once the clock
					// has run out, an empty sticky status is posted once, guarded by
					// unlicensedEventPosted.
					if (!whenGraceStarts.HasValue) licenseFailed(stat);
					else if (!unlicensedEventPosted)
					{
						unlicensedEventPosted = true;
						postStatusMessage(string.Empty, string.Empty, sticky: true, requiresLicense: false);
					}
				}

				return isInGracePeriod();
			}
		}

		public bool IsRoamedLicense => IsRoamedLicenseHandle() || IsRehostLicense();

		public string FailureSummary => _failureSummary;

		/// <summary>
		/// Builds the option list once and caches it in tmpLicenses until ShutdownLicensing clears
		/// it. Entry 0 is "[Default]" with an empty value. Each labelled edition then adds one
		/// entry per sorted cloud feature whose key is the fixed prefix plus the edition code.
		/// Perpetual features are described with end and start dates, shareable or trial ones with
		/// the end date, and all others are skipped.
		/// </summary>
		public object[] GetLicenseOptions(out int defaultIndex)
		{
			if (tmpLicenses is null)
			{
				var tlics = new List<LicenseOption> { new(string.Empty, "[Default]") };

				var definedFeatures = featuresFromCloudServer.OrderBy(f => f.FeatureKey).ToArray();

				foreach (var fi in editionProductTags.Where(e => !string.IsNullOrWhiteSpace(e.Label)))
				{
					foreach (var f in definedFeatures)
						if (f.FeatureKey == "dorvetec-" + fi.Code)
						{
							var licenseText = fi.Label;

							if (f.IsPerpetual)
								licenseText = string.Format(LicenseMessages.d(), fi.Label, f.EndDate, f.StartDate2);
							else if (f.IsShareable || f.IsTrial)
								licenseText = string.Format(LicenseMessages.E(), fi.Label, f.EndDate);
							else continue;
							tlics.Add(new LicenseOption("dorvetec-" + fi.Code, licenseText));
						}
				}

				tmpLicenses = tlics.ToArray();
			}

			var defaultLicense = new AppSettingsReader().a("DefaultLicense");
			// Clamping with Math.Max turns any negative index into 0, which is the "[Default]"
			// entry.
			defaultIndex = SequenceHelper.A(tmpLicenses, x => NameComparer.A(x.Value, defaultLicense));
			defaultIndex = Math.Max(0, defaultIndex);
			return tmpLicenses;
		}

		/// <summary>
		/// Arguments that are not a LicenseOption are ignored. The "[Default]" entry, whose Value
		/// is empty, leads to B on the "DefaultLicense" key; any other entry passes its Value to A
		/// under that key.
		/// </summary>
		public void SetDefaultLicense(object tlic)
		{
			if (tlic is LicenseOption temporaryLicense)
			{
				var ua = new AppSettingsReader();
				if (temporaryLicense.Value.Length > 0)
				{
					ua.A("DefaultLicense", temporaryLicense.Value);
				}
				else
					ua.B("DefaultLicense");
			}
		}

		/// <summary>
		/// Returns <c>true</c> if the checked out license is the edition with the specified flag.
		/// </summary>
		public bool HasFeature(char feature)
		{
			var hasIt = IsHandleValid();
			if (hasIt)
			{
				// Find returns the first descriptor with this shortcut, and an unknown shortcut
				// yields false.
				var editionSpecification = editionProductTags.Find(x => x.Shortcut == feature);
				hasIt = editionSpecification != null && NameComparer.A(RlmNative.aY(RlmNative.S(currentCheckout)), featurePrefix + "-" + editionSpecification.Code);
			}

			return hasIt;
		}

		/// <summary>
		/// True when the constructor's feature prefix contains "portal" in any letter case;
		/// InstalledLicenseSummaries depends on it.
		/// </summary>
		private bool isPortalLicense => featurePrefix.IndexOf("portal", StringComparison.OrdinalIgnoreCase) > -1;

		/// <summary>
		/// Counts are parsed once per instance from the checkout's count string and cached in
		/// countsFromCloud. ShutdownLicensing does not clear this cache, so later calls reuse the
		/// first parse. A missing key gives 0.
		/// </summary>
		public int GetCount(char feature)
		{
			if (!IsHandleValid()) return 0;

			if (countsFromCloud is null)
			{
				countsFromCloud = new Dictionary<char, int>();
				var counts = RlmNative.aY(RlmNative.R(currentCheckout)) ?? string.Empty;

				//for portal licenses the 'q' is hard coded in the return string, but the flag is the defined feature name "optquest"
				var matches = new Regex(@"(\w).*?(\d+)"
										, RegexOptions.None
										, TimeSpan.FromSeconds(2)).Matches(counts);
				// Each match is a word character, the shortest run up to the next digits, and
				// those digits. The whole match picks the key: "optquest…" maps to 'q', text
				// starting with "r" to '+', "essentials…" to 'a', and anything else to its
				// lowercased first character. For "optquest 4 u 10" this gives 'q'=4 and 'u'=10. A
				// later match with the same key overwrites an earlier one.
				foreach (Match match in matches)
					countsFromCloud[match.Groups[0].Value.StartsWith("optquest", StringComparison.InvariantCultureIgnoreCase) ? 'q'
									: match.Groups[0].Value.StartsWith("r", StringComparison.InvariantCultureIgnoreCase) ? '+'
									: match.Groups[0].Value.StartsWith("essentials", StringComparison.InvariantCultureIgnoreCase) ? 'a'
								: char.ToLower(match.Groups[1].Value[0])]
							= int.Parse(match.Groups[2].Value);

				var isMockCloud = countsFromCloud.Values.Any(x => x > 0);
			}

			try
			{
				// The requested flag is lowercased before lookup, so 'U' and 'u' read the same
				// count.
				var key = char.ToLower(feature);
				if (countsFromCloud.ContainsKey(key))
					return countsFromCloud[key];
			}
			catch (KeyNotFoundException) { }

			return 0;
		}

		/// <summary>
		/// Returns DateTime.MaxValue with no handle. It returns DateTime.MinValue when the
		/// checkout's start text is not day, abbreviated month and year, read with the invariant
		/// culture.
		/// </summary>
		public DateTime StartDate
		{
			get
			{
				if (!IsHandleValid()) return DateTime.MaxValue;

				if (!DateTime.TryParseExact(
						RlmNative.aY(RlmNative.V(currentCheckout))
						, "dd-MMM-yyyy"
						, CultureInfo.InvariantCulture
						, DateTimeStyles.None
						, out var result))
					result = DateTime.MinValue;

				return result;
			}
		}

		public DateTime KillDate
		{
			get
			{
				if (!IsHandleValid()) return DateTime.MinValue;

				// A rehost checkout's stored expiration takes precedence over the checkout's own
				// value.
				var kd = temporaryLicenseExpiration ?? RlmNative.aY(RlmNative.h(currentCheckout));
				if (DateTime.TryParseExact(
						kd
						, new[] { "dd-MMM-yyyy", "d-MMM-yyyy" }
						, CultureInfo.InvariantCulture
						, DateTimeStyles.None
						, out var result))
				{
					// A day-only value is moved to the last second of that day, so the license
					// stays valid through its final day. Values parsed by the year-month-day
					// format below keep midnight.
					if (result.TimeOfDay.Equals(TimeSpan.Zero))
						result = result.AddDays(1).AddSeconds(-1);
				}
				else if (!DateTime.TryParseExact(
							 kd
							 , "yyyy-M-dd"
							 , CultureInfo.InvariantCulture
							 , DateTimeStyles.None
							 , out result))
					result = DateTime.MaxValue;			// Never expires.

				return result;
			}
		}

		/// <summary>
		/// Expects "year.month" text and returns the last second of that month; a leap-year
		/// February gives day 29 at 23:59:59. Blank text, or text that does not split into two
		/// parts, yields DateTime.MinValue. Both parts must parse as integers and the month must be
		/// 1–12, or the calls below throw.
		/// </summary>
		public DateTime EndMaintenanceDate
		{
			get
			{
				if (!IsHandleValid()) return DateTime.MinValue;

				var maintExpString = temporaryLicenseVer ?? RlmNative.aY(RlmNative.Y(currentCheckout));
				var d = DateTime.MinValue;
				if (!string.IsNullOrWhiteSpace(maintExpString))
				{
					var maintExpArray = maintExpString.Split(new[] { '.' });
					if (maintExpArray is { Length: 2 })
					{
						var year = int.Parse(maintExpArray[0]);
						var month = int.Parse(maintExpArray[1]);
						d = new DateTime(year, month, DateTime.DaysInMonth(year, month));
						d = d.AddDays(1).AddSeconds(-1);
					}
				}

				return d;
			}
		}

		/// <summary>
		/// Maps count keys from GetCount to display names; any other key, including '+', shows as
		/// "???".
		/// </summary>
		private string describeFeature(char flag) =>
			flag switch
				{
					'u' => "Users",
					'q' => "OptQuest users",
					's' => "Schedulers",
					'e' => "Experimenters",
					'a' => "Essentials",
					_ => "???"
				};

		/// <summary>
		/// Null for non-portal prefixes. Otherwise it is a single line listing each cached count
		/// above zero, so it relies on GetCount having filled countsFromCloud first.
		/// </summary>
		public IEnumerable<string> InstalledLicenseSummaries
		{
			get
			{
				if (!isPortalLicense) return null;

				return Enumerable.Repeat(
					"Dorvetec Portal:  "
					+ string.Join("  ", countsFromCloud.Keys.Where(k => countsFromCloud[k] > 0).Select(k => $"{describeFeature(k)}: {countsFromCloud[k]}"))
					, 1);
			}
		}

		public event EventHandler<AuthenticationEventArgs> AuthenticationCompleted;

		/// <summary>
		/// Always reports null and ignores assignments.
		/// </summary>
		public bool? ReturnLicenseOnExit
		{
			get => null;
			set { }
		}

		/// <summary>
		/// Null is rejected first because the regex calls throw on null. Otherwise a serial key, a
		/// cloud line or a host:port pair each counts as recognized.
		/// </summary>
		public bool IsThisOneOfYours(string keyCandidate)
		{
			if (keyCandidate is null) return false;
			if (SerialNumberPattern.IsMatch(keyCandidate)) return true;
			if (RlmCloudLineRegex.IsMatch(keyCandidate)) return true;

			var match = parsePortHostKey(keyCandidate);
			return match != null;
		}

		public bool IsSerialKey(string aLine)
		{
			return SerialNumberPattern.IsMatch(aLine);
		}

		public bool IsCustomerServerLine(string aLine)
		{
			return RlmCloudLineRegex.IsMatch(aLine);
		}

		/// <summary>
		/// On any failure host stays null and portNumber keeps the 5053 fallback, so callers may
		/// read the port even when false is returned.
		/// </summary>
		public bool TryParseEndpoint(string candidate, out string host, out uint portNumber)
		{
			host = null;
			portNumber = fallbackServerPort;
			if (candidate == null)
				return false;
			var captures = parsePortHostKey(candidate);
			if (captures is null)
				return false;

			host = captures.Value.host;
			portNumber = captures.Value.portNumber;
			return true;
		}

		/// <summary>
		/// The name is the customer, then "-https" only for port 443, then "-", the server host and
		/// ".lic". For customer "abc" and host H, port 443 gives "abc-https-H.lic" and port 5053
		/// gives "abc-H.lic". fileName changes only when the line matches.
		/// </summary>
		private bool tryCloudLine(string aLine, ref string fileName)
		{
			var match = RlmCloudLineRegex.Match(aLine);
			if (!match.Success) return false;

			fileName = match.Groups[1].Value;
			if (match.Groups[3].Value == "443")
				fileName = fileName + "-https";
			fileName = fileName + "-" + match.Groups[2].Value + ".lic";
			return true;
		}

		/// <summary>
		/// Only the retry timer is released here; the native handle is closed by ShutdownLicensing.
		/// </summary>
		public void Dispose()
		{
			retryTimer?.Dispose();
			retryTimer = null;
		}

		#region Fields

		/// <summary>
		/// Set through SetSyncInvoker; after licensing recovers, onHeartbeat schedules
		/// postStatusAfterDelay through this target.
		/// </summary>
		private ISynchronizeInvoke optionalInvokeTarget;

		/// <summary>
		/// IntPtr.Zero means licensing is closed; IsHandleValid tests this, and ShutdownLicensing
		/// sets it back to zero.
		/// </summary>
		private IntPtr rlmHandle;

		/// <summary>
		/// IntPtr.Zero means no checkout. Each path that drops a checkout passes it to RlmNative.B
		/// first and then zeroes it.
		/// </summary>
		private IntPtr currentCheckout;

		private System.Timers.Timer retryTimer;

		/// <summary>
		/// Built with += by checkoutRlm and set from exception messages in init; init shows it when
		/// status stays -1.
		/// </summary>
		private string _failureSummary;

		private readonly string appVersion;

		private readonly string featurePrefix;

		private readonly string requestedFeature;

		/// <summary>
		/// When set, a requested feature is checked out with the count summed by
		/// countFeaturesWithName instead of 1.
		/// </summary>
		private readonly bool checkoutAllLicenses;

		private readonly ActivationResults activationResults;

		/// <summary>
		/// Guards HasLicense's checkout attempt and Restart. Monitor locks are re-entrant, so
		/// Restart can read HasLicense while already holding this lock.
		/// </summary>
		private readonly object statusLock = new object();

		/// <summary>
		/// Starts true and is only ever set false, by init or ShutdownLicensing. Only the first
		/// init can therefore take the cloud-edition branch, and checkoutRlm prefers the first
		/// cloud edition only until the first shutdown.
		/// </summary>
		private bool attemptLoadDefaultLicense = true;

		/// <summary>
		/// Kept in a field so the same delegate object stays reachable for the manager's lifetime
		/// and is reused on every registration.
		/// </summary>
		private RlmNative.HeartbeatCallback heartbeatCallbackThunk;

		/// <summary>
		/// Feature names found by getFeatures; when the set is non-empty it limits which editions
		/// checkoutRlm tries.
		/// </summary>
		private HashSet<string> editionsFromCloud = new HashSet<string>();

		private ILicenseUi licenseSelector;

		/// <summary>
		/// UTC start of the current failure run, or null while licensed. licenseFailed sets it; a
		/// good heartbeat and resetGracePeriod clear it.
		/// </summary>
		private DateTime? whenGraceStarts;

		/// <summary>
		/// Together with unlicensedEventPosted, makes the grace warning and the unlicensed notice
		/// post once per failure run.
		/// </summary>
		private bool graceStartedEventPosted;

		private bool unlicensedEventPosted;

		private bool reloadFirstAuthorizeRlm;

		/// <summary>
		/// Filled only for rehost checkouts; when non-null, these override the checkout's
		/// organization, maintenance and expiry values.
		/// </summary>
		private string temporaryLicenseOrg;

		private string temporaryLicenseVer;

		private string temporaryLicenseExpiration;

		private byte[] errorState = new byte[INTERNAL_ERROR_TEXT_LEN+1];

		/// <summary>
		/// Rebuilt by each getFeatures call and read by GetLicenseOptions.
		/// </summary>
		private readonly List<LicenseEntry> featuresFromCloudServer = new List<LicenseEntry>();

		private LicenseOption[] tmpLicenses;

		private readonly uint fallbackServerPort = 5053;

		/// <summary>
		/// Lets softCheckoutLicense ignore status -126 once per instance.
		/// </summary>
		private bool ignoreFirstHeartbeatFailure = true;

		/// <summary>
		/// Serializes licenseFailed's check-and-set of whenGraceStarts, which both the heartbeat
		/// and HasLicense reach.
		/// </summary>
		private object criticalSectionHandleStatus = new object();

		private Dictionary<char, int> countsFromCloud;

		/// <summary>
		/// Before this many seconds of failure, heartbeats only trace; from here up to
		/// MaximumGracePeriodSeconds the grace warning is posted.
		/// </summary>
		private const int GraceWarningDelaySeconds = 120;

		/// <summary>
		/// HasLicense keeps returning true until a failure has lasted this long.
		/// </summary>
		private const int MaximumGracePeriodSeconds = 600;

		private const int HeartbeatIntervalSeconds = 30;

		/// <summary>
		/// Order matters, because checkoutRlm tries editions in this order and keeps the first
		/// success. Code is joined to the feature prefix to form feature names, Shortcut serves
		/// HasFeature, and GetEdition returns Label. Entries with a blank Label are left out of the
		/// option list.
		/// </summary>
		private readonly List<ProductDescriptor> editionProductTags = new List<ProductDescriptor>
														 {
															 new(';', "rps", "RPS")
														   , new('R', "rps-rt", "RPS Runtime")
														   , new('*', "n", "Enterprise")
														   , new('=', "pro", "Professional")
														   , new('[', "pro-rt", "Professional Runtime")
														   , new('@', "e", "Team")
														   , new('>', "ueu", "Academic")
														   , new('<', "ue", "Academic")
														   , new('$', "u", "Academic")
														   , new('-', "academic", "Academic")
														   , new('#', "student", "Student")
														   , new('^', "sc", "Scheduling")
														   , new('!', "d", "Design")
														   , new('~', "x", "Express")
														   , new('_', "portal", "Portal")
														   , new('?', "p", null)
														   , new('%', "partner", "Partner")
														   , new('&', "i", "Internal")
														 };

		private const uint INTERNAL_ERROR_TEXT_LEN = 512;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Parameterized constructor.  Initializes licensing and checks out a license if one is available.
		/// </summary>
		public LicenseManager(string htFeature, string feature, ILicenseUi detailSelector, ActivationResults p_kRepo, string version, bool useLast = false)
		{
			// Configuration is stored before init runs, because init reads requestedFeature,
			// featurePrefix and appVersion.
			licenseSelector = detailSelector;
			featurePrefix = htFeature;
			requestedFeature = feature;
			activationResults = p_kRepo;
			appVersion = version;
			checkoutAllLicenses = useLast;

			init();
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Must be called before a grace period can end in recovery, because onHeartbeat then calls
		/// BeginInvoke on this target.
		/// </summary>
		public void SetSyncInvoker(ISynchronizeInvoke target)
		{
			optionalInvokeTarget = target;
		}

		/// <summary>
		/// status starts at -1, so when opening throws or neither branch runs, the error shown
		/// later is the stored _failureSummary instead of native text.
		/// </summary>
		private void init()
		{
			var ua = new AppSettingsReader();
			var driver = ua.a("Driver");
			var roamedLicense = ua.a("RoamedLicense");

			// The cloud path needs NameComparer.A(driver, "R") to hold and a non-blank
			// "RoamedLicense" value.
			var useCloud = NameComparer.A(driver, "R") && !string.IsNullOrWhiteSpace(roamedLicense);

			var status = -1;

			if (attemptLoadDefaultLicense && useCloud && string.IsNullOrWhiteSpace(requestedFeature))
			{
				try
				{
					// This first handle is opened with a null directory; the second attempt below
					// uses appDataDir.
					rlmHandle = RlmNative.A(null, appVersion, null);
					status = RlmNative.A(rlmHandle);
				}
				catch (Exception e)
				{
					_failureSummary = e.Message;
					Trace.WriteLine("init-r: " + e.Message);
				}

				if (status == 0)
				{
					editionsFromCloud = getFeatures(currentLicYrMo, roamedLicense);
				}

				// If no usable edition came back, because the status was nonzero or the set was
				// empty, the handle is closed so the block below reopens it from appDataDir.
				if (string.IsNullOrWhiteSpace(editionsFromCloud.FirstOrDefault()))
				{
					ShutdownLicensing();
				}
			}
			else
				attemptLoadDefaultLicense = false;

			// Runs when the cloud branch was skipped or shut itself down.
			if (!IsHandleValid())
			{
				try
				{
					rlmHandle = RlmNative.A(appDataDir, appVersion, null);
					status = RlmNative.A(rlmHandle);
				}
				catch (Exception e)
				{
					_failureSummary = e.Message;
					Trace.WriteLine("init: " + e.Message);
				}

				if (status == 0 && string.IsNullOrWhiteSpace(requestedFeature))
				{
					var temporaryLicenseCategory = ua.a("TemporaryLicenseEdition");
					editionsFromCloud = getFeatures(currentLicYrMo, temporaryLicenseCategory);
					// A stored "TemporaryLicenseEdition" value that finds nothing is cleared with
					// the other temporary keys, and features are fetched again for any edition.
					if (temporaryLicenseCategory != null && editionsFromCloud.Count == 0)
					{
						clearTemporaryLicenseInfo();
						editionsFromCloud = getFeatures(currentLicYrMo, null);
					}
				}
			}

			// If all else failed, report that info if we can.
			if (status != 0 && this.licenseSelector != null)
			{
				string errbuf;
				// -1 means no native status was obtained, so the stored exception text is shown;
				// any other code is turned into native error text.
				if (status == -1)
					errbuf = _failureSummary;
				else
				{
					var errText = new byte[INTERNAL_ERROR_TEXT_LEN+1];
					errbuf = RlmNative.aY(RlmNative.A(status, errText));
				}
				this.licenseSelector.ShowInformation(LicenseMessages.J(), LicenseMessages.h(), LicenseMessages.H() + Environment.NewLine + Environment.NewLine + errbuf, null);
			}

			// Runs even after a failed open; softCheckoutLicense returns at once when the handle
			// is invalid.
			softCheckoutLicense();
		}

		/// <summary>
		/// Shutdown, reinitialization and the HasLicense read all happen under statusLock, so a
		/// concurrent HasLicense read cannot fall between these steps.
		/// </summary>
		public bool Restart()
		{
			lock (statusLock)
			{
				ShutdownLicensing();
				init();
				return HasLicense;
			}
		}

		public bool IsHandleValid() => rlmHandle != IntPtr.Zero;

		public bool HasCheckout() => rlmHandle != IntPtr.Zero && currentCheckout != IntPtr.Zero;

		public bool IsTemporary()
		{
			if (!HasCheckout())
				return false;

			if (RlmNative.t(currentCheckout) == 1) return true;
			if (RlmNative.x(currentCheckout) == 1) return true;

			return !string.IsNullOrWhiteSpace(RlmNative.aY(RlmNative.K(currentCheckout)));
		}

		public bool IsRoamedLicenseHandle()
		{
			if (!HasCheckout())
				return false;

			return RlmNative.s(currentCheckout) == 1;
		}

		public bool IsRehostLicense()
		{
			if (!HasCheckout())
				return false;

			// A null line string gives false.
			return RlmNative.aY(RlmNative.K(currentCheckout))?.StartsWith("rehost=") ?? false;
		}

		public bool IsCloudLicense()
		{
			if (!HasCheckout())
				return false;

			// A server string containing the cloud host fragment marks a cloud checkout;
			// RoamLicense refuses those.
			return RlmNative.aY(RlmNative.T(currentCheckout))?.Contains("rlmcloud.com") ?? false;
		}

		public int GetLicenseCount()
		{
			if (!HasCheckout())
				return 0;

			return RlmNative.m(currentCheckout);
		}

		/// <summary>
		/// Never returns null: having no checkout and a null native string both give an empty
		/// string.
		/// </summary>
		public string GetServerAddress()
		{
			var result = HasCheckout() ? RlmNative.aY(RlmNative.T(currentCheckout)) : null;
			if (result is null) result=string.Empty;
			return result;
		}

		public string GetLicenseLine()
		{
			var result = HasCheckout() ? RlmNative.aY(RlmNative.K(currentCheckout)) : null;
			if (result is null) result=string.Empty;
			return result;
		}

		/// <summary>
		/// Returns a string containing the license properties.
		/// </summary>
		public string GetLicenseInfo()
		{
			if (!IsHandleValid())
				return string.Empty;

			var features = new List<string>();
			// The one buffer is reused for every property; copyStatProperty clears it each time.
			var buff = new byte[77];

			// Values are appended in this call order and joined by single spaces, and blank ones
			// are left out.
			copyStatProperty(1, ref features, ref buff);
			copyStatProperty(20, ref features, ref buff);
			copyStatProperty(14, ref features, ref buff);
			copyStatProperty(3, ref features, ref buff);
			copyStatProperty(6, ref features, ref buff);

			return string.Join(" ", features);
		}

		/// <summary>
		/// Maps the checked-out feature name to its table Label. An unlisted name is returned as it
		/// stands, and no checkout gives an empty string.
		/// </summary>
		public string GetEdition()
		{
			string result = null;
			if (HasCheckout())
			{
				result = RlmNative.aY(RlmNative.S(currentCheckout));
				if (result != null)
					foreach (var e in editionProductTags)
						if (result == "dorvetec-" + e.Code)
							return e.Label;
			}

			if (result is null) result = string.Empty;
			return result;
		}

		/// <summary>
		/// Used both as the directory for the second handle and as the folder where license files
		/// are written.
		/// </summary>
		private string appDataDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorvetec");

		private string activationFile(string name) => Path.Combine(appDataDir, name);

		/// <summary>
		/// A non-blank "ActivationUrl" value overrides the built-in default.
		/// </summary>
		private static string serverActivationUrl
		{
			get
			{
				var ua = new AppSettingsReader();
				var platformActivationUrl = ua.a("ActivationUrl");
				if (!string.IsNullOrWhiteSpace(platformActivationUrl))
					return platformActivationUrl;

				return "http://rlmactivation.example";
			}
		}

		public ActivationResults.ActivationResult GetConfigValue(string idType)
		{
			return activationResults.c(idType);
		}

		/// <summary>
		/// Writes up to two files into appDataDir: Server.lic from lic and port, and a cloud file
		/// named by tryCloudLine. error collects messages from both writes. Restart runs only when
		/// error stays null, so a partial failure leaves the current session as it is.
		/// </summary>
		public void WriteLicenseFiles(string lic, int port, string cloudConnectionString, out string error)
		{
			error = null;
			string path = null;


			try
			{
				// Any failure creating the directory propagates to the caller.
				if (!Directory.Exists(appDataDir))
					Directory.CreateDirectory(appDataDir);
			}
			catch { throw; }

			if (!string.IsNullOrWhiteSpace(lic))
			{
				path = Path.Combine(appDataDir, "Server.lic");
				try
				{
					using FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
					using StreamWriter fw = new StreamWriter(fs);
					// lic "licsrv" with port 5053 writes "SERVER licsrv ANY 5053"; FileMode.Create
					// replaces any existing Server.lic.
					fw.WriteLine(string.Format(@"SERVER {0} ANY {1}", lic, port));
				}
				catch (Exception e)
				{
					error = "There was a problem writing to the file '" + path + "'.\nError message: " + e.Message;
				}
			}

			if (!string.IsNullOrWhiteSpace(cloudConnectionString))
			{
				// On success path becomes the bare file name, which is combined with appDataDir
				// below. Appending to a null error simply starts the message.
				if (!tryCloudLine(cloudConnectionString, ref path))
					error += "The cloud connection string \"" + cloudConnectionString + "\" is invalid.";
				else
				{
					path = Path.Combine(appDataDir, path);

					try
					{
						using FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
						using StreamWriter fw = new StreamWriter(fs);
						fw.WriteLine(cloudConnectionString);
					}
					catch (Exception e)
					{
						error += "There was a problem writing to the file '" + path + "'.\nError message: " + e.Message;
					}
				}
			}
			if (error is null)
				Restart();
		}

		/// <summary>
		/// Stores the day count under "Roam", then checks the current feature in and out so the
		/// value applies. On success it records the feature under "RoamedLicense"; on failure it
		/// returns native error text and calls B on "Roam". Either way it ends with one more
		/// checkout. Cloud checkouts are refused.
		/// </summary>
		public bool RoamLicense(int days, ref string error)
		{
			if (IsCloudLicense())
			{
				error = "Roaming is currently disabled for cloud licensing.";
				return false;
			}

			var a = new AppSettingsReader();
			var returnVal = false;
			a.A("Roam", days.ToString());
			// Read before check-in, because softCheckinKey zeroes currentCheckout.
			var prevFeature = RlmNative.aY(RlmNative.S(currentCheckout));

			softCheckinKey();
			var status = checkoutRlm(prevFeature);
			if (status == 0)
			{
				// Validity period has been adjusted. Need to reload license with checkout date within window of validity.
				returnVal = true;
				a.A("RoamedLicense", prevFeature);
				softCheckinKey();
			}
			else
			{
				var errbuf = new byte[INTERNAL_ERROR_TEXT_LEN+1];
				error = RlmNative.aY(RlmNative.A(status, errbuf));
				a.B("Roam");
			}

			checkoutRlm(prevFeature);	// Reload prior/default state.
			return returnVal;
		}

		/// <summary>
		/// Sets "Roam" to "-1" and checks out again. On failure the old "Roam" value is written
		/// back, the feature is rechecked with whenAuthorized, and native error text is returned.
		/// On success both roam keys go through B and the feature is checked out without roaming.
		/// Rehost and non-roamed checkouts are refused.
		/// </summary>
		public bool ReturnRoamedLicense(ref string error)
		{
			if (IsRehostLicense())
			{
				error = "Roaming is currently disabled for cloud licensing.";
				return false;
			}

			if (!IsRoamedLicenseHandle())
			{
				error = "No roamed license to return";
				return false;
			}

			var a = new AppSettingsReader();
			var oldroam = a.a("Roam");
			a.A("Roam", "-1");
			var prevFeature = RlmNative.aY(RlmNative.S(currentCheckout));

			softCheckinKey();
			var status = checkoutRlm(prevFeature);
			if (status != 0)
			{
				a.A("Roam", oldroam);
				checkoutRlm(prevFeature, whenAuthorized: true);
				var errbuf = new byte[INTERNAL_ERROR_TEXT_LEN+1];
				error = RlmNative.aY(RlmNative.A(status, errbuf));
				return false;
			}

			a.B("Roam");
			a.B("RoamedLicense");
			softCheckinKey();
			checkoutRlm(prevFeature);
			return true;
		}

		/// <summary>
		/// Only rehost checkouts load these values; otherwise the fields keep what they held until
		/// clearTemporaryLicenseInfo resets them.
		/// </summary>
		private void loadTemporaryLicenseProperties()
		{
			if (IsRehostLicense())
			{
				var ua = new AppSettingsReader();
				temporaryLicenseOrg = ua.a("TemporaryLicenseOrganization");
				temporaryLicenseVer = ua.a("TemporaryLicenseVersion");
				temporaryLicenseExpiration = ua.a("TemporaryLicenseExpiration");
			}
		}

		private void clearTemporaryLicenseInfo()
		{
			var ua = new AppSettingsReader();
			ua.B("TemporaryLicenseEdition");
			ua.B("TemporaryLicenseOrganization");
			temporaryLicenseOrg = null;
			ua.B("TemporaryLicenseVersion");
			temporaryLicenseVer = null;
			ua.B("TemporaryLicenseExpiration");
			temporaryLicenseExpiration = null;
		}

		private void postStatusMessage(string message, string details, bool sticky = false, bool requiresLicense = false)
		{
			// An empty message with requiresLicense false is posted throughout this class to clear
			// a shown status; with no handler attached nothing happens.
			AuthenticationCompleted?.Invoke(this, new AuthenticationEventArgs(message, details, sticky, requiresLicense));
		}

		/// <summary>
		/// With no UI object this returns false at once. While the first-time flag is set,
		/// licensing restarts behind a progress notification that the using block disposes;
		/// otherwise HasLicense is read only for its side effects. The form's result is returned.
		/// </summary>
		public bool ManageLicensing(bool licenseRequired, string params_)
		{
			if (licenseSelector != null)
			{
				if (attemptLoadDefaultLicense)
				{
					using (licenseSelector.CreateProgressNotification())
						Restart();
				}
				else
					_ = HasLicense;

				if (licenseSelector.ShowForm(this, params_))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Accepts "host:port", with a host of letters, digits and -._~%; "licsrv:5053" gives
		/// ("licsrv", 5053). Anything else, including a missing port, gives null.
		/// </summary>
		private (string host, uint portNumber)? parsePortHostKey(string line)
		{
			var match = Regex.Match(line, @"^([a-zA-Z0-9\-._~%]+):(\d+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromSeconds(2));
			if (match.Success)
				return (match.Groups[1].Value.ToString(), uint.Parse(match.Groups[2].Value));
			return null;
		}

		/// <summary>
		/// A serial number is sent for activation and the reply is saved as a .lic file. A
		/// host:port pair or a cloud line goes through WriteLicenseFiles. Success leaves ret 0 and
		/// msg null and restarts licensing; unrecognized text returns false with a message naming
		/// the key.
		/// </summary>
		public bool Authenticate(string line, out int ret, out string msg)
		{
			ret = -1;
			(string host, uint portNumber)? parsePortRet;
			parsePortRet = default;
			if (SerialNumberPattern.IsMatch(line))
			{
				// If the call below throws, msg holds the exception text and result stays -1.
				ret = 0;
				msg = null;
				// The saved data stops at the first zero byte, or at length minus one when there
				// is none.
				var requestData = new byte[3073];
				var result = -1;

				try
				{
					result = RlmNative.A(rlmHandle, serverActivationUrl, line, 1, requestData, IntPtr.Zero);
				}
				catch (Exception e)
				{
					msg = e.Message;
					Trace.WriteLine("auth: " + e.Message);
				}

				if (result >= 0)
				{
					var name = line + ".lic";
					var n = 1;
					// Keeps earlier activations: if "K.lic" exists the next names tried are "K
					// (1).lic", "K (2).lic" and so on.
					while (File.Exists(activationFile(name)))
					{
						name = $"{line} ({n}).lic";
						n++;
					}
					using (var strm = File.OpenWrite(activationFile(name)))
					{
						var end = Array.IndexOf(requestData, (byte)0);
						if (end == -1)
							end = requestData.Length - 1;
						strm.Write(requestData, 0, end);
					}

					Restart();
					return true;
				}

				ret = result;
				// -1 leaves msg as any exception set it; every other failing code gets native
				// error text.
				if (result != -1)
				{
					var errbuf = new byte[INTERNAL_ERROR_TEXT_LEN+1];
					msg = "Error requesting activation." + Environment.NewLine + RlmNative.aY(RlmNative.A(IntPtr.Zero, rlmHandle, errbuf));
				}
			}
			else if ((parsePortRet = parsePortHostKey(line)).HasValue)
			{
				// WriteLicenseFiles restarts on its own success; ret reflects whether it reported
				// an error.
				WriteLicenseFiles(parsePortRet.Value.host, (int)parsePortRet.Value.portNumber, string.Empty, out var activationMessage);
				ret = activationMessage is null ? 0 : -1;
				msg = activationMessage;
			}
			else if (IsCustomerServerLine(line))
			{
				WriteLicenseFiles(string.Empty, 0, line, out var cs__ret);
				ret = cs__ret == null ? 0 : -1;
				msg = cs__ret;
			}
			else
				msg = "This key, '" + line + "', was not recognized";

			if ((ret == 0) && (msg is null))
			{
				Restart();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Selecting reopens licensing if the handle was closed and returns quietly if that fails.
		/// It then clears the one-try flag so HasLicense may check out again, and registers the
		/// heartbeat when licensed.
		/// </summary>
		public void Selected(bool selected)
		{
			if (selected)
			{
				// Return early if we couldn't re-instate licensing.
				if (!IsHandleValid())
				{
					init();
					if (!IsHandleValid())
						return;
				}

				reloadFirstAuthorizeRlm = false;

				if (HasLicense) softCheckoutLicense();
			}
			else
				ShutdownLicensing();
		}

		public void FeatureStart(string feature)
		{
		}

		public void FeatureEnd(string feature)
		{
		}

		/// <summary>
		/// Clears grace state and posts an empty status before checking in and closing. The finally
		/// block zeroes the handle, ends the first-time path and drops cached options even if
		/// closing throws.
		/// </summary>
		public void ShutdownLicensing()
		{
			resetGracePeriod();

			softCheckinKey();

			try { RlmNative.b(rlmHandle); }
			catch (Exception e) { Trace.WriteLine("close: " + e.Message); }
			finally
			{
				rlmHandle = IntPtr.Zero;
				attemptLoadDefaultLicense = false;
				tmpLicenses = null;
			}
		}

		/// <summary>
		/// Uses ExpiryInfo.ExpiryDate when it holds any ticks, else local now; the month is padded
		/// to two digits, so March gives ".03".
		/// </summary>
		private string currentLicYrMo
		{
			get
			{
				var date = ExpiryInfo.ExpiryDate.Ticks > 0 ? ExpiryInfo.ExpiryDate : DateTime.Now;
				return date.Year.ToString() + "." + date.Month.ToString("00");
			}
		}

		/// <summary>
		/// The buffer is cleared first so a shorter value carries no bytes left by a longer one;
		/// trailing NULs are trimmed and blank values skipped.
		/// </summary>
		private void copyStatProperty(int property, ref List<string> a_kList, ref byte[] a_kBuffer)
		{
			Array.Clear(a_kBuffer, 0, a_kBuffer.Length);
			if (RlmNative.A(rlmHandle, property, a_kBuffer) != IntPtr.Zero)
			{
				var propertyValue = Encoding.UTF8.GetString(a_kBuffer).TrimEnd('\0');
				if (!string.IsNullOrWhiteSpace(propertyValue))
					a_kList.Add(propertyValue);
			}
		}

		/// <summary>
		/// Replaces featuresFromCloudServer with the entries enumerated for the edition and
		/// version, and returns their keys as a set. An invalid handle or a zero enumeration
		/// pointer yields empty results.
		/// </summary>
		private HashSet<string> getFeatures(string version, string edition = null)
		{
			featuresFromCloudServer.Clear();

			var newBase = new HashSet<string>();
			if (IsHandleValid())
			{
				var rlm_features = RlmNative.a(rlmHandle, edition, version);
				if (rlm_features != IntPtr.Zero)
				{
					// Z is called once before the loop. The body reads the current entry, and the
					// loop continues while z returns 0, so a non-zero pointer yields at least one
					// entry.
					RlmNative.Z(rlm_features);
					do
					{
						var featureKey = RlmNative.aY(RlmNative.aA(rlm_features));
						var endDate = RlmNative.aY(RlmNative.aC(rlm_features));
						var server = RlmNative.aY(RlmNative.ab(rlm_features));
						var host = RlmNative.aY(RlmNative.aG(rlm_features));
						var startDate = RlmNative.aY(RlmNative.aO(rlm_features));
						// These two values are fetched and discarded.
						RlmNative.aY(RlmNative.ac(rlm_features));
						RlmNative.aY(RlmNative.aB(rlm_features));
						var usedCount = RlmNative.aD(rlm_features);
						var totalCount = RlmNative.aE(rlm_features);
						var shareable = RlmNative.aR(rlm_features);
						var trial = RlmNative.ar(rlm_features);
						var perpetual = RlmNative.aq(rlm_features);
						var floating = RlmNative.aQ(rlm_features);
						var reserved = RlmNative.an(rlm_features);

						featuresFromCloudServer.Add(new LicenseEntry(featureKey, endDate, server, usedCount, totalCount,
															host, startDate, shareable == 1, trial == 1, perpetual == 1, floating == 1,
															reserved));
						newBase.Add(featureKey);
					}
					while (RlmNative.z(rlm_features) == 0);
				}

				RlmNative.y(rlm_features);
			}

			return newBase;
		}

		/// <summary>
		/// Sums RlmNative.aD over every enumerated entry; the result is 0 when the handle is
		/// invalid or nothing is enumerated.
		/// </summary>
		private int countFeaturesWithName(string feature, string version)
		{
			var count = 0;
			if (IsHandleValid())
			{
				var rlm_features = RlmNative.a(rlmHandle, feature, version);
				if (rlm_features != IntPtr.Zero)
				{
					RlmNative.Z(rlm_features);
					do
					{
						RlmNative.aD(rlm_features);
						count += RlmNative.aD(rlm_features);
					}
					while (RlmNative.z(rlm_features) == 0);
				}

				RlmNative.y(rlm_features);
			}

			return count;
		}

		/// <summary>
		/// Tries, in order of preference, the requested feature, a single chosen edition, or the
		/// first table edition that succeeds. It returns the native status, or -1 when the table
		/// walk finds nothing. Every failed checkout is released and zeroed before returning.
		/// </summary>
		private int checkoutRlm(string forEdition = null, bool whenAuthorized = false)
		{
			if (HasCheckout())
				return 0;       // Already checked out.

			var yearMonth = currentLicYrMo;

			if (!string.IsNullOrEmpty(requestedFeature))
			{
				var licenseCount = 1;
				if (checkoutAllLicenses)
					licenseCount = countFeaturesWithName(featurePrefix + "-" + requestedFeature, yearMonth);
				currentCheckout = RlmNative.A(rlmHandle, featurePrefix + "-" + requestedFeature, yearMonth, licenseCount);
				var requestedStatus = RlmNative.a(currentCheckout);
				if (requestedStatus != 0)
				{
					RlmNative.B(currentCheckout);
					currentCheckout = IntPtr.Zero;
				}
				return requestedStatus;
			}

			var attemptCount = 0;
			var hostLockedCount = 0;
			var dorvetecUserCount = 0;
			var optQuestUserCount = 0;
			// Reset so the summary covers only this attempt.
			_failureSummary = null;
			var licensingConfig = new AppSettingsReader();
			var licAttemMsg = "RLM_ROAM=";
			var roam = licensingConfig.a("Roam");
			string feature;
			// Picks the first cloud edition while the first-time flag is set, else the caller's
			// edition, else the "RoamedLicense" value.
			if (attemptLoadDefaultLicense)
				feature = editionsFromCloud.FirstOrDefault();
			else if (forEdition != null)
				feature = forEdition;
			else
				feature = licensingConfig.a("RoamedLicense");

			if (!string.IsNullOrEmpty(feature))
			{
				// The roam value is passed in a "RLM_ROAM=" string before the checkout and the
				// bare prefix afterwards; whenAuthorized forces "0".
				var envVal = whenAuthorized ? "0" : roam;
				RlmNative.A(licAttemMsg + envVal);
				currentCheckout = RlmNative.A(rlmHandle, feature, yearMonth, 1);
				RlmNative.A(licAttemMsg);
				var status = RlmNative.a(currentCheckout);
				if (status == 0)
				{
					loadTemporaryLicenseProperties();
					return 0;
				}

				// Status -3 on a chosen edition calls B for "Roam" and "RoamedLicense", so later
				// attempts do not reuse them.
				if (status == -3)
				{
					roam = null;
					licensingConfig.B("Roam");
					licensingConfig.B("RoamedLicense");
				}

				RlmNative.B(currentCheckout);
				currentCheckout = IntPtr.Zero;
				return status;
			}

			// When getFeatures found editions, only those present, compared case-insensitively,
			// are tried. A success with a roam value is remembered under "RoamedLicense".
			foreach (var f in editionProductTags)
			{
				feature = featurePrefix + "-" + f.Code;
				if (editionsFromCloud.Count > 0 && !editionsFromCloud.Contains(feature, StringComparer.InvariantCultureIgnoreCase))
					continue;
				currentCheckout = RlmNative.A(rlmHandle, feature, yearMonth, 1);

				var status = RlmNative.a(currentCheckout);
				if (status == 0)
				{
					if (!string.IsNullOrEmpty(roam))
						licensingConfig.A("RoamedLicense", feature);

					loadTemporaryLicenseProperties();
					return 0;
				}
				RlmNative.B(currentCheckout);
				currentCheckout = IntPtr.Zero;

				// These statuses stop the walk at once with a general summary, plus a handshake
				// note for -70; the other statuses are counted and summarized after the loop.
				if (status == -34
					|| status == -17
					|| status == -20
					|| status == -43
					|| status == -70
					|| status == -21)
				{
					if (status == -70)
						_failureSummary += "RLMCloud returned RLM_EL_BADHANDSHAKE";
					_failureSummary += ResourceStrings.TB();
					return status;
				}

				if (status == -22)
					hostLockedCount++;
				else if (status == -6)
					attemptCount++;
				else if (status == -3)
					dorvetecUserCount++;
				else if (status == -37)
					optQuestUserCount++;
			}

			// Each counter adds its text once, however many editions hit it.
			if (hostLockedCount > 0)
				_failureSummary += ResourceStrings.TA();

			if (attemptCount > 0)
				_failureSummary += ResourceStrings.Ta();

			if (dorvetecUserCount > 0)
				_failureSummary += ResourceStrings.Tb();

			if (optQuestUserCount > 0)
				_failureSummary += ResourceStrings.TC();

			return -1;
		}

		/// <summary>
		/// Checkin the issued key if we have one.
		/// </summary>
		private void softCheckinKey()
		{
			// The finally block zeroes the checkout and clears the one-try flag even if check-in
			// throws, so HasLicense will attempt a fresh checkout.
			try { RlmNative.B(currentCheckout); }
			catch (Exception e) { Trace.WriteLine("in: " + e.Message); }
			finally
			{
				currentCheckout = IntPtr.Zero;
				reloadFirstAuthorizeRlm = false;
			}
		}

		private void softCheckoutLicense()
		{
			if (!IsHandleValid())
				return;

			if (heartbeatCallbackThunk is null)
				heartbeatCallbackThunk = onHeartbeat;
			// Registration uses the 30-second interval. Status -126 is ignored only the first
			// time; any other nonzero status, or -126 later, is traced.
			var lastError = RlmNative.A(rlmHandle, HeartbeatIntervalSeconds, 1, heartbeatCallbackThunk);
			if (lastError != 0)
			{
				if (lastError == -126 && ignoreFirstHeartbeatFailure)
				{
					ignoreFirstHeartbeatFailure = false;
					return;
				}

				Trace.WriteLine($"rlm_auto_hb failed with status {lastError}");
			}
		}

		/// <summary>
		/// A failure starts the clock through licenseFailed. Under 120 s it only traces; from 120
		/// to 600 s it posts the grace warning once; past 600 s it posts an empty status on every
		/// failing beat. With 30-second beats the warning appears on the fifth failing beat.
		/// </summary>
		private void onHeartbeat(IntPtr handle, IntPtr license, int status, IntPtr data)
		{
			if (status != 0)
			{
				licenseFailed(status);
				var m = RlmNative.aY(RlmNative.A(status, errorState));
				// licenseFailed has just ensured whenGraceStarts holds a value.
				var seconds = (DateTime.UtcNow - whenGraceStarts.Value).TotalSeconds;
				if (seconds < GraceWarningDelaySeconds)
				{
					Trace.WriteLine($"Licensing still in error after {seconds:F0}s; status = {status} '{m}'.");
					return;
				}

				if (seconds < MaximumGracePeriodSeconds)
				{
					Trace.WriteLine($"Licensing still in error after {seconds:F0}s; status = {status} '{m}'. Now in grace period.");
					if (!graceStartedEventPosted)
					{
						postStatusMessage(LicenseMessages.c(), string.Empty, sticky: true, requiresLicense: true);
						graceStartedEventPosted = true;
					}
				}
				else
				{
					postStatusMessage(string.Empty, string.Empty, sticky: true, requiresLicense: false);
					Trace.WriteLine($"Licensing still in error after {seconds:F0}s; status = {status} '{m}'. Now unlicensed.");
				}
			}
			else
			{
				Trace.WriteLine("Licensing restored.");
				if (graceStartedEventPosted)
				{
					postStatusMessage(LicenseMessages.D(), string.Empty, sticky: true, requiresLicense: false);
					// The delayed clear runs through optionalInvokeTarget, which must already be
					// set.
					optionalInvokeTarget.BeginInvoke(new Action(postStatusAfterDelay), null);
					graceStartedEventPosted = false;
					unlicensedEventPosted = false;
				}

				// Clearing the start ends grace counting in HasLicense and lets
				// postStatusAfterDelay post its clear.
				whenGraceStarts = null;
			}
		}

		/// <summary>
		/// Records only the first failure of a run; a zero status or an already running clock
		/// changes nothing.
		/// </summary>
		private void licenseFailed(int status)
		{
			if (status == 0) return;

			lock (criticalSectionHandleStatus)
			{
				if (!whenGraceStarts.HasValue)
				{
					whenGraceStarts = DateTime.UtcNow;
					graceStartedEventPosted = false;
					unlicensedEventPosted = false;
					var m = RlmNative.aY(RlmNative.A(status, errorState));
					Trace.WriteLine($"Licensing in error; status = {status} '{m}'. Waiting to report grace period.");
				}
			}
		}

		private void resetGracePeriod()
		{
			whenGraceStarts = null;
			graceStartedEventPosted = false;
			unlicensedEventPosted = false;
			postStatusMessage(string.Empty, string.Empty, sticky: true, requiresLicense: false);
		}

		/// <summary>
		/// True only during the first 600 seconds after whenGraceStarts, and false when no failure
		/// is recorded.
		/// </summary>
		private bool isInGracePeriod()
		{
			return whenGraceStarts.HasValue && (DateTime.UtcNow - whenGraceStarts.Value).TotalSeconds < MaximumGracePeriodSeconds;
		}

		private void postStatusAfterDelay()
		{
			// The restored message stays visible for 30 seconds and is cleared only if no new
			// failure run has started meanwhile.
			Task.Delay(30000).ContinueWith(_ =>
			{
				if (!whenGraceStarts.HasValue)
					postStatusMessage(string.Empty, string.Empty, sticky: true, requiresLicense: false);
			});
		}

		#endregion Methods

		#region Nested Types
		/// <summary>
		/// One enumerated feature captured by getFeatures; GetLicenseOptions reads its key, dates
		/// and flags.
		/// </summary>
		private class LicenseEntry
		{
			public LicenseEntry(string featureKey, string endDate, string server, int usedCount, int totalCount, string host, string startDate2, bool isShareable, bool isTrial, bool isPerpetual, bool isFloating, int reserved)
			{
				FeatureKey = featureKey;
				EndDate = endDate;
				Server = server;
				UsedCount = usedCount;
				TotalCount = totalCount;
				Host = host;
				StartDate2 = startDate2;
				IsShareable = isShareable;
				IsPerpetual = isPerpetual;
				IsTrial = isTrial;
				IsFloating = isFloating;
				Reserved = reserved;
			}

			public readonly string FeatureKey;

			public readonly string EndDate;

			public readonly string Server;

			public readonly int UsedCount;

			public readonly int TotalCount;

			public readonly string Host;

			public readonly string StartDate2;

			public readonly bool IsShareable;

			public readonly bool IsTrial;

			public readonly bool IsPerpetual;

			public readonly bool IsFloating;

			public readonly int Reserved;
		}

		private class ProductDescriptor
		{
			internal ProductDescriptor(char shortcut, string code, string label)
			{
				Shortcut = shortcut;
				Code = code;
				Label = label;
			}

			internal readonly char Shortcut;

			public readonly string Code;

			/// <summary>
			/// Used in the license options list.
			/// </summary>
			public readonly string Label;
		}

		/// <summary>
		/// Value is what SetDefaultLicense passes on, and ToString returns DisplayName so lists
		/// that format items show the label.
		/// </summary>
		private class LicenseOption
		{
			internal LicenseOption(string value, string displayName)
			{
				Value = value;
				DisplayName = displayName;
			}

			public readonly string Value;

			public readonly string DisplayName;

			public override string ToString() => DisplayName;
		}

		/// <summary>
		/// ManageLicensing uses ShowForm and CreateProgressNotification, and init calls
		/// ShowInformation when opening fails.
		/// </summary>
		public interface ILicenseUi
		{
			bool ShowForm(LicenseManager form, string params_);

			void ShowInformation(string title, string description, string message, string command);

			IDisposable CreateProgressNotification();
		}
		#endregion Nested Types
	}
}
