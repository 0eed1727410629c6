namespace App.Interop {

    /// <summary>
    ///   The licensing texts of the license managers and the license management form that the
    ///   generated half does not hold.
    /// </summary>
    internal partial class LicenseMessages {

        internal static string GetConfirmActivationMessage() {
            return ResourceManager.GetString("ConfirmActivationMsg", resourceCulture);
        }

        internal static string GetConfirmActivationTitle() {
            return ResourceManager.GetString("ConfirmActivationTitle", resourceCulture);
        }

        internal static string d() {
            return ResourceManager.GetString("d", resourceCulture);
        }

        internal static string E() {
            return ResourceManager.GetString("E", resourceCulture);
        }

        internal static string c() {
            return ResourceManager.GetString("c", resourceCulture);
        }

        internal static string D() {
            return ResourceManager.GetString("D", resourceCulture);
        }

        internal static string h() {
            return ResourceManager.GetString("h", resourceCulture);
        }

        internal static string H() {
            return ResourceManager.GetString("H", resourceCulture);
        }

        internal static string J() {
            return ResourceManager.GetString("J", resourceCulture);
        }

        internal static string GetLicensingTitle() {
            return ResourceManager.GetString("LicensingTitle", resourceCulture);
        }

        internal static string j() {
            return ResourceManager.GetString("j", resourceCulture);
        }
    }
}
