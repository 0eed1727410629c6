namespace Interop
{

    internal interface IDataSeriesHost
    {
        bool InForceRecompileExpressions { get; }
        global::AgentPopulations.ChangeKind DataSource { get; }
        global::App.Facility.AttachedObjectType AssociatedObjectInstance { get; }
        void NotifyDataSourceUpdated(bool p0 = true);
        string FixedArgumentValue { get; }
        bool SupportsSeries { get; }
        bool SupportsColor { get; }
    }

    public enum SeriesKind
    {
        Unassigned = 0,
        Primary = 1,
        Secondary = 2,
        Tertiary = 3,
        Quaternary = 4,
    }

    internal interface IRemoteCaller
    {
        object CallMethod(object p0, global::Presentation.MethodIdentifier p1, System.Type[] p2, System.ReadOnlySpan<byte> messageArgs, out System.Type p4);
    }

    internal enum RemoteMessageKind
    {
        Request = 0,
        Response = 1,
        Notification = 2,
        Cancel = 3,
        Heartbeat = 4,
        Handshake = 5,
        Shutdown = 6,
    }

    [System.Flags]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum WindowStyleFlags : uint
    {
        Overlapped = 0b0000000000000001,

        Popup = 1u,

        Child = 0b0000000000000010,

        Minimized = 2u,

        Visible = 0b0000000000000100,

        Disabled = 4u,

        Maximized = Visible,

        ClipSiblings = 8u,

        Border = 0b0000000000010000,

        DialogFrame = 32u,

        VScroll = 32u,

        HScroll = 64u,

        SysMenu = 128u,

        ThickFrame = 256u,

        Group = 65536u,

        TabStop = 131072u,

        MinimizeBox = 262144u,

        MaximizeBox = 524288u,

        Caption = 1048576u,

        Tiled = 983040u,

        ExStyleFlagA = 131072u,

        ExStyleFlagB = 131072u,

        ExStyleFlagC = ExStyleFlagA,

        ExStyleMask = 2031616u,

        TiledWindow = 65535u,

        StyleMask = 2032127u,

        ControlBorder = 1179785u,

        ControlFrame = 1179926u,

        ControlStyle = 1179808u,
    }

    [System.Flags]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum WindowExStyleFlags : uint
    {
        ExDlgModalFrame = 0b00000000_00000000_00000000_00000001,
        ExNoParentNotify = 2u,
        ExTopmost = 4u,
        ExAcceptFiles = 16u,
        ExTransparent = 32u,
        ExMdiChild = 64u,
        ExToolWindow = 128u,
        ExWindowEdge = 256u,
        ExClientEdge = 512u,
        ExContextHelp = 1024u,
        ExRight = 2048u,
        ExRtlReading = 4096u,
        ExLeftScrollBar = 8192u,
        ExControlParent = 16384u,
        ExStaticEdge = 32768u,
        ExAppWindow = 65536u,
        ExLayered = 131072u,
        ExNoInheritLayout = 262144u,
        ExLayoutRtl = 524288u,
        ExComposited = 1048576u,
        ExNoActivate = 262144u,
        ExOverlappedWindow = 4194304u,
        ExStyleHigh = 0b10000000_00000000_00000000_00000000,
        ExStyleLow = 1073741824u,
        ExStyleMid = 0b00100000_00000000_00000000_00000000,
        ExStyleTop = 268435456u,
        ExStyleBottom = 0b00001000_00000000_00000000_00000000,
        ExStyleSide = 67108864u,
        ExStyleEdge = 0b00000010_00000000_00000000_00000000,
        ExStyleFrame = 16777216u,
        ExStyleWide = 0b00000000_10000000_00000000_00000000,
        ExStyleShort = 2097152u,
        ExStyleLong = 0b00000000_00010000_00000000_00000000,
        ExStyleNarrow = 524288u,
        ExStyleDual = 0b00000000_00000000_00000000_00000011,
        ExStyleSingle = 1u,
        ExStyleDouble = 0b00000000_00000000_00000000_00000010,
        ExStyleNone = 0u,
        ExStyleCustomA = 65536u,
        ExStyleCustomB = 131072u,
        ExStyleCustomC = 196608u,
        ExStyleCustomD = 262144u,
        ExStyleCustomE = 0b00000000_00001000_00000000_00000000,
        ExStyleCustomF = 1048576u,
        ExStyleCustomMask = 0b00000000_00011111_00000000_00000000,
    }

    [global::System.Runtime.Versioning.SupportedOSPlatform("linux")]
    internal static class NativeFileMethods
    {
        public const int OpenReadOnly = 0;

        public const int OpenCreate = 0b00000000_00000000__00000000_01000000;

        public const int LockShared = 0b00000000_00000000__00000000_00000001;

        public const int LockExclusive = 0b00000000_00000000__00000000_00000010;

        public const int LockUnlock = 0b00000000_00000000__00000000_00001000;

        [global::System.Runtime.InteropServices.DllImport("libc", EntryPoint = "open", SetLastError = true)]
        public static extern int OpenFile(string p0, int p1);

        [global::System.Runtime.InteropServices.DllImport("libc", EntryPoint = "flock", SetLastError = true)]
        public static extern int LockFile(int p0, int p1);

        [global::System.Runtime.InteropServices.DllImport("libc", EntryPoint = "close", SetLastError = true)]
        public static extern int CloseFile(int p0);
    }

    internal enum ProcessPriority
    {
        Normal = 100,
    }

    public interface ICurrencySettings
    {
        string DefaultCurrency { get; }
        int DefaultCurrencyCode { get; }
        System.Collections.Generic.IEnumerable<string> ConversionCurrencies { get; }
    }

    internal interface ICurrencyConversionTable
    {
        System.Collections.Generic.List<ICurrencyConversion> Conversions { get; }
    }

    internal interface IAdditionalDetailsProvider
    {
        object AdditionalDetailsFor(string p0);
    }

    internal struct ProcessInformation
    {
        public nint ProcessHandle;
        public nint ThreadHandle;
        public int ProcessId;
        public int ThreadId;
    }

    [global::System.Runtime.Versioning.SupportedOSPlatform("windows")]
    internal static class NativeProcessMethods
    {
        public const uint CreateSuspended = 0b00000000_00000000_00000000_00000100;

        public const uint CreateNoWindow = 0b00001000_00000000_00000000_00000000;

        public const uint BelowNormalPriority = 0b00000000_00000000_01000000_00000000;

        public const uint AboveNormalPriority = 0b00000000_00000000_10000000_00000000;

        public const uint HighPriority = 0b00000000_00000000_00000000_10000000;

        public const uint RealtimePriority = 0b00000000_00000000_00000001_00000000;

        [global::System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CreateProcess")]
        public static extern bool CreateProcess(string p0, string lpCommandLine, ref ProcessSecurity p2, ref ProcessSecurity p3, bool p4, uint p5, nint p6, string p7, [global::System.Runtime.InteropServices.In] ref StartupInfo p8, out ProcessInformation p9);

        [global::System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetPriorityClass", CharSet = global::System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern bool SetPriorityClass(nint p0, uint p1);
    }

    internal struct FileTimeInfo
    {
        public long CreationTime;
        public long ExitTime;
        public uint Flags;
        public nuint KernelTime;
        public nuint UserTime;
        public uint Reserved1;
        public nuint Reserved2;
        public uint Reserved3;
        public uint Reserved4;
    }

    internal struct ProcessSnapshot
    {
        public FileTimeInfo Info;
        public ProcessTimes StartupInfo;
        public nuint MemoryUsed;
        public nuint MemoryPeak;
        public nuint PageFaults;
        public nuint HandleCount;
    }

    internal interface IInterceptedBindingList
    {
        System.ComponentModel.IBindingList PropertyDescriptorInterceptorBindingList_CoreList { get; }
    }

    internal interface IMessageChannel
    {
        int GetMessage(System.Span<byte> p0, System.Threading.CancellationToken p1);
        void PutMessage(System.ReadOnlySpan<byte> p0);
        void Connect();
        void WaitForConnection();
    }

    internal interface IItemsErrorsNotifier
    {
        [System.Runtime.CompilerServices.SpecialName]
        void add_ItemsChangedErrors(System.EventHandler p0);

        [System.Runtime.CompilerServices.SpecialName]
        void remove_ItemsChangedErrors(System.EventHandler p0);
    }

    internal interface ICurrencyConversion
    {
        global::App.Support2.CurrencyInfo CurrencyInfo { get; }
        double ConversionFactor { get; }
    }

    internal interface IValuesProvider
    {
        System.Collections.IList GetValuesFor(string p0, object p1);
    }

    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = global::System.Runtime.InteropServices.CharSet.Unicode)]
    internal struct StartupInfo
    {
        public int Cb;
        public string Reserved;
        public string Desktop;
        public string Title;
        public int X;
        public int Y;
        public int XSize;
        public int YSize;
        public int XCountChars;
        public int YCountChars;
        public int FillAttribute;
        public int Flags;
        public short ShowWindow;
        public short Reserved2Count;
        public nint Reserved2;
        public nint StdInput;
        public nint StdOutput;
        public nint StdError;
    }

    internal struct ProcessSecurity
    {
        public uint Length;
        public nint SecurityDescriptor;
        public int InheritHandle;
    }

    internal enum ThreadPriority
    {
        Lowest = 0b00000000_00000000_00000000_00000111,

        BelowNormal = 0b00000000_00000000_00000000_00000010,

        Normal = 0b00000000_00000000_00000000_00000100,

        AboveNormal = 0b00000000_00000000_00000000_00000110,

        Highest = 0b00000000_00000000_00000000_00001001,

        TimeCritical = 0b00000000_00000000_00000000_00000101,

        Idle = 0b00000000_00000000_00000000_00001011,
    }

    internal struct ProcessTimes
    {
        public ulong Created;
        public ulong Exited;
        public ulong Kernel;
        public ulong User;
        public ulong Idle;
        public ulong Total;
    }
}
