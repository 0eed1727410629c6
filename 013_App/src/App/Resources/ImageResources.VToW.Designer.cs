namespace App.Resources
{
    internal partial class ImageResources {
        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewEntityInstancesDuringRunSmall {
            get {
                object obj = Manager.GetObject("ViewEntityInstancesDuringRunSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewMapLarge {
            get {
                object obj = Manager.GetObject("ViewMapLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewMapSmall {
            get {
                object obj = Manager.GetObject("ViewMapSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewRotateLarge {
            get {
                object obj = Manager.GetObject("ViewRotateLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewRotateSmall {
            get {
                object obj = Manager.GetObject("ViewRotateSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewWalkingLarge {
            get {
                object obj = Manager.GetObject("ViewWalkingLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewWalkingSmall {
            get {
                object obj = Manager.GetObject("ViewWalkingSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewZoomInLarge {
            get {
                object obj = Manager.GetObject("ViewZoomInLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewZoomInSmall {
            get {
                object obj = Manager.GetObject("ViewZoomInSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewZoomOutLarge {
            get {
                object obj = Manager.GetObject("ViewZoomOutLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewZoomOutSmall {
            get {
                object obj = Manager.GetObject("ViewZoomOutSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        /// <summary>
        ///    Looks up a localized string.
        /// </summary>
        internal static string WarningBoxContinueRunningButtonText {
            get {
                return Manager.GetString("WarningBox_ContinueRunning_ButtonText", resourceCulture);
            }
        }
        /// <summary>
        ///    Looks up a localized string.
        /// </summary>
        internal static string WarningBoxDontShowThisAgainText {
            get {
                return Manager.GetString("WarningBox_DontShowThisAgain_Text", resourceCulture);
            }
        }
        /// <summary>
        ///    Looks up a localized string.
        /// </summary>
        internal static string WarningBoxEndProcessButtonText {
            get {
                return Manager.GetString("WarningBox_EndProcess_ButtonText", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string.
        /// </summary>
        internal static string WarningBoxPauseTheSimulationButtonText {
            get {
                return Manager.GetString("WarningBox_PauseTheSimulation_ButtonText", resourceCulture);
            }
        }
        /// <summary>
        ///    Looks up a localized string.
        /// </summary>
        internal static string WarningBoxTitle {
            get {
                return Manager.GetString("WarningBox_Title", resourceCulture);
            }
        }
        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WarningLevelLarge {
            get {
                object obj = Manager.GetObject("WarningLevelLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WarningLevelSmall {
            get {
                object obj = Manager.GetObject("WarningLevelSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WarningsDisableLarge {
            get {
                object obj = Manager.GetObject("WarningsDisableLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WarningsDisableSmall {
            get {
                object obj = Manager.GetObject("WarningsDisableSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WarningsEnableAllLarge {
            get {
                object obj = Manager.GetObject("WarningsEnableAllLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WarningsEnableAllSmall {
            get {
                object obj = Manager.GetObject("WarningsEnableAllSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WarningsOnlyToTraceWindowLarge {
            get {
                object obj = Manager.GetObject("WarningsOnlyToTraceWindowLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WarningsOnlyToTraceWindowSmall {
            get {
                object obj = Manager.GetObject("WarningsOnlyToTraceWindowSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WarningsShowPopupLarge {
            get {
                object obj = Manager.GetObject("WarningsShowPopupLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WarningsShowPopupSmall {
            get {
                object obj = Manager.GetObject("WarningsShowPopupSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WatchWindowLarge {
            get {
                object obj = Manager.GetObject("WatchWindowLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WatchWindowSmall {
            get {
                object obj = Manager.GetObject("WatchWindowSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
