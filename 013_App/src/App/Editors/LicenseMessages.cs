namespace App.Editors {
    using System;
    
    
    /// <summary>
    ///   The licensing texts of the license managers and the license management form.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class LicenseMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal LicenseMessages() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("App.Editors.LicenseMessages", typeof(LicenseMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string GetConfirmActivationMessage() {
            return ResourceManager.GetString("ConfirmActivationMsg", resourceCulture);
        }

        internal static string GetConfirmActivationTitle() {
            return ResourceManager.GetString("ConfirmActivationTitle", resourceCulture);
        }

        /// <summary>
        /// Format of a perpetual license in the license options: {0} the edition, {1} the end date, {2} the start date.
        /// </summary>
        internal static string GetPerpetualLicenseOptionFormat() {
            return ResourceManager.GetString("LicenseOption_Perpetual_FormatString", resourceCulture);
        }

        /// <summary>
        /// Format of a shareable or trial license in the license options: {0} the edition, {1} the end date.
        /// </summary>
        internal static string GetTermLicenseOptionFormat() {
            return ResourceManager.GetString("LicenseOption_Term_FormatString", resourceCulture);
        }

        /// <summary>
        /// Posted when the license has been failing long enough that the grace period shows.
        /// </summary>
        internal static string GetGracePeriodMessage() {
            return ResourceManager.GetString("Licensing_GracePeriodMsg", resourceCulture);
        }

        /// <summary>
        /// Posted when the license is back after a grace period.
        /// </summary>
        internal static string GetLicensingRestoredMessage() {
            return ResourceManager.GetString("Licensing_RestoredMsg", resourceCulture);
        }

        internal static string GetLicensingStartFailedDescription() {
            return ResourceManager.GetString("LicensingStartFailedDescription", resourceCulture);
        }

        /// <summary>
        /// Shown with the licensing error text below it.
        /// </summary>
        internal static string GetLicensingStartFailedMessage() {
            return ResourceManager.GetString("LicensingStartFailedMsg", resourceCulture);
        }

        internal static string GetLicensingStartFailedTitle() {
            return ResourceManager.GetString("LicensingStartFailedTitle", resourceCulture);
        }

        internal static string GetLicensingTitle() {
            return ResourceManager.GetString("LicensingTitle", resourceCulture);
        }

        internal static string GetMaintenanceDateMissingMessage() {
            return ResourceManager.GetString("MaintenanceDateMissingMsg", resourceCulture);
        }
    }
}
