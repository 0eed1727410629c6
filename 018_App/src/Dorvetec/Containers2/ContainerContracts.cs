/*
 * Declares contracts for results containers. A factory opens a disposable container over a stream
 * for reading, for writing in a chosen ContainerFormat, or for querying, and it can verify a
 * stream. A provider picks the factory by file name, and each container exposes its package store
 * and a main stream.
 */
using System;
using System.IO;

namespace Dorvetec.Containers2
{
    internal interface IResultsItemInfo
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

    public interface IResultsContainer : IDisposable
    {
        Dorvetec.Packaging.IPackageStore StreamStore { get; }

        Stream OpenMainStream();
    }

    public interface IContainerFactory
    {
        IResultsContainer OpenContainerForRead(Stream stream);

        IResultsContainer OpenContainerForWrite(Stream stream, ContainerFormat format);

        IResultsContainer OpenContainerForQuery(Stream stream);

        /// <summary>
        /// Reports twice: the bool result and a text in the out parameter, which C# requires an
        /// implementation to assign before every normal return.
        /// </summary>
        bool VerifyContainer(Stream stream, out string message);

        bool SigningPreferred { get; }
    }

    internal enum ContainerOpenMode
    {
        Read,
        Write
    }

    public enum ContainerFormat
    {
        Standard,
        Signed
    }

    public interface IContainerFactoryProvider
    {
        IContainerFactory GetFactoryForFileName(string fileName);
    }
}
