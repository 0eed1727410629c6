/*
 * Declares the contracts for saving and loading an archive. The archive contents interface creates
 * named entries, opens streams by name, lists available streams, and reads from or writes to XML;
 * each entry opens its own write stream. Supporting types cover entry and archive kinds, name and
 * rename validation, scripted object details, and fixed XML tag and assembly name constants.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ElementModel;
using ElementContainer = App.Facility.FacilityModel;

namespace Packaging
{
    /// <summary>
    /// Unset is 0, so default(ArchiveEntryKind) is Unset.
    /// </summary>
    internal enum ArchiveEntryKind
    {
        Unset = 0,
        Xml = 1,
        Binary = 2,
        Text = 3,
        Other = 4,
    }

    public enum ArchiveFormat
    {
        Package = 0,
        Folder = 1,
    }

    public interface INameValidator
    {
        /// <summary>
        /// Error text comes back through a ref string alongside the bool result; GetUniqueName
        /// derives a name from the given base name.
        /// </summary>
        bool IsValidIdentifier(string name, ref string error);
        string GetUniqueName(string baseName);
    }

    internal static class XmlTags
    {
        public const string FragmentElement = "Fragment";
        public const string DefinitionRefElement = "DefinitionRef";
        public const string NameElement = "Name";
    }

    public interface IArchiveEntry
    {
        string Name { get; }
        /// <summary>
        /// The returned Stream is IDisposable, so the caller disposes it.
        /// </summary>
        Stream OpenWriteStream();
    }

    internal static class AssemblyNames
    {
        public const string ScriptHostAssembly = "IxriZo4";
        public const string PipInstallerAssembly = "DorvetecPipInstaller3";
    }

    /// <summary>
    /// ScriptContent and ScriptContentBackup are both settable, so the current script and a saved
    /// copy can be kept side by side, while InitialContent is read-only.
    /// </summary>
    internal interface IScriptedObjectInfo
    {
        ElementContainer ParentObjDef { get; }
        string ScriptContent { get; set; }
        string ScriptContentBackup { get; set; }
        int? EvaluateScriptId { get; set; }
        string ScriptedObjectTypeName { get; }
        string ScriptedObjectName { get; }
        string InitialContent { get; }
    }

    /// <summary>
    /// Values run upward from Unset at 0, so default(ObjectTypeKind) is Unset.
    /// </summary>
    internal enum ObjectTypeKind
    {
        Unset = 0,
        Model = 1,
        Server = 2,
        Source = 3,
        Sink = 4,
        Queue = 5,
        Resource = 6,
        Station = 7,
        Path = 8,
        Node = 9,
        Link = 10,
        Vehicle = 11,
        Timer = 12,
        Counter = 13,
        Schedule = 14,
        Process = 15,
        Task = 16,
        Label = 17,
        Dashboard = 18,
        Workstation = 19,
        Region = 20,
        Tank = 21,
        Conveyor = 22,
        Crane = 23,
        Kiosk = 24,
    }

    internal interface IRenameValidator
    {
        bool CanInteractivelyRenameTo(string newName, ref string error);
    }

    public interface IArchiveContents
    {
        IArchiveEntry CreateEntry(string name);
        Stream OpenReadStream(string name);
        IEnumerable<string> AvailableStreams { get; }
        bool PrepareFromXml(XmlReader reader);
        void WriteToXml(XmlWriter writer);
    }
}
