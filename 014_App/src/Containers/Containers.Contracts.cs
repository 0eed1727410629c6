using System;
using System.IO;
using Packaging;

namespace Containers
{
    public enum ContainerAccess
    {
        Read = 0,
        Write = 1,
    }

    public interface IContainerFactoryProvider
    {
        IContainerFactory GetFactoryForFileName(string fileName);
    }

    internal interface IResultsDescriptor
    {
        Dorvetec.DorvetecEnums.UnitType UnitType { get; }
        string ResultsObjectType { get; }
        string ResultsObjectName { get; }
        string ResultsDataSource { get; }
        string ResultsFullDataSource { get; }
        string ResultsCategory { get; }
        string ResultsDataItem { get; }
        string LoggingDisplayCategory { get; }
        bool IsDefaultedResultsDataItem { get; }
    }

    /// <summary>
    /// The Open methods of IContainerFactory return disposable containers, and the caller must
    /// dispose each one it opens.
    /// </summary>
    public interface IContainer : IDisposable
    {
        IArchiveContents StreamStore { get; }
        Stream OpenMainStream();
    }

    public interface IContainerFactory
    {
        IContainer OpenContainerForRead(Stream stream);
        IContainer OpenContainerForWrite(Stream stream, ContainerAccess access);
        IContainer OpenContainerForQuery(Stream stream);
        /// <summary>
        /// error is an out parameter, so it is assigned on every return, including when the result
        /// is true.
        /// </summary>
        bool VerifyContainer(Stream stream, out string error);
        bool SigningPreferred { get; }
    }
}
