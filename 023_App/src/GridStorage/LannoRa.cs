using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using bW = GridStorage.INamedEntries;

namespace GridStorage
{
    [Flags]
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum OpenFlags : uint
    {
        Bit0 = 0x1,
        Bit1 = 0x2,
        Bit2 = 0x4,
        Bit4 = 0x10,
        Bit5 = 0x20,
        Bit6 = 0x40,
        Bit7 = 0x80,
        Bit8 = 0x100,
        Bit9 = 0x200,
        Bit10 = 0x400,
        Bit11 = 0x800,
        Bit12 = 0x1000,
        Bit13 = 0x2000,
        Bit14 = 0x4000,
        Bit15 = 0x8000,
        Bit16 = 0x10000,
        Bit17 = 0x20000,
        Bit18 = 0x40000,
        Bit19 = 0x80000,
        Bit20 = 0x100000,
        Bit18Alias = 0x40000,
        Bit22 = 0x400000,
        Bit31 = 0x80000000,
        Bit30 = 0x40000000,
        Bit29 = 0x20000000,
        Bit28 = 0x10000000,
        Bit27 = 0x8000000,
        Bit26 = 0x4000000,
        Bit25 = 0x2000000,
        Bit24 = 0x1000000,
        Bit23 = 0x800000,
        Bit21 = 0x200000,
        Bit20Alias = 0x100000,
        Bit19Alias = 0x80000,
        Bits0And1 = 0x3,
        Bit0Mirror = 0x1,
        Bit1Mirror = 0x2,
        NoFlags = 0x0,
        Bit16Mirror = 0x10000,
        Bit17Mirror = 0x20000,
        Bits16And17 = 0x30000,
        Bit18Mirror = 0x40000,
        Bit19Mirror = 0x80000,
        Bit20Mirror = 0x100000,
        CombinedMask = 0x1F0000,
    }
    internal static class LibcFile
    {
        public const int FlagNone = 0;
        public const int FlagDirectory = 65536;
        public const int LockShared = 1;
        public const int LockExclusive = 2;
        public const int LockNonBlocking = 4;
        [DllImport("libc", EntryPoint = "open", SetLastError = true)]
        public static extern int Open(string p0, int p1);
        [DllImport("libc", EntryPoint = "flock", SetLastError = true)]
        public static extern int Flock(int p0, int p1);
        [DllImport("libc", EntryPoint = "close", SetLastError = true)]
        public static extern int Close(int p0);
    }
    internal enum Limits
    {
        Base = 100,
    }

    internal interface INamedEntries
    {

        string GetName();
        int GetCount();
        IEnumerable<string> GetEntries();
    }
    internal interface IEntryProvider
    {
        List<bW> GetEntryList();
    }

    internal interface IKeyLookup
    {
        object Lookup(string p0);
    }



    internal struct NativeRegion
    {
        public nint HandleValue;
        public nint Context;
        public int Flags;
        public int Length;
    }


}
namespace App.Services
{
    internal interface IPathValidator
    {
        bool IsValid(string p0);
    }
    internal interface IAdditionalStringProvider
    {
        string[] GetAdditionalStringOf(string p0, object p1);
    }

    internal interface IPathChecker
    {
        bool IsAllowed(string p0);
    }
    internal interface IPathResolver
    {
        bool Exists(string p0);
        bool IsReadable(string p0);
        IEnumerable<string> ListEntries(string p0);
        string ResolvePath(string p0);
    }

    internal interface ITextTranslator
    {
        string Translate(string p0);
    }
    internal static class PublishConstants
    {
        public const string PublishNameKey = "PublishName";
        public const string PublishDescriptionKey = "PublishDescription";

        public const string ModelToPublishKey = "ModelToPublish";
    }
    internal interface IValueProvider2
    {
        object GetValue(string p0);
        bool IsEnabled();
    }

    internal interface IFileDialogHints
    {
        string GetPreferredDirectoryToBrowseFor(string p0, object p1);
        string GetFileFilterFor(string p0, object p1);
    }

    internal interface ICollectionProvider
    {
        object GetCollectionOf(string p0, object p1);
    }

    internal static class NativeMethods
    {
        public const uint WmActivate = 0x0006;
        public const uint WmActivateApp = 0x001C;
        public const uint WmNcActivate = 0x0086;
        public const uint WmKeyDown = 0x0100;
        public const uint WmLButtonDown = 0x0201;
        public const uint WmRButtonDown = 0x0204;
        public const uint WmMButtonDown = 0x0207;
        public const uint WmMouseWheel = 0x020a;
        public const uint WmNcLButtonDown = 0x00A1;
        public const uint WmNcRButtonDown = 0x00A4;
        public const uint WmNcMButtonDown = 0x00A7;
        public const uint WmCreate = 1;
        public const uint WmDestroy = 2;
        public const uint Infinite = 0xFFFFFFFF;
        [DllImport("User32", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr p0, uint p1, IntPtr p2, IntPtr p3);
        [DllImport("user32", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        public static extern bool PostMessage(IntPtr p0, uint p1, IntPtr p2, IntPtr p3);
        [DllImport("user32", EntryPoint = "GetCursorPos")]
        public static extern bool GetCursorPos(ref Point p0);
        [DllImport("user32", EntryPoint = "TrackMouseEvent")]
        public static extern bool TrackMouseEvent(ref TrackMouseEventInfo p0);
        public struct TrackMouseEventInfo
        {
            public uint Size;
            public uint Flags;
            public nint WindowHandle;
            public uint HoverTime;
        }
    }
    internal interface IPromptDecision
    {
        bool DecidePrompt(string p0, string p1, ref string errorText, ref object promptDecisionCache);
    }

    internal interface IStreamSource
    {

        string GetTitle();
        string GetAuthor();
        string GetVersion();
        Stream OpenStream();
        void AddChangeListener(Action<IStreamSource> p0);
        void RemoveChangeListener(Action<IStreamSource> p0);
        void AddClosedListener(Action<IStreamSource> p0);
        void RemoveClosedListener(Action<IStreamSource> p0);
    }

    internal interface ILogger
    {
        void LogMessage(string p0);
        void LogMessage(string p0, params object[] objs);
        void LogErrorMessage(string p0);
    }

    internal interface IValueSetter
    {
        object SetValue(object p0, object p1, object p2);
    }
}
