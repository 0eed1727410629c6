using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Resources;

namespace App.Support2
{
    /// <summary>
    /// Starts a program inside a Windows AppContainer: PrepareContainer makes (or finds) the named
    /// container and grants it the directories it may use; Launch starts the program in it, with
    /// the internetClient capability only when network access is allowed.
    /// </summary>
    internal static class ProcessLauncher
    {
        private const int ErrorAlreadyExistsResult = unchecked((int)0x800700B7);
        private const uint ExtendedStartupInfoPresent = 0x00080000;
        private const uint CreateNoWindow = 0x08000000;
        private const int SecurityCapabilitiesAttribute = 0x00020009;
        private const uint GroupEnabled = 0x00000004;
        private const string InternetClientCapabilitySid = "S-1-15-3-1";

        /// <summary>
        /// Each directory gets read and execute rights for the container, and modify rights too
        /// when it is marked writable; the rights pass down to its files and folders.
        /// </summary>
        public static void PrepareContainer(string containerName, ILogSink debugLogger, (string path, bool writable)[] directories)
        {
            IntPtr containerSid = GetContainerSid(containerName);
            try
            {
                var identity = new SecurityIdentifier(containerSid);
                foreach ((string path, bool writable) in directories)
                {
                    debugLogger?.LogMessage($"Granting '{containerName}' {(writable ? "write" : "read")} access to '{path}'");
                    var directory = new DirectoryInfo(path);
                    DirectorySecurity security = directory.GetAccessControl();
                    security.AddAccessRule(new FileSystemAccessRule(identity,
                        writable ? FileSystemRights.Modify : FileSystemRights.ReadAndExecute,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None, AccessControlType.Allow));
                    directory.SetAccessControl(security);
                }
            }
            finally
            {
                FreeSid(containerSid);
            }
        }

        /// <summary>
        /// commandLine is the whole command line, the program's quoted path first. A program that
        /// cannot be started throws Win32Exception with the system's message.
        /// </summary>
        public static ProcessHandle Launch(string fileName, string commandLine, bool inheritHandles, ILogSink logger, ILogSink debugLogger, string containerName, bool allowNetworkAccess)
        {
            IntPtr containerSid = GetContainerSid(containerName);
            IntPtr capabilitySid = IntPtr.Zero;
            IntPtr capabilities = IntPtr.Zero;
            IntPtr securityCapabilities = IntPtr.Zero;
            IntPtr attributeList = IntPtr.Zero;
            try
            {
                var capabilityCount = 0;
                if (allowNetworkAccess)
                {
                    if (!ConvertStringSidToSid(InternetClientCapabilitySid, out capabilitySid))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                    capabilities = Marshal.AllocHGlobal(Marshal.SizeOf<SidAndAttributes>());
                    Marshal.StructureToPtr(new SidAndAttributes { Sid = capabilitySid, Attributes = GroupEnabled }, capabilities, false);
                    capabilityCount = 1;
                }
                securityCapabilities = Marshal.AllocHGlobal(Marshal.SizeOf<SecurityCapabilities>());
                Marshal.StructureToPtr(new SecurityCapabilities { AppContainerSid = containerSid, Capabilities = capabilities, CapabilityCount = (uint)capabilityCount }, securityCapabilities, false);

                IntPtr size = IntPtr.Zero;
                InitializeProcThreadAttributeList(IntPtr.Zero, 1, 0, ref size);
                attributeList = Marshal.AllocHGlobal(size);
                if (!InitializeProcThreadAttributeList(attributeList, 1, 0, ref size))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                if (!UpdateProcThreadAttribute(attributeList, 0, (IntPtr)SecurityCapabilitiesAttribute, securityCapabilities, (IntPtr)Marshal.SizeOf<SecurityCapabilities>(), IntPtr.Zero, IntPtr.Zero))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                var startupInfo = new StartupInfoEx();
                startupInfo.StartupInfo.cb = Marshal.SizeOf<StartupInfoEx>();
                startupInfo.AttributeList = attributeList;
                debugLogger?.LogMessage($"Launching '{commandLine}' in AppContainer '{containerName}'");
                if (!CreateProcess(fileName, new StringBuilder(commandLine), IntPtr.Zero, IntPtr.Zero, inheritHandles, ExtendedStartupInfoPresent | CreateNoWindow, IntPtr.Zero, Path.GetDirectoryName(fileName), ref startupInfo, out ProcessInformation information))
                {
                    var error = new Win32Exception(Marshal.GetLastWin32Error());
                    logger?.LogErrorMessage($"Could not start '{fileName}' in AppContainer '{containerName}': {error.Message}");
                    throw error;
                }
                CloseHandle(information.Thread);
                ProcessIdToSessionId(information.ProcessId, out uint sessionId);
                return new ProcessHandle(information.Process, (int)sessionId, new SecurityIdentifier(containerSid).Value);
            }
            finally
            {
                if (attributeList != IntPtr.Zero)
                {
                    DeleteProcThreadAttributeList(attributeList);
                    Marshal.FreeHGlobal(attributeList);
                }
                if (securityCapabilities != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(securityCapabilities);
                }
                if (capabilities != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(capabilities);
                }
                if (capabilitySid != IntPtr.Zero)
                {
                    LocalFree(capabilitySid);
                }
                FreeSid(containerSid);
            }
        }

        /// <summary>
        /// Makes the container's profile on first use; after that the name gives the same SID.
        /// </summary>
        private static IntPtr GetContainerSid(string containerName)
        {
            int result = CreateAppContainerProfile(containerName, containerName, containerName, IntPtr.Zero, 0, out IntPtr sid);
            if (result == ErrorAlreadyExistsResult)
            {
                result = DeriveAppContainerSidFromAppContainerName(containerName, out sid);
            }
            if (result != 0)
            {
                Marshal.ThrowExceptionForHR(result);
            }
            return sid;
        }

        /// <summary>
        /// A started container process: its handle, the session it runs in and its container's SID,
        /// which together name the pipes it serves. Disposing closes the handle.
        /// </summary>
        internal sealed class ProcessHandle : IDisposable
        {
            private IntPtr processHandle;
            private readonly int sessionId;
            private readonly string containerSid;

            public ProcessHandle(IntPtr processHandle, int sessionId, string containerSid)
            {
                this.processHandle = processHandle;
                this.sessionId = sessionId;
                this.containerSid = containerSid;
            }

            public IntPtr GetProcessHandle() => processHandle;

            public int GetSessionId() => sessionId;

            public string GetContainerSid() => containerSid;

            public void Dispose()
            {
                if (processHandle != IntPtr.Zero)
                {
                    CloseHandle(processHandle);
                    processHandle = IntPtr.Zero;
                }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SidAndAttributes
        {
            public IntPtr Sid;
            public uint Attributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SecurityCapabilities
        {
            public IntPtr AppContainerSid;
            public IntPtr Capabilities;
            public uint CapabilityCount;
            public uint Reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartupInfo
        {
            public int cb;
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
            public short Reserved2;
            public IntPtr Reserved3;
            public IntPtr StandardInput;
            public IntPtr StandardOutput;
            public IntPtr StandardError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct StartupInfoEx
        {
            public StartupInfo StartupInfo;
            public IntPtr AttributeList;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessInformation
        {
            public IntPtr Process;
            public IntPtr Thread;
            public uint ProcessId;
            public uint ThreadId;
        }

        [DllImport("userenv.dll", CharSet = CharSet.Unicode)]
        private static extern int CreateAppContainerProfile(string appContainerName, string displayName, string description, IntPtr capabilities, uint capabilityCount, out IntPtr appContainerSid);

        [DllImport("userenv.dll", CharSet = CharSet.Unicode)]
        private static extern int DeriveAppContainerSidFromAppContainerName(string appContainerName, out IntPtr appContainerSid);

        [DllImport("advapi32.dll")]
        private static extern IntPtr FreeSid(IntPtr sid);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ConvertStringSidToSid(string stringSid, out IntPtr sid);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr memory);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool InitializeProcThreadAttributeList(IntPtr attributeList, int attributeCount, int flags, ref IntPtr size);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool UpdateProcThreadAttribute(IntPtr attributeList, uint flags, IntPtr attribute, IntPtr value, IntPtr size, IntPtr previousValue, IntPtr returnSize);

        [DllImport("kernel32.dll")]
        private static extern void DeleteProcThreadAttributeList(IntPtr attributeList);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcess(string applicationName, StringBuilder commandLine, IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref StartupInfoEx startupInfo, out ProcessInformation processInformation);

        [DllImport("kernel32.dll")]
        private static extern bool ProcessIdToSessionId(uint processId, out uint sessionId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
