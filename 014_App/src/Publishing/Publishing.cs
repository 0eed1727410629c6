/*
 * Declares user32 calls for sending and posting window messages, reading the cursor position and
 * tracking mouse events, along with uint message constants to pass to them. It also holds the
 * small contracts and constants used around publishing. These cover value validation and setting,
 * resource files that raise change and removal events, message logging, reference-property lookup,
 * captions, settings keys and an enabled flag.
 */
namespace Publishing
{

    /// <summary>
    /// SendMessage blocks until the target window's procedure has handled the message and then
    /// returns its result. PostMessage only queues the message and returns whether queuing
    /// succeeded.
    /// </summary>
    internal static class UserMessaging
    {
        public const uint WmCommand = 0b00000000_00000000_00000000_00000110;

        public const uint WmSysCommand = 0b00000000_00000000_00000000_00011100;

        public const uint WmSizing = 0b00000000_00000000_00000000_10000110;

        public const uint WmKeyDown = 0b00000000_00000000_00000001_00000000;

        public const uint WmLButtonDown = 0b00000000_00000000_00000010_00000001;

        public const uint WmRButtonDown = 0b00000000_00000000_00000010_00000100;

        public const uint WmLButtonDoubleClick = 0b00000000_00000000_00000010_00000111;

        public const uint WmRButtonUp = 0b00000000_00000000_00000010_00001010;

        public const uint WmNcLButtonDown = 0b00000000_00000000_00000000_10100001;

        public const uint WmNcRButtonDown = 0b00000000_00000000_00000000_10100100;

        public const uint WmNcMouseMove = 0b00000000_00000000_00000000_10100111;

        public const uint WmCreate = 0b00000000_00000000_00000000_00000001;

        public const uint WmDestroy = 0b00000000_00000000_00000000_00000010;

        /// <summary>
        /// Has every bit set, making it the largest uint, a value none of the other constants here
        /// use.
        /// </summary>
        public const uint WmNone = 0b11111111_11111111_11111111_11111111;

        [global::System.Runtime.InteropServices.DllImport("User32", EntryPoint = "SendMessage", CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        public static extern nint SendMessage(nint p0, uint p1, nint p2, nint p3);

        [global::System.Runtime.InteropServices.DllImport("user32", EntryPoint = "PostMessage", CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool PostMessage(nint p0, uint p1, nint p2, nint p3);

        /// <summary>
        /// Writes the cursor position, in screen coordinates, into the Point passed by ref, and
        /// returns false if the call fails.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("user32", EntryPoint = "GetCursorPos")]
        public static extern bool GetCursorPos(ref global::System.Drawing.Point p0);

        /// <summary>
        /// Size must hold the byte size of TrackMouseEventInfo before the call, for example from
        /// Marshal.SizeOf, because the Win32 function reads it. The struct has no StructLayout
        /// attribute, so the C# default sequential layout is what gets marshaled.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("user32", EntryPoint = "TrackMouseEvent")]
        public static extern bool TrackMouseEvent(ref TrackMouseEventInfo p0);
        public struct TrackMouseEventInfo
        {
            public uint Size;
            public uint Flags;
            public nint WindowHandle;
            public uint HoverTime;
        }
    }

    internal interface IValueValidator
    {
        /// <summary>
        /// The two ref parameters let an implementation hand back error text and a cached object,
        /// so callers must pass assignable variables and can reuse the cache on the next call.
        /// </summary>
        bool Validate(string p0, string p1, ref string errorText, ref object promptDecisionCache);
    }

    public interface IResourceFile
    {
        string Name { get; }
        string FullyQualifiedPathName { get; }
        string RelativePathFromLoadLocation { get; }
        System.IO.Stream OpenReadStream();

        /// <summary>
        /// Both events pass the resource file itself, so one handler can watch many files.
        /// </summary>
        event System.Action<IResourceFile> ResourceChanged;

        event System.Action<IResourceFile> ResourceRemoved;
    }

    public interface IMessageLogger
    {
        void LogMessage(string p0);
        /// <summary>
        /// A call with only a string binds to the one-argument overload above, not to this one with
        /// an empty objs array.
        /// </summary>
        void LogMessage(string p0, params object[] objs);
        void LogErrorMessage(string p0);
    }

    internal interface IValueSetter
    {
        object SetValue(object p0, object p1, object p2);
    }

    internal interface IReferencePropertyResolver
    {
        bool IsAReferenceProperty(string p0);
        bool CanBeReferenceProperty(string p0);
        System.Collections.Generic.IEnumerable<string> ReferencePropertyChoicesFor(string p0);
        string GetReferenceStringValueFor(string p0);
    }

    internal interface ICaptionProvider
    {
        string GetCaptionFor(string p0);
    }

    /// <summary>
    /// Each value is its constant's name without the Key suffix. Because these are const fields,
    /// their text is copied into the code that uses them when that code is compiled.
    /// </summary>
    internal static class PublishKeys
    {
        public const string PublishNameKey = "PublishName";
        public const string ModelToPublishKey = "ModelToPublish";
        public const string PublishDescriptionKey = "PublishDescription";
    }

    internal static class PublishSettings
    {
        /// <summary>
        /// No initializer or static constructor appears in this class, so the field holds the bool
        /// default of false.
        /// </summary>
        public static readonly bool IsEnabled;
    }
}
