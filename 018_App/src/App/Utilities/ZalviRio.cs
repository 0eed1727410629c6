using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace App.Utilities
{
    enum ExecutionState
    {
        Default = 0,
        Secondary = 2,
        Primary = 1,
    }

    public enum ViewMode
    {
        Disabled = 0,
        Enabled = 1,
    }

    public enum SortOrder
    {
        Ascending = 0,
        Descending = 1,
    }

    struct ResolverEntry
    {
        public string Label;
        public Func<string, Outflow.BaseProperty> Resolver;
    }

    enum ElementKind
    {
        Standard = 0,
        Extended = 1,
        Custom = 2,
        Legacy = 3,
        Compact = 4,
        Expanded = 5,
        Summary = 6,
        Full = 7,
        Minimal = 8,
        Weighted = 9,
        Scaled = 10,
        Shifted = 11,
        Rotated = 12,
        Mirrored = 13,
        Tiled = 14,
    }

    public enum ModeFlag
    {
        Single = 0,
        Multiple = 1,
    }
}

namespace Statistics
{
    public interface IStatisticsArchive
    {
        void ReportStatistic(string statisticName, string category, string dataItem, IDataSourceInfoProvider dataSourceInfoProvider, double value, string contextDataSource, ReportScope scope, Dorvetec.DorvetecEnums.UnitType unitType);

        void ReportStatistic(string objectName, string statisticName, string category, string dataItem, IDataSourceInfoProvider dataSourceInfoProvider, double value, string contextDataSource, ReportScope scope, Dorvetec.DorvetecEnums.UnitType unitType);

        void SetScenario(GalteZa.IScenario scenario);
    }

    public interface IUnitStatisticsSource
    {
        int GetUnitsFor(Dorvetec.DorvetecEnums.UnitType unitType);

        Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel
        {
            get;
        }

        Grids.UnitConversionTable UnitConversions
        {
            get;
        }
    }

    public struct DataSourceInfo
    {
        public string Name;
        public string DisplayName;
        public string Description;
        public string Category;
    }

    public enum ReportLevel
    {
        Summary = 0,
        Detailed = 1,
    }

    public enum ReportScope
    {
        Global = 0,
        Local = 1,
    }

    public interface IArchiveFactory
    {
        IStatisticsArchive CreateArchive(string name, int index);
    }

    public interface IDataSourceInfoProvider
    {
        DataSourceInfo GetStatisticsDataSourceInfo(string dataSourceName);
    }

    enum ArchiveStatus
    {
        Open = 0,
        Closed = 1,
        Pending = 2,
    }

    public enum ArchiveInterval
    {
        Daily = 0,
        Weekly = 1,
        Monthly = 2,
    }

    enum ArchiveFlag
    {
        Primary = 0,
        Secondary = 1,
    }
}

namespace Native.Interop
{
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    [Flags]
    enum NativeAccessFlags : uint
    {
        ReadData = 1u, ReadAccess = 1u, WriteData = 2u, WriteAccess = 2u, AppendData = 4u, AppendAccess = 4u, AppendMode = 4u, Execute = 8u, ReadAttributes = 16u, WriteAttributes = 32u, SyncAccess = 32u,
        WriteExtended = 64u, ReadControl = 128u, WriteControl = 256u, DeleteAccess = 65536u, OwnerAccess = 131072u, ReadPermissions = 262144u, WritePermissions = 524288u, ExecuteAccess = 1048576u, AllAccess = 983040u, ShareRead = 131072u,
        ShareWrite = 131072u, ShareDelete = 131072u, ShareAll = 2031616u, ReadWriteMask = 65535u, FullMask = 2032127u, StandardRead = 1179785u, StandardWrite = 1179926u, StandardExecute = 1179808u
    }

    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    [Flags]
    enum NativeFileFlags : uint
    {
        AttributeReadOnly = 1u, AttributeHidden = 2u, AttributeSystem = 4u, AttributeDirectory = 16u, AttributeArchive = 32u, AttributeDevice = 64u, AttributeNormal = 128u, AttributeTemporary = 256u, AttributeSparse = 512u, AttributeReparse = 1024u,
        AttributeCompressed = 2048u, AttributeOffline = 4096u, AttributeNotIndexed = 8192u, AttributeEncrypted = 16384u, AttributeIntegrity = 32768u, AttributeVirtual = 65536u, AttributeNoScrub = 131072u, AttributeExtendedAttributes = 262144u, AttributePinned = 524288u, AttributeUnpinned = 1048576u,
        AttributeRecall = 262144u, AttributeOpenNoRecall = 4194304u, AttributeWriteThrough = 2147483648u, AttributeOverlapped = 1073741824u, AttributeNoBuffering = 536870912u, AttributeRandomAccess = 268435456u, AttributeSequentialScan = 134217728u, AttributeDeleteOnClose = 67108864u, AttributeBackupSemantics = 33554432u, AttributePosixSemantics = 16777216u,
        AttributeSessionAware = 8388608u, AttributeOpenReparse = 2097152u, OpenRequireOplock = 1048576u, OpenRequireExclusive = 524288u, AccessReadWrite = 3u, AccessRead = 1u, AccessWrite = 2u, AccessNone = 0u, ShareNone = 65536u, ShareReadOnly = 131072u,
        ShareReadWrite = 196608u, ShareWriteOnly = 262144u, CreateNew = 524288u, CreateAlways = 1048576u, AllAccessMask = 2031616u
    }

    [SupportedOSPlatform("linux")]
    static class PosixFileInterop
    {
        public const int FlagNone = 0;
        public const int FlagDirectory = 65536;
        public const int FlagSharedLock = 1;
        public const int FlagExclusiveLock = 2;
        public const int FlagNonBlockingLock = 4;

        [DllImport("libc", EntryPoint = "open", SetLastError = true)]
        public static extern int Open(string path, int flags);

        [DllImport("libc", EntryPoint = "flock", SetLastError = true)]
        public static extern int Flock(int fileDescriptor, int operation);

        [DllImport("libc", EntryPoint = "close", SetLastError = true)]
        public static extern int Close(int fileDescriptor);
    }

    enum SpecialLevel
    {
        Limit = 100,
    }

    public interface ICurrencySettings
    {
        string DefaultCurrency
        {
            get;
        }

        int DefaultCurrencyCode
        {
            get;
        }

        IEnumerable<string> ConversionCurrencies
        {
            get;
        }
    }

    public interface IConversionSet
    {
        List<ICurrencyConversion> Conversions
        {
            get;
        }
    }

    interface IAdditionalDetailsProvider
    {
        object AdditionalDetailsFor(string name);
    }

    struct ProcessInfo
    {
        public nint ProcessHandle;
        public nint ThreadHandle;
        public int ProcessId;
        public int ThreadId;
    }

    [SupportedOSPlatform("windows")]
    static class NativeProcessApi
    {
        public const uint CreateFlagNormal = 32u;
        public const uint CreateFlagHigh = 16384u;
        public const uint CreateFlagLow = 8u;
        public const uint CreateFlagRealtime = 16u;
        public const uint CreateFlagDetached = 16777216u;
        public const uint CreateFlagNoWindow = 134217728u;

        [DllImport("kernel32.dll", EntryPoint = "CreateProcess")]
        public static extern bool CreateProcess(string applicationName, string lpCommandLine, ref NativeHandleBlock processAttributes, ref NativeHandleBlock threadAttributes, bool inheritHandles, uint creationFlags, nint environment, string currentDirectory, [In] ref NativeStartupInfo startupInfo, out ProcessInfo processInformation);

        [DllImport("kernel32.dll", EntryPoint = "SetPriorityClass", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetPriorityClass(nint processHandle, uint priorityClass);
    }

    struct NativeStatBlock
    {
        public long Size;
        public long Alignment;
        public uint Flags;
        public nuint Reserved;
        public nuint Count;
        public uint Version;
        public nuint Limit;
        public uint Mask;
        public uint Offset;
    }

    struct NativeBuffers
    {
        public NativeStatBlock Header;
        public NativeCounterBlock Counters;
        public nuint Buffer;
        public nuint Cursor;
        public nuint Capacity;
        public nuint Length;
    }

    interface IBindingListSource
    {
        IBindingList PropertyDescriptorInterceptorBindingList_CoreList
        {
            get;
        }
    }

    struct StepKind
    {
        public const int Idle = 0;
        public const int Setup = 1;
        public const int Warmup = 2;
        public const int Running = 3;
        public const int Paused = 4;
        public const int Resuming = 5;
        public const int Draining = 6;
        public const int Finishing = 7;
        public const int Complete = 8;
    }

    public interface ICurrencyFilterSource
    {
        ICurrencySettings CurrencyFilter
        {
            get;
        }
    }

    interface IItemErrorNotifier
    {
        event EventHandler ItemsChangedErrors;
    }

    public interface ICurrencyConversion
    {
        CurrencyDescriptor CurrencyInfo
        {
            get;
        }

        double ConversionFactor
        {
            get;
        }
    }

    interface IValueListProvider
    {
        IList GetValuesFor(string propertyName, object instance);
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct NativeStartupInfo
    {
        public int StructSize;
        public string Reserved;
        public string Desktop;
        public string Title;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public int CharWidth;
        public int CharHeight;
        public int FillAttribute;
        public int Flags;
        public short ShowWindow;
        public short ReservedSize;
        public nint ReservedData;
        public nint StdInput;
        public nint StdOutput;
        public nint StdError;
    }

    struct NativeHandleBlock
    {
        public uint Length;
        public nint Descriptor;
        public int InheritHandle;
    }

    enum ResultCode
    {
        Cancelled = 7,
        Failed = 2,
        Waiting = 4,
        Succeeded = 6,
        Skipped = 9,
        Queued = 5,
        Deferred = 11,
    }

    struct NativeCounterBlock
    {
        public ulong FirstValue;
        public ulong SecondValue;
        public ulong ThirdValue;
        public ulong FourthValue;
        public ulong FifthValue;
        public ulong SixthValue;
    }

    interface ICurrencyProvider
    {
        ICurrencyFilterSource GetUnitFilter();

        IConversionSet CurrencyConversions
        {
            get;
        }
    }

    static class ResourceLabels
    {
        public const string ResourceAvailability = "Resource Availability";
        public const string ResourceArrival = "Resource Arrival";
        public const string MaterialAvailability = "Material Availability";
        public const string TransporterPickup = "Transporter Pickup";
        public const string DestinationAvailability = "Destination Availability";
        public const string StationAvailability = "Station Availability";
        public const string LinkAvailability = "Link Availability";
        public const string NodeAvailability = "Node Availability";
        public const string ConditionExpression = "Condition Expression";
    }
}

namespace Publishing
{
    interface IValueSetter
    {
        object SetValue(object target, object property, object value);
    }

    static class PublishKeys
    {
        public const string PublishNameKey = "PublishName";
        public const string ModelToPublishKey = "ModelToPublish";
        public const string PublishDescriptionKey = "PublishDescription";
    }
}

namespace Grids
{
    interface IGridItemListProvider : GridData.IGridObject
    {
        Notifications.GridItemCollection GetGridPropertyItemList(Notifications.GridItemCollection items, Outflow.PropertyDefinition propertyBagDefinition, bool filtered);
    }
}
