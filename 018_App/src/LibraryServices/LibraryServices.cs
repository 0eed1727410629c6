/*
 * Declares the contracts that property editing and library loading use to ask for defaults,
 * file-dialog settings, collections, captions, reference choices and validation, each keyed by a
 * property name. It also holds Win32 interop for sending and posting window messages, reading the
 * cursor position and tracking the mouse. Library resources expose a read stream and raise events
 * that pass the resource itself when it changes or is removed.
 */
namespace LibraryServices {
    internal interface IDefaultValueProvider {
        object GetDefaultValueFor(string propertyName);
        bool GetShowNonDefaultedValuesDifferently();
    }
    internal interface IFileDialogSettings {
        string GetPreferredDirectoryToBrowseFor(string propertyName, object context);
        string GetFileFilterFor(string propertyName, object context);
    }
    internal interface ICollectionProvider {
        object GetCollectionOf(string propertyName, object context);
    }
    /// <summary>
    /// Thin P/Invoke declarations over user32; the uint constants are window-message identifiers
    /// passed as the message argument of SendMessage or PostMessage.
    /// </summary>
    internal static class NativeMethods {
        public const uint WmActivateState = 6u;
        public const uint WmActivateApp = 28u;
        public const uint WmNcActivate = 134u;
        public const uint WmKeyDown = 256u;
        public const uint WmLeftButtonDown = 513u;
        public const uint WmRightButtonDown = 516u;
        public const uint WmMiddleButtonDown = 519u;
        public const uint WmMouseWheel = 522u;
        public const uint WmNcMouseMove = 161u;
        public const uint WmNcRightButtonDown = 164u;
        public const uint WmNcMiddleButtonDown = 167u;
        public const uint WmCreate = 1u;
        public const uint WmDestroy = 2u;
        /// <summary>
        /// Equals uint.MaxValue, with all 32 bits set.
        /// </summary>
        public const uint AllBits = 0xFFFFFFFFu;

        /// <summary>
        /// SendMessage blocks until the target window procedure handles the message and returns
        /// that procedure's result.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32", EntryPoint = "SendMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern nint SendMessage(nint windowHandle, uint message, nint wParam, nint lParam);

        /// <summary>
        /// PostMessage only queues the message and returns at once; false means it could not be
        /// queued.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "PostMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool PostMessage(nint windowHandle, uint message, nint wParam, nint lParam);

        /// <summary>
        /// System.Drawing.Point has two int fields in the same order as the Win32 POINT, so it can
        /// receive the screen coordinates by reference.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "GetCursorPos")]
        public static extern bool GetCursorPos(ref System.Drawing.Point point);

        /// <summary>
        /// Win32 requires Size to hold the byte size of TrackMouseEventData before this call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "TrackMouseEvent")]
        public static extern bool TrackMouseEvent(ref TrackMouseEventData eventData);

        /// <summary>
        /// Field order and types must stay as they are, because the sequential layout has to match
        /// the native TRACKMOUSEEVENT structure field by field.
        /// </summary>
        public struct TrackMouseEventData {
            public uint Size;
            public uint Flags;
            public nint WindowHandle;
            public uint HoverTime;
        }
    }
    internal interface IPromptValidator {
        /// <summary>
        /// promptDecisionCache is passed by ref, so an implementation can store a decision in the
        /// caller's variable and read it back on later calls.
        /// </summary>
        bool Validate(string propertyName, string value, ref string errorText, ref object promptDecisionCache);
    }
    public interface ILibraryResource {
        string Name { get; }
        string FullyQualifiedPathName { get; }
        string RelativePathFromLoadLocation { get; }
        System.IO.Stream OpenReadStream();
        /// <summary>
        /// Both events pass the resource that raised them, so one handler can serve many resources.
        /// </summary>
        event System.Action<ILibraryResource> ResourceChanged;
        event System.Action<ILibraryResource> ResourceRemoved;
    }
    internal interface IKeepAlive : System.IDisposable {
        void Touch();
    }
    internal static class SharedConstants {
        public const string DefaultKey = "G6";
    }
    internal interface IFieldEditability {
        bool FieldIsEditable(string fieldName);
    }
    internal interface IAdditionalStringProvider {
        string[] GetAdditionalStringOf(string propertyName, object context);
    }
    internal interface IMultilineChecker {
        bool IsAMultilineProperty(string propertyName);
    }
    internal interface IReferencePropertySource {
        bool IsAReferenceProperty(string propertyName);
        bool CanBeReferenceProperty(string propertyName);
        System.Collections.Generic.IEnumerable<string> ReferencePropertyChoicesFor(string propertyName);
        string GetReferenceStringValueFor(string propertyName);
    }
    internal interface ICaptionProvider {
        string GetCaptionFor(string propertyName);
    }
}
namespace Resources {
    /// <summary>
    /// Logging sink; the params overload takes a format string and its arguments.
    /// </summary>
    public interface ILogSink {
        void LogMessage(string message);
        void LogMessage(string format, params object[] objs);
        void LogErrorMessage(string message);
    }
}
