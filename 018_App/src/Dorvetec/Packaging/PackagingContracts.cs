/*
 * Declares package storage contracts: a store creates named entries for writing, opens streams for
 * reading by name, lists its streams and loads from or saves to XML. Alongside sit enums,
 * identifier check and rename contracts, XML and host name constants, and the contract for a
 * scripted object.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Dorvetec.Packaging
{
    internal enum PackageEntryKind
    {
        Entry0,
        Entry1,
        Entry2,
        Entry3,
        Entry4,
        Entry5,
        Entry6,
        Entry7,
        Entry8,
        Entry9,
        Entry10,
        Entry11,
        Entry12,
        Entry13,
        Entry14,
        Entry15,
        Entry16,
        Entry17,
        Entry18,
        Entry19,
        Entry20,
        Entry21,
        Entry22,
        Entry23,
        Entry24
    }

    internal interface IIdentifierRenamer
    {
        /// <summary>
        /// message is passed by ref, so the caller supplies a starting value that the method may
        /// replace, and text comes back beside the bool.
        /// </summary>
        bool CanInteractivelyRenameTo(string newName, ref string message);
    }

    public interface IPackageStore
    {
        IPackageEntry CreateEntry(string name);

        Stream OpenReadStream(string name);

        IEnumerable<string> AvailableStreams { get; }

        bool PrepareFromXml(XmlReader reader);

        void WriteToXml(XmlWriter writer);
    }

    public enum PackageCompression
    {
        None,
        Deflate
    }

    public interface IIdentifierValidator
    {
        /// <summary>
        /// message works as in CanInteractivelyRenameTo: passed by ref and may be replaced
        /// alongside the bool result.
        /// </summary>
        bool IsValidIdentifier(string name, ref string message);

        string GetUniqueName(string baseName);
    }

    internal static class PackageXmlNames
    {
        public const string FragmentElement = "Fragment";
        public const string DefinitionRefAttribute = "DefinitionRef";
        public const string NameAttribute = "Name";
    }

    public interface IPackageEntry
    {
        string Name { get; }

        Stream OpenWriteStream();
    }

    internal static class HostNames
    {
        public const string ScriptHostName = "IxriZo4";
        public const string PipInstallerName = "DorvetecPipInstaller3";
    }

    internal interface IScriptedObject
    {
        App.Processing.FacilityModel ParentObjDef { get; }

        /// <summary>
        /// The two names ending in 2 can be set, while ScriptedObjectTypeName and
        /// ScriptedObjectName further down are read-only.
        /// </summary>
        string ScriptedObjectTypeName2 { get; set; }

        string ScriptedObjectName2 { get; set; }

        /// <summary>
        /// Nullable, so null means no id is held.
        /// </summary>
        int? EvaluateScriptId { get; set; }

        string ScriptedObjectTypeName { get; }

        string ScriptedObjectName { get; }

        string InitialContent { get; }
    }
}
